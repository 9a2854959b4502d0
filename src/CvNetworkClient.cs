/*
 * Rewrites an outbound service URI so that it reaches a remote client either directly or through a
 * local TPPM port, but only when firewall code is enabled in config. GetUri parses the host and
 * port and resolves a client name, asking AnalyticsClientNameUtil when none is passed. It then
 * looks in the cache for an earlier Direct or Tunnel decision for that client and
 * NetworkClientType. On a cache miss, OpenConnection pings the target directly; if that fails, it
 * gets a local port from GetTunnellingPort, swaps "host:port" for "localhost:<port>", pings again,
 * and caches the route that answered. Any failure leaves the caller's URI unchanged.
 */
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using CVCICliWrapper;
using MediaBaseLib.Lite.Utils;
using System;

namespace DM2WebLib
{
    public static class CvNetworkClient
    {
        /// <summary>
        /// While this is false, GetUri returns its input untouched and GetTunnellingPort returns 0,
        /// so none of the tunnel logic runs.
        /// </summary>
        private static bool EnableFirewallCode = false;
        /// <summary>
        /// Holds minutes. It is multiplied by 60 before being passed to AddWithExpiry, so the
        /// default of 30 becomes 1800.
        /// </summary>
        private static int CONNECTION_OPTION_CACHE_ABSOLUTE_EXPIRED_IN_MINS;
        private static int PING_TIMEOUT;  //in milliseconds
        /// <summary>
        /// When true, OpenConnection skips the direct ping. The tunnel is tried first and is the
        /// only route that gets cached.
        /// </summary>
        private static bool ALWAYS_USE_TPPM;

        /// <summary>
        /// All settings are read once, at type initialization, into static fields. Config changes
        /// made after that do not reach these fields.
        /// </summary>
        static CvNetworkClient()
        {
            EnableFirewallCode = false;
            CONNECTION_OPTION_CACHE_ABSOLUTE_EXPIRED_IN_MINS = dmConf.GetGenericIntVal("CvNetworkConnectionOptionCacheExpire", 30);    //Default 30 min
            PING_TIMEOUT = dmConf.GetGenericIntVal("CvNetworkConnectionPingTimeOutInMs", 30000);    //Default 30 sec
            ALWAYS_USE_TPPM = dmConf.GetGenericBoolVal("AlwaysUseTPPM", false);
            CheckEnableFirewallCodeStatus();
        }

        private static void CheckEnableFirewallCodeStatus()
        {
            EnableFirewallCode = dmConf.IsFirewallCodeEnabled();
        }

        public static string GetUri(string uri, string clientName = null, NetworkClientType networkClientType = NetworkClientType.None)
        {
            string funcLabel = "CvNetworkClient::GetUri";
            string newUri = uri;
            if (EnableFirewallCode)
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(uri))
                    {
                        // Thrown only to reach the catch below, which logs the problem and returns
                        // the original uri.
                        throw new Exception("Invalid uri: blank");
                    }
                    string hostAndPort = string.Empty;
                    string hostName = string.Empty;
                    int portNumber = 0;
                    // A URI already rewritten by OpenTunnel has host "localhost", so passing it
                    // through GetUri again leaves it as it is.
                    if (ParseUri(uri, out hostAndPort, out hostName, out portNumber) && hostName != "localhost")
                    {
                        if (string.IsNullOrEmpty(clientName))
                        {
                            // The lookup supplies both the name and the client type. The name is
                            // null if the lookup failed, which sends control to the "Failed to get
                            // client name" branch.
                            Tuple<string, NetworkClientType> lookupTuple = AnalyticsClientNameUtil.GetClientName(hostName, portNumber);
                            clientName = lookupTuple.Item1;
                            networkClientType = lookupTuple.Item2;
                        }
                        if (!string.IsNullOrEmpty(clientName))
                        {
                            // Example: client "c1" with type Analytics gives the key
                            // "NW_c1_Analytics". The same client under another type is cached
                            // separately.
                            string keyConnectionInfo = string.Format("NW_{0}_{1}", clientName, networkClientType.ToString());
                            Object connectionOption = DM2WebLib.DM2Cache.CacheImpl.Get(keyConnectionInfo, CacheImpl.CacheEntity.CvNetworkConnectionOption);
                            if (connectionOption != null)
                            {
                                // A cached decision is not pinged again. Direct keeps the original
                                // uri. Tunnel calls OpenTunnel, which asks GetTunnellingPort for
                                // the port again on each call.
                                switch ((CvNetworkConnectionOption)connectionOption)
                                {
                                    case CvNetworkConnectionOption.Direct:
                                        LogUtil.getLogger().DebugLvl(funcLabel, 10, "client:[{0}] can be connected directly. Returning original uri:[{1}]", clientName, uri);
                                        break;
                                    case CvNetworkConnectionOption.Tunnel:
                                        newUri = OpenTunnel(uri, clientName, portNumber, hostAndPort);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                // Cache miss: probe the routes and cache whichever one answered.
                                newUri = OpenConnection(uri, clientName, portNumber, hostAndPort, keyConnectionInfo, networkClientType);
                            }
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl(funcLabel, 5, "Failed to get client name. [{0}:{1}]", hostName, portNumber);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.getLogger().DebugLvl(funcLabel, 5, "Failed to open tunnel: [{0}]. Exception: [{1}]", uri, ex.Message);
                }
            }
            return newUri;
        }

