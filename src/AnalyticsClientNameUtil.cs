using DM2WebLib.Utils;
using System;
using System.Reflection;

namespace DM2WebLib
{
    /// <summary>
    /// Resolves the host:port to client name lookup by loading the analytics engine through
    /// reflection, which is expected to assign the delegate.
    /// </summary>
    public class AnalyticsClientNameUtil
    {
        public delegate string GetClientNameDelegate(string hostname, int port);
        private static GetClientNameDelegate _clientNameLookUpDel;
        private static object lockObj = new object();

        /// <summary>
        /// Returns the instance of look up delegate
        /// </summary>
        public static GetClientNameDelegate ClientNameLookUp
        {
            get
            {
                // Don't remove this lock. When more then one thread call this property then assembly will be load twice if this lock is not in place.
                // in case of loss function is not invoked.
                if (_clientNameLookUpDel == null)
                {
                    // Double-checked lock, so concurrent first callers run the reflective
                    // initialisation only once.
                    lock (lockObj)
                    {
                        if (_clientNameLookUpDel == null)
                        {
                            Type AnalyticsEngineType = ReflectionUtil.GetType("com.pelvevel.biz.common.AnalyticsEngineImpl");
                            if (AnalyticsEngineType == null)
                                throw new Exception("Analytics Engine Couldnot be initialized.");

                            MethodInfo methodInfo = AnalyticsEngineType.GetMethod("InitializeClientNameLookUp");
                            if (methodInfo == null)
                            {
                                throw new Exception("ClientName lookup method couldnt be found");
                            }

                            // The invoked method is expected to set ClientNameLookUp through the
                            // setter. If it does not, null is returned, and calling it throws in
                            // GetClientName.
                            methodInfo.Invoke(null, null);
                        }
                    }
                }
                return _clientNameLookUpDel;
            }
            set { _clientNameLookUpDel = value; }
        }

        /// <summary>
        /// Returns the client name that is used by Analytics Engine.
        /// </summary>
        /// <param name="hostName"></param>
        /// <param name="portNumber"></param>
        /// <returns></returns>
        public static Tuple<String, NetworkClientType> GetClientName(String hostName, int portNumber)
        {
            string funcLabel = "AnalyticsClientNameUtil:GetClientName";
            string clientName = null;
            try
            {
                clientName = ClientNameLookUp(hostName, portNumber);
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(funcLabel, ex);
            }
            // Any lookup failure yields a null name, which GetUri treats as no client found. The
            // type is always Analytics.
            return new Tuple<string, NetworkClientType>(clientName, NetworkClientType.Analytics);
        }
    }
}
