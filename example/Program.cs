/*
 * Prints four settings read through dmConf, then writes a log entry and echoes the last line of
 * the log file. Finally it hashes a sample key with MurmurHash3 and marks which of four hash
 * partitions holds it.
 */
using System;
using System.IO;
using System.Linq;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebLibExample
{
    /// <summary>
    /// Reads a few settings from the registry folder that CV_REGISTRY_ROOT names, writes a log
    /// line and places a key in a hash partition.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            Console.WriteLine("Client name: {0}", dmConf.getClientName());
            Console.WriteLine("Facet query disabled: {0}", dmConf.IsFacetDisabled());
            Console.WriteLine("Query timeout: {0} ms", dmConf.getTimeoutInMS());
            Console.WriteLine("Content preview URL: {0}", dmConf.GetContentPreviewServiceURL(ExtractorServiceCallMode.RestDoAnalysis));

            LogUtil.Initialize("DM2WebExample", null, true);
            LogUtil.getLogger().DebugLvl("Program:Main", 3, "Example ran for client [{0}]", dmConf.getClientName());
            // Without a configured log folder the file is looked for in the temp folder.
            string logFile = Path.Combine(dmConf.GetLogFilesFolderPath() ?? Path.GetTempPath(), "DM2WebExample.log");
            Console.WriteLine("Last log line in {0}: {1}", logFile, File.ReadLines(logFile).Last());

            string key = "exampleclient";
            int hash = DM2IndexHashRange.MurmurHash3_x86_32(key, 0);
            // The four partitions cover the whole int range in order, from int.MinValue up, with
            // no gap or overlap.
            foreach (string part in DM2IndexHashRange.GetPartitions(4))
            {
                // Both ends of a range are inclusive, so exactly one of the four partitions
                // matches the hash.
                bool includes = DM2IndexHashRange.Range.fromString(part).includes(hash);
                // x8 prints the hash as eight lowercase hex digits, so a negative hash shows its
                // unsigned bit pattern, as the partition bounds do.
                Console.WriteLine("Partition {0}{1}", part, includes ? string.Format("  <- MurmurHash3 of \"{0}\" is {1:x8}", key, hash) : "");
            }
        }
    }
}