        private static string OpenConnection(string uri, string mangledClientName, int port, string originalServer, string keyConnectionInfo, NetworkClientType networkClientType)
        {
            string funcLabel = "CvNetworkClient:OpenConnection";
            string newUri = uri;
            HttpUtil.HttpReq httpReq = new HttpUtil.HttpReq()
            {
                inputUrl = uri,
                logReq = false,
                timeOut = PING_TIMEOUT,
                logResp = false,
                useTunnel = false
            };

            bool canDirectConnect = false;
            if (!ALWAYS_USE_TPPM)
            {
                //Before opening the tunnel, we will once do a ping check on target URL. If it succeeds then we don't need to tunnel
                canDirectConnect = DoPingCheck(uri, networkClientType);
            }

            // Only a route that answered a ping is cached. It expires after the configured number
            // of minutes, and the probe then runs again.
            if (canDirectConnect)
            {
                LogUtil.getLogger().DebugLvl(funcLabel, 2, "Was able to ping client: [{0}] directly at port [{1}]. Use direct connection.", mangledClientName, port);
                //Cache the information of open direct connection
                DM2WebLib.DM2Cache.CacheImpl.AddWithExpiry(keyConnectionInfo, CvNetworkConnectionOption.Direct, CacheImpl.CacheEntity.CvNetworkConnectionOption, CONNECTION_OPTION_CACHE_ABSOLUTE_EXPIRED_IN_MINS * 60);
            }
            else
            {
                LogUtil.getLogger().DebugLvl(funcLabel, 5, "Was unable to ping client: [{0}] directly at port [{1}]. Use TPPM connection.", mangledClientName, port);
                //Ping will fail if other end is running AS listener module, since it will reject non polling connection
                //Though even at that case we need to create tunnel for proper outbound connections, so # tunnel instances remains same as that of # servers (Also we will keep track for polling port number in host name | client server mapping API)

                newUri = OpenTunnel(uri, mangledClientName, port, originalServer);
                httpReq.inputUrl = newUri;
                // If OpenTunnel got no port, newUri still equals uri. This is then a second ping
                // of the original address.
                if (DoPingCheck(newUri, networkClientType))
                {
                    //Cache the information of open tunnel information if created successfully
                    DM2WebLib.DM2Cache.CacheImpl.AddWithExpiry(keyConnectionInfo, CvNetworkConnectionOption.Tunnel, CacheImpl.CacheEntity.CvNetworkConnectionOption, CONNECTION_OPTION_CACHE_ABSOLUTE_EXPIRED_IN_MINS * 60);
                }
                else
                {
                    //We were not able to connect to this client through tunnel, possible reasons
                    //->Client is not up 
                    //->Master has not yet updated the client tunnel info in DM2 but it is online (In that case None of the connection will work)
                    newUri = uri;
                }
            }
            // When neither route answers, nothing is cached, so the next GetUri call for this
            // client repeats the whole probe.
            return newUri;
        }

        private static bool DoPingCheck(string uri, NetworkClientType networkClientType)
        {
            Uri newURI = new Uri(uri);
            string host = newURI.Host;
            int port = newURI.Port;
            string scheme = newURI.Scheme;
            string appName = string.Empty;
            // Segments[0] is "/", so a length above 1 means there is at least one path segment.
            // The first of these, with its slash trimmed, is taken as appName.
            if (newURI.Segments?.Length > 1) // CoordSvc/"listing" or AnalyticsSvc/"Server"
            {
                appName = newURI.Segments[1].TrimEnd('/');
            }

            string pingURI = uri;
            if (networkClientType.Equals(NetworkClientType.Analytics))
            {
                pingURI = scheme + "://" + host + ':' + port + '/' + appName + "/" + "rest/ping";
            }
            else if (networkClientType.Equals(NetworkClientType.WebServer))
            {
                appName = "SearchSvc";
                pingURI = scheme + "://" + host + ':' + port + '/' + appName + "/" + "CVWebService.svc";
            }
            else if (networkClientType.Equals(NetworkClientType.CvContentPreview))
            {
                pingURI = scheme + "://" + host + ':' + port + '/' + "CvContentPreviewGenApp";
            }

            var ret = HttpUtil.PingCheck(
                new HttpUtil.HttpReq()
                {
                    inputUrl = pingURI,
                    logReq = false,
                    timeOut = PING_TIMEOUT,
                    logResp = false,
                    useTunnel = false
                }
            );
            LogUtil.getLogger().DebugLvl("DoPingCheck", 2, "Ping {1} for {0}", pingURI, (ret ? "Succesful" : "Failed"));
            return ret;
        }

