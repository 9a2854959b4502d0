/*
 * Wraps a ManagedLogger so every log call carries the current thread's user name and a job id,
 * using the marker ### when no user is set. Most methods forward to LogModuleFunction with a
 * level, a function name, a job id and format arguments. logException writes each present part of
 * an exception as a separate level-0 line. The synchronized static getLogger hands out one shared
 * instance and replaces it when a different log file name is requested.
 */
using System;
using System.Runtime.CompilerServices;
using ManagedLogging;
using XmlManagedMsg;
using DM2WebLib.Utils;

namespace DM2WebLib
{
    public class EvDebugDM2Wrapper
    {
        private readonly ManagedLogger _logger;
        public int IncrementalLogLevel;
        /// <summary>
        /// Placeholder used as the user name when none is set, and as the function name in methods
        /// that take none.
        /// </summary>
        private const string DEFAULTSTRING = "###";
        String _moduleName = null;
        private ulong _oJobId = 0;

        /// <summary>
        /// Shared instance handed out and replaced by getLogger.
        /// </summary>
        private static EvDebugDM2Wrapper _staticLoggerObject;

        public string ModuleName
        {
            set { _moduleName = value; }
            get
            {
                // Turns null into an empty string on read, so the getter never returns null, even
                // after ModuleName is set to null.
                if(_moduleName == null)
                {
                    _moduleName = "";
                }
                return _moduleName;
            }
        }

        public int GetLogLevel()
        {
            return _logger.GetLogLevel;
        }

        /// <summary>
        /// Threshold helpers compare the wrapped logger's current level against 5 for verbose, 10
        /// for LOG_10 and 20 for WCF diagnostics.
        /// </summary>
        public bool IsVerbose { get { return (GetLogLevel() >= 5); } }
        public bool IsLOG_10 { get { return (GetLogLevel() >= 10); } }
        public bool IsLOG_WCF_DIAGNOSTIC { get { return (GetLogLevel() >= 20); } }


        public ulong oJobId
        {
            get
            {
                if(_oJobId < 0)
                {
                    _oJobId = 0;
                }
                // Zero means no explicit job id, so the getter falls back to ThreadSpecific.JobId.
                if (_oJobId == 0)
                {
                    return ThreadSpecific.JobId;
                }
                return (_oJobId);
            }
            set { _oJobId = value; }
        }

        public EvDebugDM2Wrapper(ManagedLogger logger)
        {
            _logger = logger;
        }

        public EvDebugDM2Wrapper(String virtualMachine, String applicationName)
        {
            if (_logger == null)
                _logger = new ManagedLogger();

            // Focus is assigned before Initialize runs. A blank application name falls back to the
            // logger's own LoggerApplicationName.
            _logger.Focus = virtualMachine;

            try
            {
                _logger.Initialize(applicationName == null || applicationName.Length == 0 ? _logger.LoggerApplicationName : applicationName);
            }
            catch (System.Exception)
            {
                // Failure to initialize should not cause an error; use defaults
            }

        }
        /// <summary>
        /// Unlike the two-argument constructor, this one and the parameterless one do not call
        /// Initialize; initialize can be called afterwards.
        /// </summary>
        public EvDebugDM2Wrapper(String virtualMachine)
        {
            _logger = new ManagedLogger();
            _logger.Focus = virtualMachine;
        }

        public EvDebugDM2Wrapper()
        {
            _logger = new ManagedLogger();
        }

        public void setFocus(String virtualMachine)
        {
            _logger.Focus = virtualMachine;
        }

        public void setJobId(ulong oJobId)
        {
            // Sets both the wrapped logger's job id and the local one, so oJobId stops falling
            // back to ThreadSpecific once a non-zero id is set.
            _logger.JobId = oJobId;
            _oJobId = oJobId;
        }

