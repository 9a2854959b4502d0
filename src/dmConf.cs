/*
 * Reads web search server settings from registry sections through CVRegistryWrapper and turns them
 * into typed values with defaults; most keys are in the DM2WebSearchServer section. Most getters
 * first look in CacheImpl under the Registry entity and read the registry only when the entry is
 * missing or its text does not parse. They then store the result so later calls can skip the
 * registry. Cached values are parsed again from their ToString text, so a stored bool or int comes
 * back as "True" or "600000" and parses cleanly. The static mode field makes some generic readers
 * pass an instance name. The client name feeds the job results lookup, and the content preview
 * port feeds the service URL builder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CvDotNetCoreStub;
using CvDotNetCoreStub.CvStubs.Pelvevel;
using QSDKApiCsWrapper.QSDKApi;
using DM2WebLib.CustomGen;
using DM2WebLib.Utils;
using CacheImpl = DM2WebLib.DM2Cache.CacheImpl;

namespace DM2WebLib
{
    /// <summary>
    /// Static holder of configuration lookups; all members are static, so cached values are shared
    /// across every caller in the process.
    /// </summary>
    public class dmConf
    {
        /// <summary>
        /// Instance name handed to the generic readers when m_mode is SERVICEMODE; no code in this
        /// class assigns it, so it stays empty unless set elsewhere.
        /// </summary>
        static string m_instanceName = string.Empty;
        static string m_dm2StagingPath = string.Empty;

        /// <summary>
        /// Starts as WEBMODE. In SERVICEMODE the generic readers pass m_instanceName to
        /// readRegistry, and isDeleteFile returns false without reading anything.
        /// </summary>
        static CALLMODE m_mode = CALLMODE.WEBMODE;
        /// <summary>
        /// Bit mask tested against the Base/nPLATTYPE number in getClientName to choose the
        /// CommServe branch.
        /// </summary>
        const int CVPI_PT_CS = 1;

        #region Private Fields

        /// <summary>
        /// Built lazily on the first GetLanguageExtension call and reused after that; it maps
        /// upper-case language names to three-letter extension codes.
        /// </summary>
        private static Dictionary<string, string> languageExtensions;

        #endregion Private Fields

        /// <summary>
        /// Returns a fixed application name; it reads no registry value.
        /// </summary>
        public static string getApplicationName()
        {
            return "IndexGateway";
        }

        /// <summary>
        /// Thin pass-through to CvFocus.getFocus; getInstanceName and the client name lookup both
        /// go through it.
        /// </summary>
        public static string getFocus()
        {
            return CvFocus.getFocus();
        }

        /// <summary>
        /// Low-level reader used by every getter below: the section and key go to
        /// CVRegistryWrapper.readRegistry, and any exception is swallowed so callers see null
        /// instead of a throw.
        /// </summary>
        private static string readRegistry(string instanceName, string _sectionName, string _regKey)
        {
            string regValue = null;
            string logFunName = "dmConf:ReadRegistry";
            try
            {
                regValue = CVRegistryWrapper.readRegistry(_sectionName, _regKey);
            }
            catch (Exception e)
            {
                // On failure, logs the inputs at level 1 and then the exception, so a missing key
                // can be traced to its section.
                LogUtil.getLogger().DebugLvl(logFunName, 1, " Inputs -- InstanceName:[{0}], sectionName:[{1}],regKey:[{2}]",
                    instanceName, _sectionName, _regKey);
                LogUtil.getLogger().logException(logFunName, e);
                regValue = null;
            }
            return regValue;
        }

        /**
         * Function called to get the cached data folder name of currently running instance
         * Developed as a temporary measure to make windows code deployment easy without changing scripts
         **/
        public static string getRestoreFolderPath()
        {
            string traceLoc = "dmConf:getRestoreFolderPath";
            string ret = "";
            // Reads szCacheDataFilesPath from DM2WebSearchServer, turning a null read into empty.
            // An empty or failed read falls back to CVRegistryWrapper.GetJobResultsDir, and
            // nothing is cached, so each call hits the registry.
            ret = dmConf.readRegistry(getFocus(), "DM2WebSearchServer", "szCacheDataFilesPath") ?? string.Empty;

            if (!string.IsNullOrEmpty(ret))
            {
                LogUtil.getLogger().DebugLvl(traceLoc, 10, "Using data cache path for IndexGateway [{0}]", ret);
            }
            else
            {
                ret = CVRegistryWrapper.GetJobResultsDir();
                LogUtil.getLogger().DebugLvl(traceLoc, 10, "Using jobResults path for IndexGateway [{0}]", ret);
            }
            return ret;
        }

        /// <summary>
        /// Wraps readRegistry and converts the text with Convert.ToInt64; null or empty text yields
        /// defaultValue.
        /// </summary>
        private static long readRegistryNumber(string instanceName, string _sectionName, string _regKey, long defaultValue)
        {
            long retValue = defaultValue;
            string strvalue = readRegistry(instanceName, _sectionName, _regKey);
            if (!string.IsNullOrEmpty(strvalue))
            {
                // Not guarded: "42" becomes 42, but text such as "abc" or a whitespace-only " "
                // throws FormatException, and that exception reaches the caller because this
                // method has no catch.
                retValue = Convert.ToInt64(strvalue);
            }
            return retValue;
        }

        /**
         * Function to get the instanceName that was used to start the DM2WebServer. 
         * Developed as a temporary measure to make windows code deployment easy without changing scripts
         **/
        public static string getInstanceName()
        {
            // Same value as getFocus; GetRegistrySettingAsNumber passes it as the instance
            // argument.
            return dmConf.getFocus();
        }

        ///MMSQ00579580 (Social: Implement flag to show partial results not paginated ones for analytics.)
        ///This function reads the sAllowPartialAnalyticsData registry key under DM2WebSearchServer to get
        ///if the flag is set or not. By default the value will be false.
        ///If it is set it will return true, else it will return false.
        ///This value is cached in cache.
        public static bool IsPartialResultAllowedInAnalytics()
        {
            // Defaults to false; only the registry path below can turn it true.
            bool returnValue = false;

            object cacheRet = CacheImpl.Get("sAllowPartialAnalyticsData", CacheImpl.CacheEntity.Registry);
            // Cache pattern used throughout this class: a null entry or text that bool.TryParse
            // rejects counts as a miss, and on a miss the registry is read and the outcome is
            // cached. A failed TryParse leaves returnValue false, which is also this method's
            // default.
            if (cacheRet == null || !bool.TryParse(cacheRet.ToString(), out returnValue))
            {
                string logFunName = "IsPartialResultAllowedInAnalytics";
                try
                {
                    string allowPartialAnalyticsData =
                        dmConf.readRegistry(null, "DM2WebSearchServer",
                            "sAllowPartialAnalyticsData") ?? string.Empty;

                    // Only the text "true", in any letter case, enables the flag; "1", "yes" or
                    // whitespace leave it false.
                    if (!string.IsNullOrWhiteSpace(allowPartialAnalyticsData)
                        && bool.TrueString.Equals(allowPartialAnalyticsData, CvStringComparison.InvariantCultureIgnoreCase))
                    {
                        returnValue = true;
                    }
                }
                catch (Exception e)
                {
                    LogUtil.getLogger().DebugLvl(logFunName, 3, e.Message);
                    returnValue = false;
                }

                LogUtil.getLogger().DebugLvl(logFunName, 5, "Is partial results allowed for analytics = [{0}]",
                    returnValue.ToString());
                // The result is cached even when it is false or came from the catch path, so a
                // later registry change is seen only after the cache entry is gone.
                CacheImpl.Add("sAllowPartialAnalyticsData", returnValue, CacheImpl.CacheEntity.Registry);
            }
            return returnValue;
        }

        // MMSQ00570009
        // This function reads the sAllowTermQuery registry flag and returns true if the
        // setting is enabled. It not defined, returns true.
        // It also caches the result so registry is read once per process lifetime.
        public static bool IsTermQuerySupported()
        {
            // Defaults to true, unlike most flags here, so a key that is not set keeps term
            // queries allowed.
            bool bIsEnabled = true;

            object vCacheRet = CacheImpl.Get("sAllowTermQuery", CacheImpl.CacheEntity.Registry);
            // On a miss the value is always reassigned below: blank registry text gives true, and
            // any other text gives true only if it equals "true" ignoring case. For example,
            // "false" or "0" gives false.
            if (vCacheRet == null || !bool.TryParse(vCacheRet.ToString(), out bIsEnabled))
            {
                string logFunName = "IsTermQuerySupported";
                try
                {
                    string szVal =
                        dmConf.readRegistry(null, "DM2WebSearchServer", "sAllowTermQuery") ?? string.Empty;

                    if (string.IsNullOrWhiteSpace(szVal))
                    {
                        bIsEnabled = true;
                        LogUtil.getLogger().DebugLvl(logFunName, 5, "sAllowTermQuery setting not explicitly set, treating it as true by default.");
                    }
                    else
                    {
                        bIsEnabled = bool.TrueString.Equals(szVal, CvStringComparison.InvariantCultureIgnoreCase);
                    }
                }
                catch (Exception e)
                {
                    LogUtil.getLogger().DebugLvl(logFunName, 3, e.Message);
                }

                LogUtil.getLogger().DebugLvl(logFunName, 5, "Is term query supported for security filters = [{0}]",
                    bIsEnabled.ToString());
                // Cached whether the value came from the registry or from the default.
                CacheImpl.Add("sAllowTermQuery", bIsEnabled, CacheImpl.CacheEntity.Registry);
            }

            return bIsEnabled;
        }

        // MMSQ00579661 : This function reads the sAllowCustomRanking registry key and
        // returns true if it set - flag to indicate the search results are ranked
        // using CaseSecQ "conv" field.
        public static bool AllowCustomRanking
        {
            // Defaults to false. The flag turns true only when
            // DM2WebSearchServer/sAllowCustomRanking reads "true" ignoring case, and the result is
            // cached on the first miss.
            get
            {
                bool bIsEnabled = false;
                string sCacheName = "sAllowCustomRanking";

                object vCacheRet = CacheImpl.Get(sCacheName, CacheImpl.CacheEntity.Registry);
                if (vCacheRet == null || !bool.TryParse(vCacheRet.ToString(), out bIsEnabled))
                {
                    string logFunName = "AllowCustomRanking";
                    //In case of any errors to check the registry value, conservatively treat it disbled

                    string szVal = dmConf.readRegistry(null, "DM2WebSearchServer", sCacheName);
                    // Whitespace or null from readRegistry, including a swallowed read error,
                    // keeps the flag disabled.
                    if ((!String.IsNullOrWhiteSpace(szVal)) && (bool.TrueString.Equals(szVal, CvStringComparison.InvariantCultureIgnoreCase)))
                    {
                        bIsEnabled = true;
                    }

                    LogUtil.getLogger().DebugLvl(logFunName, 2, "Allow search results to be ranked by conv field  : [{0}]", bIsEnabled.ToString());
                    CacheImpl.Add(sCacheName, bIsEnabled, CacheImpl.CacheEntity.Registry);
                }

                return bIsEnabled;
            }
            // Writes straight into the same cache key the getter reads, so the assigned value
            // overrides the registry until that cache entry is dropped.
            set
            {
                CacheImpl.Add("sAllowCustomRanking", value, CacheImpl.CacheEntity.Registry);
            }
        }

        //MMSQ00567099
        // This function returns the log refresh interval from registry in milliseconds.
        //Setting is read from the DM2WebSearchServer/LogParamRefreshTimeInMS
        //Number of milliseconds for which log param values will be cached in memory. 
        //After this timeout, command center will try to update its runtime variables from registry. 
        public static double GetlogRefreshTimeinMS()
        {
            // Zero here also serves as the "not yet found" marker for the <= 0 checks below.
            double logRefreshTimeinMS = 0;

            object vCacheRet = CacheImpl.Get("LogParamRefreshTimeInMS", CacheImpl.CacheEntity.Registry);

            // Rereads when the cache is empty, unparsable, or holds a non-positive number, so a
            // stray 0 or negative entry never sticks.
            if (vCacheRet == null || !double.TryParse(vCacheRet.ToString(), out logRefreshTimeinMS) || logRefreshTimeinMS <= 0)
            {
                string logFunName = "GetlogRefreshTimeinMS";
                string szVal = null;
                try
                {
                    szVal = dmConf.readRegistry(null, "DM2WebSearchServer", "LogParamRefreshTimeInMS");

                    // A failed parse sets logRefreshTimeinMS to 0, and blank registry text leaves
                    // it untouched; either way the <= 0 test below decides. For example, "abc" is
                    // logged as an error and then replaced by 45000.
                    if (!string.IsNullOrEmpty(szVal) && !double.TryParse(szVal, out logRefreshTimeinMS))
                    {
                        LogUtil.getLogger().DebugLvl(logFunName, 1, " ERROR: Failed to parse the value found in Registry [{0}]", szVal);
                    }

                    if (logRefreshTimeinMS <= 0)
                    {
                        // Fallback of 45000 ms. It also covers a cached non-positive value when
                        // the registry is blank: a cached -5 stays -5 through the parse skip and
                        // is replaced here.
                        logRefreshTimeinMS = 45000;
                    }

                    LogUtil.getLogger().DebugLvl(logFunName, 2, " Log param refresh time interval value  : [{0}]ms",
                                 logRefreshTimeinMS);
                    // Only the try path caches; when an exception lands in the catch below, the
                    // default is returned without caching, so the next call reads again.
                    CacheImpl.Add("LogParamRefreshTimeInMS", logRefreshTimeinMS, CacheImpl.CacheEntity.Registry);
                }
                catch (Exception e)
                {
                    // Ensures a positive interval even when the failure came before the fallback
                    // step above.
                    if (logRefreshTimeinMS <= 0)
                    {
                        logRefreshTimeinMS = 45000;
                    }
                    LogUtil.getLogger().logException(logFunName, e);
                }
            }
            return logRefreshTimeinMS;
        }

        /// <summary>
        /// Query timeout in ms from DM2WebSearchServer/QueryTimeoutInMs, cached after the first
        /// read; it follows the same flow as GetlogRefreshTimeinMS but has no try/catch.
        /// </summary>
        public static int getTimeoutInMS()
        {
            int timeout = 0;

            object vCacheRet = CacheImpl.Get("QueryTimeoutInMs", CacheImpl.CacheEntity.Registry);
            // A cached non-positive or unparsable value is treated as a miss, the same as an empty
            // cache.
            if (vCacheRet == null || !int.TryParse(vCacheRet.ToString(), out timeout) || timeout <= 0)
            {
                string logFunName = "getTimeoutInMS";
                string szVal =
                    dmConf.readRegistry(null, "DM2WebSearchServer", "QueryTimeoutInMs");

                // Unparsable text such as "10s" leaves timeout at 0 after TryParse and is logged;
                // it then falls to the default.
                if (!string.IsNullOrEmpty(szVal) && !int.TryParse(szVal, out timeout))
                {
                    LogUtil.getLogger().DebugLvl(logFunName, 1, " ERROR: Failed to parse the timeout value found in Registry [{0}]", szVal);
                }

                if (timeout <= 0)
                {
                    // Default of 600000 ms when the key is missing, unparsable or non-positive;
                    // for example, "-1" parses but is replaced here.
                    timeout = 600000;
                }

                LogUtil.getLogger().DebugLvl(logFunName, 2, " QueryTimeout value  : [{0}]ms",
                             timeout);
                CacheImpl.Add("QueryTimeoutInMs", timeout, CacheImpl.CacheEntity.Registry);
            }
            return timeout;
        }

        /// <summary>
        /// Maps a language name to its extension code with a case-sensitive lookup: "FRENCH" gives
        /// "fra", while "French" or an unknown name gives null.
        /// </summary>
        public static string GetLanguageExtension(string language)
        {
            string extension = String.Empty;

            // Lazy initialisation on the first call; later calls reuse the same dictionary.
            if (languageExtensions == null)
            {
                languageExtensions = new Dictionary<string, string> {
		                { "CHINESE SIMPLIFIED", "zhs" },
		                { "CHINESE TRADITIONAL", "zht" },
		                { "DUTCH", "nld" },
		                { "FRENCH", "fra" },
		                { "GERMAN", "deu" },
		                { "ITALIAN", "ita" },
		                { "JAPANESE", "jpn" },
		                { "KOREAN", "kor" },
		                { "RUSSIAN", "rus" },
		                { "SPANISH", "spa" }
                    };
            }

            // On a miss TryGetValue resets the out value to null, so the String.Empty set above
            // does not survive; a null language throws ArgumentNullException.
            languageExtensions.TryGetValue(language, out extension);

            return extension;
        }

        /// <summary>
        /// Base64 of the UTF-8 bytes of the input, with no key involved; decodePass reverses it.
        /// </summary>
        public static string encodePass(string dataTobeEncoded)
        {
            string encodedData = string.Empty;
            // Null and empty are returned as they are, so null stays null here, whereas decodePass
            // turns null into an empty string.
            if (string.IsNullOrEmpty(dataTobeEncoded))
            {
                return dataTobeEncoded;
            }
            try
            {
                // For example, "ab" becomes the bytes 0x61 0x62, and those encode to "YWI=".
                encodedData =
                    Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(dataTobeEncoded));
            }
            catch (Exception ex)
            {
                // Rethrown as a plain Exception that carries only the original message text,
                // without the inner exception.
                throw new Exception(string.Format("Error in base64Encode. Exception Message:[{0}]", ex.Message));
            }
            return encodedData;
        }

        /// <summary>
        /// Decryption is done by QsdkApiWrapper.QDecryptPasswordAnsi, which writes into the
        /// builder; size goes in and comes back by reference, so the callee can update it for the
        /// caller.
        /// </summary>
        public static string DecryptInputString(string encryptedString, ref int size)
        {
            // Initial capacity of 1024 characters for the output buffer handed to the native
            // wrapper.
            StringBuilder strBuilddecrypted = new StringBuilder(1024);
            QsdkApiWrapper.QDecryptPasswordAnsi(encryptedString, strBuilddecrypted, ref size);
            return strBuilddecrypted.ToString();
        }

        /// <summary>
        /// Same read, parse, default and cache flow as getTimeoutInMS, applied to
        /// sCIContentPreviewTimeoutInMs with the same 600000 ms fallback.
        /// </summary>
        public static int getCIPreviewTimeoutInMS()
        {
            int timeout = 0;
            object vCacheRet = CacheImpl.Get("sCIContentPreviewTimeoutInMs", CacheImpl.CacheEntity.Registry);
            // A cached value that is zero, negative or unparsable forces a fresh registry read.
            if (vCacheRet == null || !int.TryParse(vCacheRet.ToString(), out timeout) || timeout <= 0)
            {
                string logFunName = "getCIPreviewTimeoutInMS";
                string szVal =
                    dmConf.readRegistry(null, "DM2WebSearchServer", "sCIContentPreviewTimeoutInMs");

                if (!string.IsNullOrEmpty(szVal) && !int.TryParse(szVal, out timeout))
                {
                    LogUtil.getLogger().DebugLvl(logFunName, 1, " ERROR: Failed to parse the timeout value found in Registry [{0}]", szVal);
                }

                if (timeout <= 0)
                {
                    // Default of 600000 ms when the registry gives nothing usable.
                    timeout = 600000;
                }

                LogUtil.getLogger().DebugLvl(logFunName, 2, " QueryTimeout value  : [{0}]ms", timeout);
                CacheImpl.Add("sCIContentPreviewTimeoutInMs", timeout, CacheImpl.CacheEntity.Registry);
            }
            return timeout;
        }

        /// <summary>
        /// Builds a localhost URL for the content preview service and caches one URL for each call
        /// mode.
        /// </summary>
        public static string GetContentPreviewServiceURL(ExtractorServiceCallMode callMode)
        {
            string CPServiceURL = string.Empty;
            // The cache key includes the enum name, so each mode gets its own entry, for example
            // ContentPreviewServiceURLRestDoAnalysis.
            string serviceUrlCacheKey = string.Format("ContentPreviewServiceURL{0}", callMode.ToString());

            // Uses the cache's default entity rather than Registry; a null or empty cached string
            // counts as a miss and the URL is rebuilt.
            CPServiceURL = CacheImpl.Get(serviceUrlCacheKey) as string;
            if (string.IsNullOrEmpty(CPServiceURL))
            {
                StringBuilder cpServiceUrlBuilder = new StringBuilder();
                // Any mode whose name starts with "Rest" uses the base format. Only RestDoAnalysis
                // and RestGetAnalysisResult add a path, so any other Rest-prefixed mode gets the
                // bare base URL.
                if (callMode.ToString().StartsWith(ExtractorServiceCallMode.Rest.ToString()))
                {
                    // GetContentPreviewPortNumber throws when no port is configured; the exception
                    // leaves this method and nothing is cached.
                    cpServiceUrlBuilder.AppendFormat(Constants.CONTENT_PREVIEW_SERVICE_URL_BASE_FORMAT, "localhost", GetContentPreviewPortNumber());
                    if (callMode == ExtractorServiceCallMode.RestDoAnalysis)
                    {
                        cpServiceUrlBuilder.Append("/messagequeue/DoAnalysis");
                    }
                    else if (callMode == ExtractorServiceCallMode.RestGetAnalysisResult)
                    {
                        cpServiceUrlBuilder.Append("/messagequeue/GetAnalysisResult");
                    }
                }
                else
                {
                    // Modes that are not Rest modes put their enum name into the URL format as the
                    // third argument.
                    cpServiceUrlBuilder.AppendFormat(Constants.CONTENT_PREVIEW_SERVICE_URL_FORMAT, "localhost", GetContentPreviewPortNumber(), callMode.ToString());
                }

                CPServiceURL = cpServiceUrlBuilder.ToString();
                // Cached only after a URL was fully built.
                CacheImpl.Add(serviceUrlCacheKey, CPServiceURL);
            }
            return CPServiceURL;
        }

        /// <summary>
        /// Reverses encodePass: Base64 text is decoded to bytes, and the bytes are decoded as
        /// UTF-8.
        /// </summary>
        public static string decodePass(string dataTobeDecoded)
        {
            string decodedData = string.Empty;
            // Null or empty input yields String.Empty, not null.
            if (string.IsNullOrEmpty(dataTobeDecoded))
            {
                return decodedData;
            }
            try
            {
                System.Text.Decoder decoder = new System.Text.UTF8Encoding().GetDecoder();
                // Text that is not valid Base64, for example "abc" with a bad length, throws
                // FormatException; it is rethrown below with the message only.
                byte[] ibytes = Convert.FromBase64String(dataTobeDecoded);
                // The decoder is asked for the exact character count first, so the char array fits
                // the decoded text.
                char[] chars = new char[decoder.GetCharCount(ibytes, 0, ibytes.Length)];
                decoder.GetChars(ibytes, 0, ibytes.Length, chars, 0);
                decodedData = new string(chars);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in base64Decode. Exception Message:[{0}]", ex.Message));
            }
            return decodedData;
        }

        /// <summary>
        /// Defaults to false. The key sEnableCIFailedOnly is cached after the first read, and no
        /// log line is written.
        /// </summary>
        public static bool IsCIFailedOnlyEnabled()
        {
            bool isEnabled = false;

            object cacheRet = CacheImpl.Get("sEnableCIFailedOnly", CacheImpl.CacheEntity.Registry);
            if (cacheRet == null || !bool.TryParse(cacheRet.ToString(), out isEnabled))
            {
                string szVal =
                    dmConf.readRegistry(null, "DM2WebSearchServer", "sEnableCIFailedOnly");
                // Compared with current-culture, case-insensitive rules; only text equal to "true"
                // turns the flag on.
                if (!string.IsNullOrWhiteSpace(szVal) && bool.TrueString.Equals(szVal, StringComparison.CurrentCultureIgnoreCase))
                {
                    isEnabled = true;
                }
                CacheImpl.Add("sEnableCIFailedOnly", isEnabled, CacheImpl.CacheEntity.Registry);
            }
            return isEnabled;
        }

        /// <summary>
        /// Same shape as IsCIFailedOnlyEnabled, for the sEnableCIDiagnostic key.
        /// </summary>
        public static bool IsCIDiagnosticEnabled()
        {
            bool isEnabled = false;

            object cacheRet = CacheImpl.Get("sEnableCIDiagnostic", CacheImpl.CacheEntity.Registry);
            if (cacheRet == null || !bool.TryParse(cacheRet.ToString(), out isEnabled))
            {
                string szVal =
                    dmConf.readRegistry(null, "DM2WebSearchServer", "sEnableCIDiagnostic");
                if (!string.IsNullOrWhiteSpace(szVal) && bool.TrueString.Equals(szVal, StringComparison.CurrentCultureIgnoreCase))
                {
                    isEnabled = true;
                }
                CacheImpl.Add("sEnableCIDiagnostic", isEnabled, CacheImpl.CacheEntity.Registry);
            }
            return isEnabled;
        }

        public static bool isGenerateCommonPreviewEnabled()
        {
            // Defaults to true, so a missing sGenerateCommonPreview keeps common preview
            // generation on.
            return GetWebSearchServerRegistrySettingAsBoolean("sGenerateCommonPreview", true);

        }

        /// <summary>
        /// Reads a number from the MediaAgent section. A default result is not cached, so a value
        /// added later is picked up on the next call.
        /// </summary>
        public static long GetMediaAgentRegistrySettingAsNumber(string key, long defaultValue)
        {
            return GetRegistrySettingAsNumber(key, "MediaAgent", defaultValue, false, 3, 10);
        }

        /// <summary>
        /// Returns the content preview port and throws when it is missing or the lookup failed.
        /// </summary>
        public static int GetContentPreviewPortNumber()
        {
            int portNum = 0;
            Exception ex = null;
            try
            {
                // ContentAnalyzer/contentPreviewPort with a default of 0 that is not cached, so
                // every call reads the registry again until a port is set; the long is narrowed to
                // int by the cast.
                portNum = (int)dmConf.GetRegistrySettingAsNumber("contentPreviewPort", "ContentAnalyzer", 0, false);
            }
            catch (Exception e)
            {
                // Exceptions from the read, such as Convert.ToInt64 rejecting non-numeric text,
                // are logged and kept so they can become the inner exception below.
                LogUtil.getLogger().DebugLvl("dmConf::GetConentPreviewPortNumber", 1, "Content preview port number is out of range.. Error: [{0}]", e.Message);
                ex = e;
            }

            // Zero means no port from either a missing key or a failure; both cases throw, and the
            // inner exception is attached only when there was one.
            if (portNum == 0)
            {
                if (ex != null)
                {
                    throw new Exception("Content extractor service port number not available.", ex);
                }
                else
                {
                    throw new Exception("Content extractor service port number not available.");
                }
            }

            return portNum;
        }

        /// <summary>
        /// Returns the facet list text from DM2WebSearchServer/sFacetChoice, caching it only when
        /// it is not blank.
        /// </summary>
        public static string GetFacetsFromRegistry()
        {
            string askingFacet = String.Empty;
            object cacheRet =
                CacheImpl.Get("sFacetChoice", CacheImpl.CacheEntity.Registry);
            // The assignment inside the condition means a cache hit leaves askingFacet holding the
            // cached text; a whitespace-only cached entry counts as a miss.
            if (cacheRet == null || string.IsNullOrWhiteSpace(askingFacet = cacheRet.ToString()))
            {
                askingFacet =
                    dmConf.readRegistry(null, "DM2WebSearchServer", "sFacetChoice") ?? string.Empty;
                LogUtil.getLogger().DebugLvl("GetFacetsFromRegistry", 2,
                    "Fetched facet list from [{0}] registry key : [{1}]", "sFacetChoice", askingFacet);

                // An empty result is not cached, so each call reads the registry again until the
                // key gets a value.
                if (!string.IsNullOrWhiteSpace(askingFacet))
                {
                    CacheImpl.Add("sFacetChoice", askingFacet, CacheImpl.CacheEntity.Registry);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl("GetFacetsFromRegistry", 2,
                        "[{0}] registry key value is Empty", "sFacetChoice");
                }
            }
            else
            {
                LogUtil.getLogger().DebugLvl("GetFacetsFromRegistry", 4, "Got [{0}] registry key value from cache [{1}]",
                    "sFacetChoice", askingFacet);
            }
            return askingFacet;
        }

        /// <summary>
        /// Defaults to false. The flag is on only when sKeepCollectInfo is "true" in any case, and
        /// the result is cached on the first miss.
        /// </summary>
        public static bool IsKeepCollectDataEnabled()
        {
            bool returnValue = false;
            object cacheRet = CacheImpl.Get("sKeepCollectInfo", CacheImpl.CacheEntity.Registry);
            if (cacheRet == null || !bool.TryParse(cacheRet.ToString(), out returnValue))
            {
                string funName = "IsKeepCollectDataEnabled";
                string regVal = dmConf.readRegistry(null, "DM2WebSearchServer", "sKeepCollectInfo");

                if (!string.IsNullOrWhiteSpace(regVal) && bool.TrueString.Equals(regVal, CvStringComparison.InvariantCultureIgnoreCase))
                {
                    returnValue = true;
                }

                LogUtil.getLogger().DebugLvl(funName, 1, "Collect logs enabled for Edge : [{0}]", returnValue.ToString());
                CacheImpl.Add("sKeepCollectInfo", returnValue, CacheImpl.CacheEntity.Registry);
            }
            return returnValue;
        }

        /// <summary>
        /// Same pattern for sDisableEdgeOperationMonitor: "true" in any case means monitoring is
        /// disabled, and anything else leaves it on.
        /// </summary>
        public static bool IsMonitoringDisabledForEdge()
        {
            bool returnValue = false;
            object cacheRet = CacheImpl.Get("sDisableEdgeOperationMonitor", CacheImpl.CacheEntity.Registry);
            if (cacheRet == null || !bool.TryParse(cacheRet.ToString(), out returnValue))
            {
                string funName = "IsMonitoringEnabledForEdge";
                string regVal = dmConf.readRegistry(null, "DM2WebSearchServer", "sDisableEdgeOperationMonitor");

                if (!string.IsNullOrWhiteSpace(regVal) && bool.TrueString.Equals(regVal, CvStringComparison.InvariantCultureIgnoreCase))
                {
                    returnValue = true;
                }

                LogUtil.getLogger().DebugLvl(funName, 1, "Monitoring disabled for Edge : [{0}]", returnValue.ToString());
                CacheImpl.Add("sDisableEdgeOperationMonitor", returnValue, CacheImpl.CacheEntity.Registry);
            }

            return returnValue;
        }

        /// <summary>
        /// Reads dGALAXYHOME from the Base section and caches it only when it is not blank.
        /// </summary>
        public static string getGalaxyHomeDir()
        {
            string galaxyHomeDir = string.Empty;
            object cacheRet = CacheImpl.Get("dGALAXYHOME", CacheImpl.CacheEntity.Registry);
            // A whitespace-only cached value counts as a miss, which triggers a fresh registry
            // read.
            if (cacheRet == null || string.IsNullOrWhiteSpace(galaxyHomeDir = cacheRet.ToString()))
            {
                string logFunName = "getGalaxyHomeDir";
                galaxyHomeDir =
                    dmConf.readRegistry(null, "Base",
                                        "dGALAXYHOME") ?? string.Empty;
                LogUtil.getLogger().DebugLvl(logFunName, 2, " Galaxy home path [{0}]", galaxyHomeDir);
                // A blank path is logged as an error and left uncached, so later calls retry the
                // registry.
                if (!string.IsNullOrWhiteSpace(galaxyHomeDir))
                {
                    CacheImpl.Add("dGALAXYHOME", galaxyHomeDir, CacheImpl.CacheEntity.Registry);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(logFunName, 1, " ERROR: Galaxy home path is empty");
                }
            }
            return galaxyHomeDir;
        }

        /**
         * Function to check if a path has any invalid character sequence.
         * Also check for '*' and '?' as they are not allowed for SearchForFiles() call.
         * @param   path  Path to check, mostly the search expression
         * @return  bool  true if it contains any an invalid character sequence
         */
        public static bool containsInvalidPathChar(string path)
        {
            // Null or empty input returns false without building the character list.
            if (!String.IsNullOrEmpty(path))
            {
                // The list is rebuilt on each call from the platform's invalid path characters,
                // with '*' and '?' added because wildcards are rejected too.
                List<int> invalidChars = Path.GetInvalidPathChars().Select(item => (int)item).ToList();
                invalidChars.Add('*');
                invalidChars.Add('?');

                // Stops at the first offending character; for example, "C:\\data\\a*b" returns
                // true when it reaches '*'.
                for (int i = 0; i < path.Length; i++)
                {
                    int code = path[i];
                    if (invalidChars.Contains(code))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads an int from DM2WebSearchServer with no caching; GetGenericIntValWithCache adds the
        /// cache layer on top of it.
        /// </summary>
        public static int GetGenericIntVal(string key, int defaultValue)
        {
            int retValue = defaultValue;
            try
            {
                string instanceName = null; // treat as low prio
                // In SERVICEMODE the instance name from m_instanceName is passed; otherwise null
                // is passed.
                if (m_mode == CALLMODE.SERVICEMODE)
                {
                    instanceName = m_instanceName; // treat as high prio
                }
                string readValue = dmConf.readRegistry(instanceName, "DM2WebSearchServer", key);
                // A failed TryParse leaves retValue at 0, so it is reset to the default; for
                // example, "12x" yields defaultValue, not 0.
                if (string.IsNullOrEmpty(readValue) || (!int.TryParse(readValue, out retValue)))
                {
                    retValue = defaultValue;
                }
                LogUtil.getLogger().DebugLvl("GetGenericIntVal", 5, " Value returned [{0}] for input key [{1}]", retValue, key);
            }
            catch
            {
                retValue = defaultValue;
            }
            return retValue;
        }

        /// <summary>
        /// Cached boolean lookup in DM2WebSearchServer with a caller-supplied default that is used
        /// when the key is blank.
        /// </summary>
        public static bool GetWebSearchServerRegistrySettingAsBoolean(string key, bool defaultValue)
        {
            string logfun = "dmConf::GetWebSearchServerRegistrySetting";
            bool retValue = defaultValue;

            // By default, cache them
            object cacheRet = CacheImpl.Get(key, CacheImpl.CacheEntity.Registry);
            bool isRetValueFoundInCache = false;
            // A failed TryParse sets retValue to false, so the miss branch puts the default back.
            if (cacheRet == null || !bool.TryParse(cacheRet.ToString(), out retValue))
            {
                retValue = defaultValue;
                string valStr =
                    dmConf.readRegistry(null, "DM2WebSearchServer", key);
                // Any non-blank value other than "true" in any case gives false even when the
                // default is true; for example, "1" or "yes" gives false.
                if (!string.IsNullOrWhiteSpace(valStr))
                {
                    retValue = bool.TrueString.Equals(valStr, CvStringComparison.InvariantCultureIgnoreCase);
                }

                // The outcome is cached, including the default, so a key added later is not seen
                // until the cache entry goes away.
                CacheImpl.Add(key, retValue, CacheImpl.CacheEntity.Registry);
            }
            else
            {
                isRetValueFoundInCache = true;
            }

            // Cache hits log at level 10 and registry reads at level 3, which keeps repeated
            // lookups out of lower-level logs.
            LogUtil.getLogger().DebugLvl(logfun, isRetValueFoundInCache ? 10 : 3, "Value for web search server registry setting {0} is [{1}]. Found in cache: {2}",
                key, retValue.ToString(), isRetValueFoundInCache ? "Yes" : "No");

            return retValue;
        }

        public static long GetWebSearchServerRegistrySettingAsNumber(string key, long defaultValue)
        {
            // Numeric lookup in DM2WebSearchServer that caches the default too, with log levels 3
            // for a read and 10 for a cache hit.
            return GetRegistrySettingAsNumber(key, "DM2WebSearchServer", defaultValue, true, 3, 10);
        }

        /// <summary>
        /// Cached front for GetGenericIntVal that shares the Registry cache entity with the other
        /// getters, so a key name used by another getter shares its entry.
        /// </summary>
        public static int GetGenericIntValWithCache(string key, int defaultValue)
        {
            string cFuncName = "dmConf:GetGenericIntValWithCache";
            int retValue = defaultValue;
            object cacheRet = CacheImpl.Get(key, CacheImpl.CacheEntity.Registry);
            // A hit needs the cached text to parse as an int; anything else falls through to a
            // registry read.
            if (cacheRet != null && int.TryParse(cacheRet.ToString(), out retValue))
            {
                LogUtil.getLogger().DebugLvl(cFuncName, 10, "{0} read from Cache :[{1}]", key, retValue);
            }
            else
            {
                retValue = dmConf.GetGenericIntVal(key, defaultValue);
                // store in cache
                LogUtil.getLogger().DebugLvl(cFuncName, 2, "Updating {0} key to cache with value [{1}]", key, retValue);
                // Whatever GetGenericIntVal returned, including the default, is cached.
                CacheImpl.Add(key, retValue, CacheImpl.CacheEntity.Registry);
            }
            return retValue;
        }

        public static long GetDatabasePortNumber()
        {
            // Database/nPort with a default of 0 that is cached, and quieter log levels: 10 for a
            // read and 20 for a cache hit.
            return (long)dmConf.GetRegistrySettingAsNumber("nPort", "Database", 0, true, 10, 20);
        }

        /// <summary>
        /// Shared numeric reader: the section selects the registry area, cacheDefaultValue controls
        /// whether a default result is stored, and the two log levels separate a fresh read from a
        /// cache hit.
        /// </summary>
        private static long GetRegistrySettingAsNumber(string key, string section, long defaultValue, bool cacheDefaultValue = true, int logValueAtLevel = 3, int foundInCacheLogAtLevel = 10)
        {
            string logfun = "dmConf::GetRegistrySettingAsNumber";
            long retValue = defaultValue;

            // By default, cache them
            object cacheRet = CacheImpl.Get(key, CacheImpl.CacheEntity.Registry);
            bool isRetValueFoundInCache = false;
            // A failed long.TryParse of the cached text sets retValue to 0; the registry read on
            // the next line then overwrites it.
            if (cacheRet == null || !long.TryParse(cacheRet.ToString(), out retValue))
            {
                // Non-numeric registry text makes readRegistryNumber throw FormatException, which
                // is not caught here and reaches the caller.
                retValue = dmConf.readRegistryNumber(getInstanceName(), section, key, defaultValue);

                // Only cache the value read if it's not the default value - since e.g. CL might add the value to registry after
                // the process reads the defualt value and starts caching it for a long amount of time
                if ((retValue != defaultValue) || cacheDefaultValue)
                {
                    // With cacheDefaultValue false, a missing key returns defaultValue without
                    // caching it, so the next call reads the registry again.
                    CacheImpl.Add(key, retValue, CacheImpl.CacheEntity.Registry);
                }
            }
            else
            {
                isRetValueFoundInCache = true;
            }

            // The section is logged as well, because the same key name can exist in several
            // sections.
            LogUtil.getLogger().DebugLvl(logfun, isRetValueFoundInCache ? foundInCacheLogAtLevel : logValueAtLevel, "Value of registry setting {0} is {1}. Found in cache: {2}. Reading section is {3}",
                key, retValue.ToString(), isRetValueFoundInCache ? "Yes" : "No", section);

            return retValue;
        }

        /// <summary>
        /// Uncached boolean read from DM2WebSearchServer that uses the same instance choice as
        /// GetGenericIntVal.
        /// </summary>
        public static bool GetGenericBoolVal(string key, bool defaultValue)
        {
            bool retValue = defaultValue;
            try
            {
                string instanceName = null; //treat as low prio
                if (m_mode == CALLMODE.SERVICEMODE)
                {
                    instanceName = m_instanceName; // treat as high prio
                }
                string readValue = dmConf.readRegistry(instanceName, "DM2WebSearchServer", key);
                // bool.TryParse accepts "true" or "false" in any case; other text such as "1"
                // fails, which sets retValue false, so it is reset to the default.
                if (string.IsNullOrEmpty(readValue) || (!bool.TryParse(readValue, out retValue)))
                {
                    retValue = defaultValue;
                }
                LogUtil.getLogger().DebugLvl("GetGenericBoolVal", 5, " Value returned [{0}] for input key [{1}]", retValue, key);
            }
            catch
            {
                retValue = defaultValue;
            }
            return retValue;
        }

        // Get max string size for printing in verbose
        public static int getMaxStringSizetoPrintInVerbose()
        {
            // Default of 5000 characters; a cached value that is non-positive or unparsable forces
            // a registry read.
            int retValue = 5000;
            object cacheRet = CacheImpl.Get("sMaxNumberOfChar", CacheImpl.CacheEntity.Registry);
            if (cacheRet == null || !int.TryParse(cacheRet.ToString(), out retValue) || retValue <= 0)
            {
                string logFunName = "getMaxStringSizetoPrintInVerbose";
                string szVal =
                    dmConf.readRegistry(null, "DM2WebSearchServer",
                                        "sMaxNumberOfChar");

                // Unparsable text leaves retValue at 0 and is logged, so the <= 0 check below
                // restores 5000.
                if (!string.IsNullOrEmpty(szVal) && !int.TryParse(szVal, out retValue))
                {
                    LogUtil.getLogger().DebugLvl(logFunName, 1, " ERROR: Failed to parse the timeout value found in Registry [{0}]", szVal);
                }

                if (retValue <= 0)
                {
                    retValue = 5000;
                }

                LogUtil.getLogger().DebugLvl(logFunName, 3, " Max size of string to be printed in VERBOSE : [{0}]",
                             retValue);
                // The final value, default or not, is cached under sMaxNumberOfChar.
                CacheImpl.Add("sMaxNumberOfChar", retValue, CacheImpl.CacheEntity.Registry);
            }
            return retValue;
        }

        public static string getClientName()
        {
            string clientName = string.Empty;
            string logFuncName = "dmConf: getClientName";
            try
            {
                // Kept under the cache's default entity, not Registry, and cast straight to
                // string.
                object objClientName = CacheImpl.Get("CLIENT_NAME");
                if (objClientName != null)
                {
                    clientName = (string)objClientName;
                }
                else
                {
                    // Check the platform type whether this is a commserver or not
                    // If it is commserver, retrieve the clientname from CommServe, sCSCLIENTNAME
                    // If it is not commserver, retrieve the cleint name from sPhysicalNodeName.
                    string instanceName = getFocus();
                    // Bit test on Base/nPLATTYPE: a value of 3 gives 3 & 1 = 1, which takes the
                    // CommServe branch, while 2 gives 0, which reads sPhysicalNodeName.
                    // Non-numeric text throws FormatException and ends in the catch.
                    if ((dmConf.readRegistryNumber(instanceName, "Base", "nPLATTYPE", 0L) & CVPI_PT_CS) == CVPI_PT_CS)
                    { // commserver
                        LogUtil.getLogger().DebugLvl(logFuncName, 3, "This is a CS so reading the sCSCLIENTNAME");
                        clientName = dmConf.readRegistry(instanceName, "CommServe", "sCSCLIENTNAME");
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(logFuncName, 3, "This is not a CS so reading the sPhysicalNodeName");
                        // The empty section name places sPhysicalNodeName at the top level of the
                        // instance's registry.
                        clientName = dmConf.readRegistry(instanceName, "", "sPhysicalNodeName");
                    }
                    // The name just read is cached as it came from readRegistry, so later calls
                    // skip the platform check.
                    CacheImpl.Add("CLIENT_NAME", clientName);
                }
            }
            catch (Exception e)
            {
                // On failure an empty name is returned and nothing is cached, so the next call
                // tries again.
                LogUtil.getLogger().logException(logFuncName, e);
                clientName = string.Empty;
            }
            return clientName;
        }

        public static bool IsFirewallCodeEnabled()
        {
            // Defaults to true, so the firewall code path stays on unless EnableFirewallFunction
            // is set to something other than "true".
            return GetWebSearchServerRegistrySettingAsBoolean("EnableFirewallFunction", true);
        }
        public static bool IsFacetDisabled()
        {
            // The variable name says enabled, but a true result means facets are disabled; only
            // "true" in any case sets it.
            bool bIsEnabled = false;

            object vCacheRet = CacheImpl.Get("sDisableFacetQuery", CacheImpl.CacheEntity.Registry);
            if (vCacheRet == null || !bool.TryParse(vCacheRet.ToString(), out bIsEnabled))
            {
                string szVal =
                    dmConf.readRegistry(null, "DM2WebSearchServer", "sDisableFacetQuery");

                if (!string.IsNullOrWhiteSpace(szVal) && bool.TrueString.Equals(szVal, CvStringComparison.InvariantCultureIgnoreCase))
                {
                    bIsEnabled = true;
                }

                LogUtil.getLogger().DebugLvl("IsFacetDisabled", 2, "Facet Disabled : [{0}]", bIsEnabled.ToString());

                // Cached after the first read under sDisableFacetQuery.
                CacheImpl.Add("sDisableFacetQuery", bIsEnabled, CacheImpl.CacheEntity.Registry);
            }

            return bIsEnabled;
        }

        /// <summary>
        /// Function to check if index/searching using backupenddtime instead of modificationtime is enabled
        /// Since this function is called from multiple threads use cache to avoid QInterprocessLock_Wait multiple time.
        /// </summary>
        /// <returns>bool indicating whether backupEndTime filter is enabled or not</returns>
        public static bool IsBackupEndTimeFilterEnabled()
        {
            // Defaults to true. Only sBkpEndTimeFilter equal to "false" in any case turns the
            // filter off, and "0" or "no" leave it on.
            bool bIsEnabled = true;

            object vCacheRet = CacheImpl.Get("sBkpEndTimeFilter", CacheImpl.CacheEntity.Registry);
            if (vCacheRet == null || !bool.TryParse(vCacheRet.ToString(), out bIsEnabled))
            {
                bIsEnabled = true; // a failed TryParse set it to false
                string szVal =
                    dmConf.readRegistry(null, "DM2WebSearchServer", "sBkpEndTimeFilter");

                // This setting is meant to disable backupendtime filter and by default it is enabled for new setups.
                if (!string.IsNullOrWhiteSpace(szVal) &&
                    bool.FalseString.Equals(szVal, CvStringComparison.InvariantCultureIgnoreCase))
                {
                    bIsEnabled = false;
                }

                LogUtil.getLogger().DebugLvl("IsBackupEndTimeFilterEnabled", 2, " BackupEndTimeFilter enabled ? : [{0}]",
                             bIsEnabled.ToString());
                // The outcome is cached, so the registry is read once until the cache entry is
                // dropped.
                CacheImpl.Add("sBkpEndTimeFilter", bIsEnabled, CacheImpl.CacheEntity.Registry);
            }

            return bIsEnabled;
        }

        public static bool isDeleteFile()
        {
            // Service mode always reports false and never touches the cache or the registry.
            if (m_mode == CALLMODE.SERVICEMODE)
            {
                return false;
            }
            bool bIsEnabled = true;

            object vCacheRet = CacheImpl.Get("sDM2DELETEFILE", CacheImpl.CacheEntity.Registry);
            if (vCacheRet == null || !bool.TryParse(vCacheRet.ToString(), out bIsEnabled))
            {
                bIsEnabled = true; // a failed TryParse set it to false
                string logFunName = "isDeleteFile";
                string szVal =
                    dmConf.readRegistry(null, "DM2WebSearchServer", "sDM2DELETEFILE");

                // Only the exact text "0" disables deletion; "false" or "no" leave it enabled.
                if (!string.IsNullOrWhiteSpace(szVal) && szVal == "0")
                {
                    bIsEnabled = false;
                }
                LogUtil.getLogger().DebugLvl(logFunName, 2, " delete temp(bulk insert) file enabled : [{0}]",
                             bIsEnabled.ToString());

                // Cached after the first read in web mode.
                CacheImpl.Add("sDM2DELETEFILE", bIsEnabled, CacheImpl.CacheEntity.Registry);
            }
            return bIsEnabled;
        }
        public static bool isAllowDirectHttpResponseStreaming()
        {
            // Defaults to true; any non-blank value other than "true" disables direct response
            // streaming.
            return GetWebSearchServerRegistrySettingAsBoolean("AllowDirectHttpResponseStreaming", true);
        }

        /// <summary>
        /// Cache expiration in seconds, read on each call without caching, with a default of 1200.
        /// </summary>
        public static int GetExpirationTimeInSec()
        {
            int expirationTime = 1200;
            try
            {
                string instanceName = null; // treat as low prio
                if (m_mode == CALLMODE.SERVICEMODE)
                {
                    instanceName = m_instanceName; // treat as high prio
                }

                string szVal = dmConf.readRegistry(instanceName, "DM2WebSearchServer",
                                                   "CacheExpirationTimeInSec");
                if (!string.IsNullOrEmpty(szVal))
                {
                    // The TryParse result is ignored: "abc" sets expirationTime to 0, and the <= 0
                    // check below turns that into 1200.
                    int.TryParse(szVal, out expirationTime);
                }
            }
            catch
            {
                //do nothing, caller will take care of it.
            }

            // Also replaces negative values; for example, "-30" becomes 1200.
            if (expirationTime <= 0)
            {
                expirationTime = 1200;
            }

            return expirationTime;
        }

        /// <summary>
        /// String read from DM2WebSearchServer without caching; blank registry text falls back to
        /// defaultValue.
        /// </summary>
        public static string GetGenericStringVal(string key, string defaultValue)
        {
            string retValue = defaultValue;
            try
            {
                string instanceName = null; // treat as low prio
                if (m_mode == CALLMODE.SERVICEMODE)
                {
                    instanceName = m_instanceName; // treat as high prio
                }
                string readValue = dmConf.readRegistry(instanceName, "DM2WebSearchServer", key);
                if (string.IsNullOrWhiteSpace(readValue))
                {
                    retValue = defaultValue;
                }
                else
                {
                    retValue = readValue;
                }

                // The log text is built only when the logger level is 5 or higher, which avoids
                // formatting on every call.
                if (LogUtil.getLogger().GetLogLevel() >= 5)
                {
                    String logStr = "";
                    // This message depends on the returned value, so a blank defaultValue also
                    // produces it.
                    if (string.IsNullOrWhiteSpace(retValue))
                    {
                        logStr = string.Format("Custom value for key [{0}] is not set in " +
                                                            " registry, so default value will be used by caller. ", key);
                    }
                    else
                    {
                        logStr = string.Format("Value returned [{0}] for input key [{1}]", retValue, key);
                    }

                    LogUtil.getLogger().DebugLvl("GetGenericStringVal", 5, logStr);
                }
            }
            catch
            {
                retValue = defaultValue;
            }
            return retValue;
        }

        public static string getJobResultsDirectory()
        {
            string logFunName = "dmconf:getJobResultsDirectory";
            string jobResultsDirectory = null;

            try
            {
                string clientName = getClientName();
                // The section path combines "Machines\\" with the client name; an empty client
                // name from getClientName gives "Machines\\".
                jobResultsDirectory = dmConf.readRegistry(null, "Machines\\" + clientName,
                                                          "dJOBRESULTSDIR");
            }
            catch (Exception e)
            {
                LogUtil.getLogger().DebugLvl(logFunName, 1, e.Message);
            }
            // Null when the key is missing, the read fails, or an exception is logged.
            return jobResultsDirectory;
        }

        public static int GetExpirationTimeForCacheEntityInSec(string entityName, int defaultValue = 0)
        {
            // A non-positive default is replaced by 1200 before the read, so 1200 becomes the
            // working default.
            int expirationTime = defaultValue <= 0 ? 1200 : defaultValue;
            try
            {
                string instanceName = null; // treat as low prio
                if (m_mode == CALLMODE.SERVICEMODE)
                {
                    instanceName = m_instanceName; // treat as high prio
                }

                string szVal = dmConf.readRegistry(instanceName, "DM2WebSearchServer",
                                                   string.Format("CacheExpirationTimeInSecFor_{0}", entityName));
                if (!string.IsNullOrEmpty(szVal))
                {
                    // Unparsable text sets expirationTime to 0. With defaultValue 300 it ends as
                    // 300, and with defaultValue 0 it ends as 1200.
                    int.TryParse(szVal, out expirationTime);
                }
            }
            catch
            {
                //do nothing, caller will take care of it.
            }

            // Non-positive results, including a negative registry number, fall back to the
            // caller's default when that is positive, and to 1200 otherwise.
            if (expirationTime <= 0)
            {
                if (defaultValue > 0)
                {
                    expirationTime = defaultValue;
                }
                else
                {
                    expirationTime = 1200;
                }
            }

            return expirationTime;
        }

        /// <summary>
        /// Perfmon logging interval in ms, following the read, default and cache flow of
        /// getTimeoutInMS.
        /// </summary>
        public static int GetPerfCounterLoggingIntervalInMS()
        {
            string logFunName = "GetPerfCounterLoggingIntervalInMS";
            int timeout = 0;

            object vCacheRet = CacheImpl.Get("sPerfmonLoggingIntervalMS", CacheImpl.CacheEntity.Registry);
            // A cached interval that is zero, negative or unparsable forces a registry read.
            if (vCacheRet == null || !int.TryParse(vCacheRet.ToString(), out timeout) || timeout <= 0)
            {
                string szVal =
                    dmConf.readRegistry(null, "DM2WebSearchServer", "sPerfmonLoggingIntervalMS");

                if (!string.IsNullOrEmpty(szVal) && !int.TryParse(szVal, out timeout))
                {
                    LogUtil.getLogger().DebugLvl(logFunName, 1, " ERROR: Failed to parse the interval value found in Registry [{0}]", szVal);
                }

                if (timeout <= 0)
                {
                    // Default of 300000 ms when the registry gives nothing usable.
                    timeout = 300000;
                }

                LogUtil.getLogger().DebugLvl(logFunName, 1, " Perfmon logging interval  : [{0}]ms",
                             timeout);
                CacheImpl.Add("sPerfmonLoggingIntervalMS", timeout, CacheImpl.CacheEntity.Registry);
            }
            return timeout;
        }

        public static bool IsEdgePerfCountersEnabled()
        {
            // Defaults to false; sEnableEdgePerfmonCounters must be "true" in any case to enable
            // the counters.
            bool returnValue = false;
            object cacheRet = CacheImpl.Get("sEnableEdgePerfmonCounters", CacheImpl.CacheEntity.Registry);
            if (cacheRet == null || !bool.TryParse(cacheRet.ToString(), out returnValue))
            {
                string funName = "IsEdgePerfCountersEnabled";
                string regVal = dmConf.readRegistry(null, "DM2WebSearchServer", "sEnableEdgePerfmonCounters");

                if (!string.IsNullOrWhiteSpace(regVal) && bool.TrueString.Equals(regVal, CvStringComparison.InvariantCultureIgnoreCase))
                {
                    returnValue = true;
                }

                LogUtil.getLogger().DebugLvl(funName, 1, "Perfmon counters are enabled for Edge: [{0}]", returnValue.ToString());
                CacheImpl.Add("sEnableEdgePerfmonCounters", returnValue, CacheImpl.CacheEntity.Registry);
            }
            return returnValue;
        }

        public static bool doSkipReparsePoint()
        {
            // Defaults to true. Only sDoSkipIterateReparsePoint equal to "false" in any case turns
            // the skip off, and the result is cached.
            bool bIsEnabled = true;

            object vCacheRet = CacheImpl.Get("sDoSkipIterateReparsePoint", CacheImpl.CacheEntity.Registry);
            if (vCacheRet == null || !bool.TryParse(vCacheRet.ToString(), out bIsEnabled))
            {
                bIsEnabled = true; // a failed TryParse set it to false
                string logFunName = "doSkipReparsePoint";
                string szVal =
                    dmConf.readRegistry(null, "DM2WebSearchServer", "sDoSkipIterateReparsePoint");

                if (!string.IsNullOrWhiteSpace(szVal) &&
                    bool.FalseString.Equals(szVal, CvStringComparison.InvariantCultureIgnoreCase))
                {
                    bIsEnabled = false;
                }

                LogUtil.getLogger().DebugLvl(logFunName, 1, " Skip iterating reparse point : [{0}]",
                             bIsEnabled.ToString());

                CacheImpl.Add("sDoSkipIterateReparsePoint", bIsEnabled, CacheImpl.CacheEntity.Registry);
            }
            return bIsEnabled;
        }

        /// <summary>
        /// Boost parameter text from DM2WebSearchServer/sDCBoostParams. Non-blank values are
        /// cached; blank results are not cached, so the registry is read again next time.
        /// </summary>
        public static string GetDownloadCenterBoostParamsFromRegistry()
        {
            string retValue = String.Empty;
            object cacheRet = CacheImpl.Get("sDCBoostParams", CacheImpl.CacheEntity.Registry);
            // A whitespace-only cached value counts as a miss; on a hit the assignment inside the
            // condition already holds the cached text.
            if (cacheRet == null || string.IsNullOrWhiteSpace(retValue = cacheRet.ToString()))
            {
                retValue = dmConf.readRegistry(null, "DM2WebSearchServer", "sDCBoostParams") ?? string.Empty;
                LogUtil.getLogger().DebugLvl("GetDownloadCenterBoostParamsFromRegistry", 2,
                    "Fetched DownloadCenter boost parameters [{0}] from registry key : [{1}]", "sDCBoostParams", retValue);

                if (!string.IsNullOrWhiteSpace(retValue))
                {
                    CacheImpl.Add("sDCBoostParams", retValue, CacheImpl.CacheEntity.Registry);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl("GetDownloadCenterBoostParamsFromRegistry", 1, "[{0}] registry key value is Empty", "sDCBoostParams");
                }
            }
            else
            {
                LogUtil.getLogger().DebugLvl("GetDownloadCenterBoostParamsFromRegistry", 4, "Got [{0}] registry key value from cache [{1}]",
                    "sDCBoostParams", retValue);
            }

            return retValue;
        }

        /// <summary>
        /// Same cache-if-not-blank flow as GetDownloadCenterBoostParamsFromRegistry, for the
        /// WOPIWebServer URL.
        /// </summary>
        public static string GetWopiWebServerUrlFromRegistry()
        {
            string retValue = String.Empty;
            object cacheRet = CacheImpl.Get("WOPIWebServer", CacheImpl.CacheEntity.Registry);
            if (cacheRet == null || string.IsNullOrWhiteSpace(retValue = cacheRet.ToString()))
            {
                retValue = dmConf.readRegistry(null, "DM2WebSearchServer", "WOPIWebServer") ?? string.Empty;
                LogUtil.getLogger().DebugLvl("GetWopiWebServerUrlFromRegistry", 2,
                    "Fetched WopiWebServerUrl [{0}] from registry", retValue);

                // An empty URL is logged and left uncached, so configuring the key later takes
                // effect on the next call.
                if (!string.IsNullOrWhiteSpace(retValue))
                {
                    CacheImpl.Add("WOPIWebServer", retValue, CacheImpl.CacheEntity.Registry);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl("GetWopiWebServerUrlFromRegistry", 2, "[{0}] registry key value is Empty", "WOPIWebServer");
                }
            }
            else
            {
                LogUtil.getLogger().DebugLvl("GetWopiWebServerUrlFromRegistry", 4, "Got [{0}] registry key value from cache [{1}]",
                    "WOPIWebServer", retValue);
            }

            return retValue;
        }

        public static string GetCustomizedEOMLogPath()
        {
            // Custom path from Analytics/sEdgeOperationMonitorLogPath, through the shared cached
            // lookup.
            return GetEOMLogPath(EOMLogPathType.Customized);
        }

        public static string GetIndexDirectoryPath()
        {
            // Index path from Analytics/analyticsDataDir, through the shared cached lookup.
            return GetEOMLogPath(EOMLogPathType.IndexDirectory);
        }

        public static string GetLogFilesFolderPath()
        {
            // Log directory from EventManager/dEVLOGDIR, through the shared cached lookup.
            return GetEOMLogPath(EOMLogPathType.LogFiles);
        }

        /// <summary>
        /// Each path type is cached under its own key. Unlike the string getters above, any cached
        /// entry counts as a hit, so an empty path is remembered once read.
        /// </summary>
        private static string GetEOMLogPath(EOMLogPathType type)
        {
            string path = String.Empty;
            // For example, type LogFiles gives the key
            // EDGE_OPERATION_MONITOR_LOG_LOCATION_LogFiles.
            string cacheKey = string.Format("EDGE_OPERATION_MONITOR_LOG_LOCATION_{0}", type.ToString());
            object cacheRet = CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.Registry);
            if (cacheRet == null)
            {
                switch (type)
                {
                    case EOMLogPathType.Customized:
                        path =
                            dmConf.readRegistry(null, "Analytics", "sEdgeOperationMonitorLogPath") ?? string.Empty;
                        break;

                    case EOMLogPathType.IndexDirectory:
                        path =
                            dmConf.readRegistry(null, "Analytics", "analyticsDataDir") ?? string.Empty;
                        break;

                    case EOMLogPathType.LogFiles:
                        // This case has no empty-string fallback, so a missing dEVLOGDIR leaves
                        // path null; the other two cases turn null into empty.
                        path = dmConf.readRegistry(null, "EventManager", "dEVLOGDIR");
                        break;
                }

                LogUtil.getLogger().DebugLvl("dmConf::GetCustomizedEOMLogPath", 4, "Fetched " + cacheKey + " [" + path + "] from registry");
                // Cached even when empty, so a registry value added later is seen only after this
                // cache entry is gone.
                CacheImpl.Add(cacheKey, path, CacheImpl.CacheEntity.Registry);
            }
            else
            {
                // The cached object is cast straight to string.
                path = (string)cacheRet;
                LogUtil.getLogger().DebugLvl("dmConf::GetCustomizedEOMLogPath", 4, "Got [" + cacheKey + "] registry key value from cache [" + path + "]");
            }

            return path;
        }
    }
}
