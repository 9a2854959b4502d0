/*
 * Runs an executable from the base directory read from the registry and returns its standard
 * output.
 */
using CvDotNetCoreStub;
using System;
using System.Diagnostics;

namespace DM2WebLib.Utils
{
    public class Commands
    {
        private static string galaxyBase;
        private static string GalaxyBase
        {
            get
            {
                // A non-blank value read once is kept for later calls. A blank result is read
                // again on the next access.
                if (string.IsNullOrWhiteSpace(galaxyBase))
                {
                    galaxyBase = CVRegistryWrapper.readRegistry("Base", "dBASEHOME");
                }
                return galaxyBase;
            }
        }


        /* QCommands calling using Process */
        public static string executeQcommands(string exeToExecute, string arguments)
        {
            string funcLabel = "executeQcommands";
            LogUtil.getLogger().DebugLvl(funcLabel, 10, " Executing:  [{0}] , Parameters[{1}]", exeToExecute, arguments);

            try
            {
                using Process process = new Process();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                // Path.Combine returns exeToExecute itself when it is an absolute path.
                process.StartInfo.FileName = System.IO.Path.Combine(GalaxyBase, exeToExecute);
                process.StartInfo.Arguments = arguments;
                process.Start();
                // Reads standard output until the process closes it. Standard error is not
                // redirected.
                string result = process.StandardOutput.ReadToEnd();

                return result;
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().DebugLvl(funcLabel, 1, " Exception:  [{0}] ", ex.Message);
                // On any exception the caller gets the literal text "false" instead of output.
                return "false";
            }
        }
    }
}
