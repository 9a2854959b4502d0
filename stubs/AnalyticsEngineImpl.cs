// Stand-in for the platform's analytics engine, which AnalyticsClientNameUtil loads by name: its
// client name lookup answers with the host name as the client name.
using System;
using System.Reflection;

namespace com.pelvevel.biz.common
{
    public static class AnalyticsEngineImpl
    {
        /// <summary>
        /// Sets DM2WebLib.AnalyticsClientNameUtil.ClientNameLookUp, through reflection since this
        /// assembly can't reference DM2WebLib.
        /// </summary>
        public static void InitializeClientNameLookUp()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                PropertyInfo lookUp = assembly.GetType("DM2WebLib.AnalyticsClientNameUtil")?.GetProperty("ClientNameLookUp");
                if (lookUp != null)
                {
                    lookUp.SetValue(null, Delegate.CreateDelegate(lookUp.PropertyType, typeof(AnalyticsEngineImpl).GetMethod("GetClientName", BindingFlags.NonPublic | BindingFlags.Static)));
                }
            }
        }

        private static string GetClientName(string hostName, int port)
        {
            return hostName;
        }
    }
}
