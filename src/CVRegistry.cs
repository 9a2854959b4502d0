/*
 * Reads configuration values from a registry tree. The base path is formatted from the current
 * focus, and a section such as the client's machine entry or IndexGateway is appended to it.
 * RegistryConstants holds the value names, and CVRegistryWrapper builds getters on top of
 * readRegistry; some of them first consult DM2Cache under its Registry entity. Getters supply
 * their own defaults or fall back to a second key when a value is missing. Exceptions from a
 * registry read are logged in readRegistry and propagate through the getter that called it.
 */
using System;
using CvDotNetCoreStub;
using DM2WebLib.Utils;
using CvRegistry = CvDotNetCoreStub.CvRegistry;

namespace DM2WebLib
{
    public class RegistryConstants
    {
        public const string JOBRESULTSDIR = "dJOBRESULTSDIR";
        public const string PHYSICALNODENAME = "sPhysicalNodeName";
        public const string JOBINFO = "Jobinfo";
        public const string ENABLEAUTHENTICATION = "bEnableAuthentication";
        public const string NPORT = "nPort";
        public const string MACHINES = "Machines";
        public const string CSHOSTNAME = "sCSHOSTNAME";
        public const string CSGUID = "sCSGUID";
        public const string CSCLIENTNAME = "sCSCLIENTNAME";
        public const string COMMSERVE = "CommServe";
        // Web server URL
        public const string WEBSERVERURL = "sWebServerURL";
        public const string WEBSERVER_CLIENT_NAME = "sWebServerClient";
        public const string DEFAULT_WEBSERVERURL = "sDefaultWebServerURL";
        public const string DEFAULT_WEBSERVER_CLIENT_NAME = "sDefaultWebServerClient";
    }

    public class CVRegistryWrapper
    {
        private static string m_instanceName = string.Empty;
        /// <summary>
        /// Cached physical node name. It stays null or blank until a read returns a non-blank
        /// value, so a missing value is read again on each access.
        /// </summary>
        private static string clientName = null;
        // Sample base registry - "Galaxy/13/
        private const string baseRegistry = @"Galaxy/{0}/";
        private const string IndexGateway = @"IndexGateway";
        public static string ClientName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(clientName))
                {
                    // An empty section name reads the value directly under the formatted base
                    // path.
                    clientName = readRegistry("", RegistryConstants.PHYSICALNODENAME);
                }

