// Stand-in for the platform's ManagedLogging library: a logger that appends lines to
// <folder>/<application>.log. The folder is dEVLOGDIR and the level <application>_DEBUGLEVEL
// under the EventManager key of the logger's focus, else (and before Initialize) the temp folder
// and level 1.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using CvDotNetCoreStub;
using CvDotNetCoreStub.CvStubs.Pelvevel;

namespace ManagedLogging
{
    public class ManagedLogger
    {
        private static readonly object writeLock = new object();
        private string applicationName;
        private string logFolder;
        private int logLevel = 1;
        private bool isShared = true;

        public string Focus { get; set; }

        public ulong JobId { get; set; }

        public string LoggerApplicationName
        {
            get { return Process.GetCurrentProcess().ProcessName; }
        }

        public int GetLogLevel
        {
            get { return logLevel; }
        }

        public void Initialize(string applicationName)
        {
            this.applicationName = applicationName;
            ResetLogParameters();
        }

        public string GetLogFileName()
        {
            return applicationName ?? LoggerApplicationName;
        }

        /// <summary>
        /// Reads the log folder and level again from the registry.
        /// </summary>
        public void ResetLogParameters()
        {
            string folder = null;
            int level = 1;
            using (CvRegistryKey key = CvRegistry.OpenKey("Galaxy/" + (Focus ?? CvFocus.getFocus()) + "/EventManager"))
            {
                if (key != null)
                {
                    folder = key.GetValue("dEVLOGDIR") as string;
                    if (!int.TryParse(key.GetValue(GetLogFileName() + "_DEBUGLEVEL") as string, out level))
                    {
                        level = 1;
                    }
                }
            }
            logFolder = string.IsNullOrWhiteSpace(folder) ? Path.GetTempPath() : folder;
            logLevel = level;
        }

        /// <summary>
        /// Shared access lets other processes write to the same file while this one has it open.
        /// </summary>
        public void setAccessMethodShared(bool isShared)
        {
            this.isShared = isShared;
        }

        /// <summary>
        /// Writes the entry when its level is at most the logger's level.
        /// </summary>
        public void LogModuleFunction(int level, string user, string function, ulong jobId, string message, params object[] args)
        {
            if (level <= logLevel)
            {
                Write(level, user, function, jobId, message, args);
            }
        }

        /// <summary>
        /// Writes the entry whatever the logger's level.
        /// </summary>
        public void LogModuleFunction(string user, string function, ulong jobId, string message, params object[] args)
        {
            Write(0, user, function, jobId, message, args);
        }

        private void Write(int level, string user, string function, ulong jobId, string message, object[] args)
        {
            string text = (args != null && args.Length > 0) ? string.Format(CultureInfo.InvariantCulture, message, args) : message;
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy/MM/dd HH:mm:ss.fff} {1} {2} {3} {4} {5}{6}",
                DateTime.Now, level, jobId, user, function, text, Environment.NewLine);
            lock (writeLock)
            {
                string folder = logFolder ?? Path.GetTempPath();
                Directory.CreateDirectory(folder);
                using (var stream = new FileStream(Path.Combine(folder, GetLogFileName() + ".log"), FileMode.Append, FileAccess.Write,
                    isShared ? FileShare.ReadWrite : FileShare.Read))
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(line);
                }
            }
        }
    }
}