        private static string OpenTunnel(string uri, string mangledClientName, int port, string originalServer)
        {
            string funcLabel = "CvNetworkClient:OpenTunnel";
            string newUri = uri;
            uint tunnelPort = GetTunnellingPort(mangledClientName, port);
            if (tunnelPort > 0)
            {
                //Use CVFWClient port to re-construct URI
                string alternateServer = "localhost:" + tunnelPort.ToString();
                newUri = ReplaceFirst(uri, originalServer, alternateServer);
                LogUtil.getLogger().DebugLvl(funcLabel, 5, "clientName:[{0}], port:[{1}] Converted uri: [{2}]", mangledClientName, port, newUri);
            }
            return newUri;
        }

        /// <summary>
        /// Returns 0 in these cases: firewall code is off, the name is empty, the port is not
        /// positive, TPPM setup gives no port, or an exception occurs. A name without '*' is
        /// wrapped, so "c1" becomes "*c1*0*0"; names that already contain '*' are passed as they
        /// are. ManagedSetupTPPM fills cachedLocalPort through its ref parameter.
        /// </summary>
        public static uint GetTunnellingPort(string mangledClientName, int portNo)
        {
            string funcLabel = "CvNetworkClient:GetTunnellingPort";
            uint cachedLocalPort = 0;
            if (EnableFirewallCode)
            {
                try
                {
                    if (!string.IsNullOrEmpty(mangledClientName) && portNo > 0)
                    {
                        if (!mangledClientName.Contains('*'))
                        {
                            mangledClientName = "*" + mangledClientName + "*0*0";
                        }
                        ManagedCvFwClient fwClient = new ManagedCvFwClient(dmConf.getFocus());
                        string errMsg = string.Empty;
                        fwClient.ManagedSetupTPPM(mangledClientName, (uint)portNo, string.Empty, ref errMsg, ref cachedLocalPort);
                        // cachedLocalPort is a uint, so this test is true only when it is 0.
                        if (cachedLocalPort <= 0)
                        {
                            LogUtil.getLogger().DebugLvl(
                                funcLabel,
                                1,
                                "Failed to get the TPPM port [{0}] with error message [{1}] for client {2}", cachedLocalPort, errMsg, mangledClientName);
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl(
                                funcLabel,
                                5,
                                "TPPM port [{0}] used for proxy [{1}]", cachedLocalPort, mangledClientName);
                        }
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(
                                funcLabel,
                                5,
                                "Invalid input supplied. Values - [client name: {0}, portNo:{1}]", mangledClientName, portNo);
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.getLogger().DebugLvl(
                                funcLabel,
                                1,
                                "Failed to open tunnel: [client name: {0}, portNo:{1}]", mangledClientName, portNo);
                    // The full exception is logged only at log level 5 or above. Lower levels keep
                    // just the one-line message.
                    if (LogUtil.getLogger().GetLogLevel() >= 5)
                    {
                        LogUtil.getLogger().logException(funcLabel, ex);
                    }
                }
            }

            return cachedLocalPort;
        }

        public enum URIMode { Analytics };

        #region Utility Methods
        public static bool ParseUri(string uri, out string hostAndPort, out string host, out int port)
        {
            hostAndPort = string.Empty;
            host = string.Empty;
            port = 0;
            bool success = false;

            String[] splitOnSlashSpan = uri.Split(new string[] { @"//" }, StringSplitOptions.RemoveEmptyEntries);
            if (splitOnSlashSpan.Length < 2)
            {
                success = false;
            }
            else
            {
                hostAndPort = splitOnSlashSpan[1].Split(new string[] { @"/" }, StringSplitOptions.RemoveEmptyEntries)[0];
                String[] hostAndPortSpan = hostAndPort.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                if (hostAndPortSpan.Length < 2)
                {
                    success = false;
                }
                else
                {
                    host = hostAndPortSpan[0];
                    success = Int32.TryParse(hostAndPortSpan[1], out port);
                }
            }
            return success;
        }

        /// <summary>
        /// Replaces only the first occurrence of originalServer. Text that is not found leaves uri
        /// as it was.
        /// </summary>
        private static string ReplaceFirst(string uri, string originalServer, string alternateServer)
        {
            int index = uri.IndexOf(originalServer);
            if (index < 0)
            {
                return uri;
            }
            return uri.Substring(0, index) + alternateServer + uri.Substring(index + originalServer.Length);
        }
        #endregion
    }
}