        public void initialize(String applicationName)
        {
            _logger.Initialize(applicationName);
        }
        public void setAccessMethodShared(bool isShared)
        {
            _logger.setAccessMethodShared(isShared);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static EvDebugDM2Wrapper getLogger(string logfileName)
        {
            string logFile = logfileName;
            // if file name is not passed, then default to Webserver.
            if (String.IsNullOrEmpty(logfileName))
            {
                // A null or empty name selects the default log file name.
                logFile = "DM2Web";
            }

            // The method is synchronized, so concurrent first calls construct one logger.
            if (_staticLoggerObject == null)
            {
                _staticLoggerObject = new EvDebugDM2Wrapper(dmConf.getFocus(), logFile);

            }

            // check if the file name is changed, we need to update the logger file in this case
            if (!_staticLoggerObject._logger.GetLogFileName().Equals(logFile, StringComparison.CurrentCultureIgnoreCase))
            {
                // Replaces the shared instance; code holding the previous wrapper keeps logging
                // through it. The comparison ignores case, so DM2Web and dm2web reuse the same
                // logger.
                _staticLoggerObject = new EvDebugDM2Wrapper(dmConf.getFocus(), logFile);
            }
            return _staticLoggerObject;
        }

        public void ResetLogParameters()
        {
            if (_logger != null)
            {
                _logger.ResetLogParameters();
            }
        }


        public void debug(String umessage, params object[] argList)
        {
            _logger.LogModuleFunction(GetLoggedinUser(), DEFAULTSTRING, oJobId, umessage, argList);
        }

        public void DebugJob(string function, ulong jobID, string umessage, params object[] argList)
        {
            _logger.LogModuleFunction(2, GetLoggedinUser(), function, jobID, umessage, argList);
        }

        public void DebugJob(int DebugLvl, string function, ulong jobID, string umessage, params object[] argList)
        {
            _logger.LogModuleFunction(DebugLvl, GetLoggedinUser(), function, jobID, umessage, argList);
        }

        public void Debug(String function, String umessage, params object[] argList)
        {
            // debug is defaulted to be 1
            _logger.LogModuleFunction(1, GetLoggedinUser(), function, oJobId, umessage, argList);
        }

        public void DebugLvl(String function, Int32 DebugLvl, object xmlObj)
        {
            // The level is checked before XMLEncoder runs, so objects are not serialized when the
            // message would not be logged. Null objects are dropped.
            if (_logger.GetLogLevel >= DebugLvl && xmlObj != null)
            {
                string xmlData = XMLEncoder.encode(xmlObj);
                _logger.LogModuleFunction(GetLoggedinUser(), function, oJobId, xmlData);
            }
        }

        public void DebugLvl(String function, Int32 DebugLvl, String umessage, params object[] argList)
        {
            _logger.LogModuleFunction(DebugLvl, GetLoggedinUser(), function, oJobId, umessage, argList);
        }

        public void DebugLvl(String function, Int32 DebugLvl, ulong JobId, String umessage, params object[] argList)
        {
            _logger.LogModuleFunction(DebugLvl, GetLoggedinUser(), function, JobId, umessage, argList);
        }

        public void debugLvl(Int32 DebugLvl, String umessage, params object[] argList)
        {
            _logger.LogModuleFunction(DebugLvl, GetLoggedinUser(), DEFAULTSTRING, oJobId, umessage, argList);
        }

        public void debugLvl(Int32 DebugLvl, ulong JobId, String umessage, params object[] argList)
        {
            _logger.LogModuleFunction(DebugLvl, GetLoggedinUser(), DEFAULTSTRING, JobId, umessage, argList);
        }

        public void Error(String function, String umessage, params object[] argList)
        {
            _logger.LogModuleFunction(1, GetLoggedinUser(), function, oJobId, umessage, argList);
        }

        public void error(String umessage, params object[] argList)
        {
            _logger.LogModuleFunction(GetLoggedinUser(), DEFAULTSTRING, oJobId, umessage, argList);
        }

        public void logException(String function, Exception exObj)
        {
            if (exObj.Message != null)
                _logger.LogModuleFunction(0, GetLoggedinUser(), function, oJobId, "Exception Message [{0}]", exObj.Message);
            if (exObj.Source != null)
                _logger.LogModuleFunction(0, GetLoggedinUser(), function, oJobId, "Exception Source [{0}]", exObj.Source);
            if (exObj.InnerException != null)
                _logger.LogModuleFunction(0, GetLoggedinUser(), function, oJobId, "Exception InnerException [{0}]", exObj.InnerException);
            if (exObj.StackTrace != null)
                _logger.LogModuleFunction(0, GetLoggedinUser(), function, oJobId, "Exception StackTrace [{0}]", exObj.StackTrace);
        }

        private String GetLoggedinUser()
        {
            String userName = "";
            // An empty or null ThreadSpecific.UserName becomes ###, so every log line carries a
            // non-empty user field.
            userName = String.IsNullOrEmpty(ThreadSpecific.UserName) ? DEFAULTSTRING : ThreadSpecific.UserName;
            return userName;
        }

        public ManagedLogger Logger { get { return _logger; } }

    }
}
