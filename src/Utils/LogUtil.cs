/*
 * Keeps one EvDebugDM2Wrapper logger per application name. Initialize creates a logger under a
 * write lock, checking for the name both before and after taking the lock. getLogger resolves an
 * empty name to the default application name, or else to the one from dmConf, and creates the
 * logger on demand. Almost every other class here logs through getLogger().
 */
using DM2WebLib.DM2Cache;
using XmlManagedMsg;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace DM2WebLib.Utils
{
    public class LogUtil
    {
        /// <summary>
        /// Keyed by application name. This class only adds entries and never removes them.
        /// </summary>
        private static ConcurrentDictionary<string, EvDebugDM2Wrapper> loggers = new ConcurrentDictionary<string, EvDebugDM2Wrapper>();
        /// <summary>
        /// Guards only logger creation. Lookups in getLogger do not take this lock.
        /// </summary>
        private static readonly ReaderWriterLockSlim lockObj = new ReaderWriterLockSlim();
        /// <summary>
        /// Set only when a call both creates a new logger and passes isDefaultAppName true. A call
        /// for a name that already exists leaves it unchanged.
        /// </summary>
        private static string defaultApplicationName = string.Empty;
        private static Timer timer = null;
        private static bool isTimerIntervalSet = false;

        public static void Initialize(string appName, string instanceName, bool isDefaultAppName)
        {
            Initialize(appName, instanceName, isDefaultAppName, 0);
        }

        /// <summary>
        /// The first ContainsKey avoids locking once a logger exists. The second, under the write
        /// lock, stops two threads from creating two wrappers for the same name. An empty
        /// instanceName falls back to dmConf.getFocus(). An oJobId of 0 means no job id is set.
        /// </summary>
        public static void Initialize(string appName, string instanceName, bool isDefaultAppName, ulong oJobId)
        {
            if (string.IsNullOrEmpty(appName))
            {
                appName = dmConf.getApplicationName();
            }
            if(!loggers.ContainsKey(appName))
            {
                using (var lockMgr = new ReadWriterLockMgr(lockObj))
                {
                    lockMgr.WriteLock();

                    if (!loggers.ContainsKey(appName))
                    {
                        if (string.IsNullOrWhiteSpace(instanceName))
                        {
                            instanceName = dmConf.getFocus();
                        }
                        EvDebugDM2Wrapper logger = new EvDebugDM2Wrapper(instanceName, appName);
                        logger.ModuleName = appName;
                        if (oJobId > 0)
                        {
                            logger.setJobId(oJobId);
                        }
                        loggers.TryAdd(appName, logger);
                        if (isDefaultAppName)
                        {
                            defaultApplicationName = appName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The name is resolved in this order: the given name, then the default application name,
        /// then dmConf.getApplicationName(). An unknown name creates its logger with the focus as
        /// its instance name.
        /// </summary>
        public static EvDebugDM2Wrapper getLogger(string appName)
        {
            if (string.IsNullOrEmpty(appName))
            {
                if (!string.IsNullOrWhiteSpace(defaultApplicationName))
                {
                    appName = defaultApplicationName;
                }
                else
                {
                    appName = dmConf.getApplicationName();
                }
            }

            // The map is read here without the lock; it is a concurrent map, so Initialize may add
            // to it meanwhile.
            if(!loggers.ContainsKey(appName))
            {
                Initialize(appName, string.Empty, false);
            }

            // The entry exists here, because Initialize adds it before returning.
            return loggers[appName];
        }

        public static EvDebugDM2Wrapper getLogger()
        {
            return getLogger(null);
        }

        public static EvDebugDM2Wrapper getCurrentProcessLogger()
        {
            // Uses the process name as the application name, so this logger is separate from the
            // default one unless the names match.
            return getLogger(Process.GetCurrentProcess().ProcessName);
        }

        [Obsolete("Depricated: OXLogUtil")]
        public static void LogTimeTaken(string function, DateTime begin, DateTime end, string customMessage)
        {
            LogTimeTaken(function, begin, end, 3, customMessage);
        }

        [Obsolete("Depricated: OXLogUtil")]
        public static void LogTimeTaken(string function, DateTime begin, DateTime end, int useLevel, string customMessage)
        {
            // A level of 0 or below becomes 3. The arguments fill {1} and then {0}, for example
            // "Search. Total time taken:[12.5]ms".
            getLogger()
                .DebugLvl(function,
                useLevel <= 0 ? 3 : useLevel,
                 "{1}. Total time taken:[{0}]ms", (end - begin).TotalMilliseconds, customMessage);
        }


        /// <summary>
        /// Logs an object in xml format.
        /// No reason to use this for performance affecting stuff
        /// </summary>
        /// <param name="context">Function e.g. Controller.cs:Search </param>
        /// <param name="prefix">Any extra info for clarity e.g. Client Request</param>
        /// <param name="obj">Object to log in xml format</param>
        /// <param name="jobid">JobId if needed</param>
        /// <param name="level">Log level</param>
        public static void LogXMLObject(string context, string prefix, object obj, ulong jobid = 0, int level = 5)
        {
            // The level is checked first so that XMLEncoder.encode runs only when the message will
            // be written. A null obj is skipped.
            if (LogUtil.getLogger().Logger.GetLogLevel >= level && obj != null)
            {
                LogUtil.getLogger().DebugLvl(context, level, jobid, "{0}: {1}", prefix, XMLEncoder.encode(obj));
            }
        }
    }
}