                return clientName;
            }
        }

        public static string GetCSHostName()
        {
            string mod = "CVRegistry:GetCSHostName";
            string csHostName = null;

            // A cached value wins. On a miss the registry is read, but the result is not stored
            // back here.
            Object csHostObj = DM2Cache.CacheImpl.Get(RegistryConstants.CSHOSTNAME, DM2Cache.CacheImpl.CacheEntity.Registry);
            if (csHostObj == null)
            {
                csHostName = readRegistry(RegistryConstants.COMMSERVE, RegistryConstants.CSHOSTNAME);
                LogUtil.getLogger().DebugLvl(mod,20,"Using cshostname["+csHostName+"]");
            }
            else
            {
                csHostName = csHostObj.ToString();
            }

            return csHostName;
        }
        public static string GetCSGUID()
        {
            string csGUID = null;
            Object csGUIDObj = DM2Cache.CacheImpl.Get(RegistryConstants.CSGUID, DM2Cache.CacheImpl.CacheEntity.Registry);
            if (csGUIDObj == null)
            {
                // Same cache-then-registry order as GetCSHostName, also without storing the value
                // read.
                csGUID = readRegistry(RegistryConstants.COMMSERVE, RegistryConstants.CSGUID);
            }
            else
            {
                csGUID = csGUIDObj.ToString();
            }

            return csGUID;
        }

        public static string GetIndexGatewayKey(string keyName)
        {
            string keyValue = null;

            Object csGUIDObj = DM2Cache.CacheImpl.Get(keyName, DM2Cache.CacheImpl.CacheEntity.Registry);
            if (csGUIDObj == null)
            {
                keyValue = readRegistry(IndexGateway, keyName);
                // Stores the value just read so later calls for the same key name skip the
                // registry. The cache key is the bare value name within the Registry entity.
                DM2Cache.CacheImpl.Add(keyName, keyValue, DM2Cache.CacheImpl.CacheEntity.Registry);
            }
            else
            {
                keyValue = csGUIDObj.ToString();
            }

            return keyValue;
        }

        /// <summary>
        /// Returns null when the key is missing or is not a string; when opening or reading the key
        /// throws, the failure is logged at level 20 and thrown again.
        /// </summary>
        public static string readRegistry(string _sectionName, string _regKey)
        {
            string mod = "CVRegistry:readRegistry";
            string _regValue = null;
            try
            {
                string sKeyPath = getFocus();
                // For example, with focus F and section IndexGateway, the key opened is the base
                // path with F substituted, followed by IndexGateway.
                using (CvRegistryKey key = CvRegistry.OpenKey(string.Format(baseRegistry, sKeyPath) + _sectionName))
                {
                    if (key != null)
                        _regValue = key.GetValue(_regKey) as string;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().DebugLvl(mod, 20, "Cannot read registry [" + _regKey + "] from section [" + _sectionName + "]");
                throw;
            }
            return _regValue;
        }


        public static string GetJobResultsDir()
        {
            //"Galaxy/13/Machines/<Client>"
            return readRegistry("" + RegistryConstants.MACHINES + "/" + ClientName, RegistryConstants.JOBRESULTSDIR);
        }

        /// <summary>
        /// Get the focus of the current instance.
        /// </summary>
        /// <returns>Focus of the current instance.</returns>
        private static string getFocus()
        {
            return CvDotNetCoreStub.CvStubs.Pelvevel.CvFocus.getFocus();

        }

        public static int GetPortNumber()
        {
            // Default port used when the value is missing or empty. A non-numeric value makes
            // int.Parse throw FormatException.
            int nPort = 5000;
            string sPort = null;
            sPort = readRegistry(IndexGateway, RegistryConstants.NPORT);
            if (!string.IsNullOrEmpty(sPort))
            {
                nPort = int.Parse(sPort);
            }
            return nPort;
        }

        public static string GetUrlRoot()
        {
            // Falls back to the literal section name IndexGateway when sUrlRoot is unset or empty.
            string sUrlRoot = IndexGateway;
            string urlRoot = null;

            urlRoot = readRegistry(IndexGateway, "sUrlRoot");
            if (!string.IsNullOrEmpty(urlRoot))
            {
                sUrlRoot = urlRoot;
            }

            return sUrlRoot;
        }

        public static Boolean IsAuthenticationEnabled()
        {
            Boolean enableAuthentication = false;
            string enableAuthenticationStr = null;

            Object enableEncryptionObj = DM2Cache.CacheImpl.Get(RegistryConstants.ENABLEAUTHENTICATION, DM2Cache.CacheImpl.CacheEntity.Registry);
            if (enableEncryptionObj == null)
            {
                enableAuthenticationStr = readRegistry(IndexGateway, RegistryConstants.ENABLEAUTHENTICATION);
                if (!string.IsNullOrEmpty(enableAuthenticationStr))
                {
                    // Boolean.Parse accepts True or False in any letter case, with surrounding
                    // whitespace. Other text, such as 1, throws FormatException before anything is
                    // cached.
                    enableAuthentication = Boolean.Parse(enableAuthenticationStr);
                }
                // The result is cached even when the value was missing, so later calls read the
                // cached value instead of the registry.
                DM2Cache.CacheImpl.Add(RegistryConstants.ENABLEAUTHENTICATION, enableAuthentication, DM2Cache.CacheImpl.CacheEntity.Registry);
            }
            else
            {
                // TryParse leaves false for a cached value that does not parse.
                Boolean.TryParse(enableEncryptionObj.ToString(), out enableAuthentication);
            }

            return enableAuthentication;
        }

        public static bool ReadRegistryAsNumber(string key, ref int value)
        {
            // value is changed only when the key has content; on a false return the caller's value
            // is left as it was. Non-numeric content throws.
            string valueStr = readRegistry(IndexGateway, key);
            bool fValid = false;
            if (!string.IsNullOrEmpty(valueStr))
            {
                fValid = true;
                value = int.Parse(valueStr);
            }
            return fValid;
        }

        public static string GetWebserverClientName()
        {
            string webServerClientName = null;
            // Reads the primary key first. An empty or missing value falls back to the default
            // key, whose value is returned as read, possibly null.
            string wsClient = readRegistry(IndexGateway, RegistryConstants.WEBSERVER_CLIENT_NAME);
            if (!string.IsNullOrEmpty(wsClient))
            {
                webServerClientName = wsClient;
            }
            else
            {
                webServerClientName = readRegistry(IndexGateway, RegistryConstants.DEFAULT_WEBSERVER_CLIENT_NAME);
            }
            return webServerClientName;
        }

        public static string GetWebserverURL()
        {
            string webServerURL = null;
            // Same primary-then-default lookup as GetWebserverClientName.
            string wsServerURL = readRegistry(IndexGateway, RegistryConstants.WEBSERVERURL);
            if (!string.IsNullOrEmpty(wsServerURL))
            {
                webServerURL = wsServerURL;
            }
            else
            {
                webServerURL = readRegistry(IndexGateway, RegistryConstants.DEFAULT_WEBSERVERURL);
            }
            return webServerURL;
        }





    }



}
