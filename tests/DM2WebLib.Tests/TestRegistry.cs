using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DM2WebLib.Tests
{
    /// <summary>
    /// A registry folder of the tests' own, set as CV_REGISTRY_ROOT before any test runs. The
    /// settings and the cache are process-wide, so each test uses keys of its own.
    /// </summary>
    public static class TestRegistry
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "dm2weblib-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string LogFolder = Path.Combine(Root, "logs");

        [ModuleInitializer]
        internal static void Initialize()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("CV_REGISTRY_ROOT", Root);
            Environment.SetEnvironmentVariable("CV_FOCUS", null);
            Set("EventManager", "dEVLOGDIR", LogFolder);
            Set("EventManager", "IndexGateway_DEBUGLEVEL", "5");
            Set("", "sPhysicalNodeName", "testclient");
            Set("DM2WebSearchServer", "CacheExpirationTimeInSec", "1");
        }

        /// <summary>
        /// Writes the value under Galaxy/Instance001/&lt;section&gt;, replacing a line of that name.
        /// </summary>
        public static void Set(string section, string name, string value)
        {
            string folder = Path.Combine(Root, "Galaxy", "Instance001", section);
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, ".properties");
            var lines = File.Exists(file) ? File.ReadAllLines(file).Where(l => !l.StartsWith(name + " ")).ToList() : new System.Collections.Generic.List<string>();
            lines.Add(name + " " + value);
            File.WriteAllLines(file, lines);
        }

        public static string ReadLog(string applicationName)
        {
            string file = Path.Combine(LogFolder, applicationName + ".log");
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }
    }
}
