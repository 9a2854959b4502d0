// Stand-in for the platform's MediaBaseLib.Lite.Utils.HttpUtil: the HTTP ping that CvNetworkClient
// uses to tell whether a server answers.
using System;
using System.Net.Http;

namespace MediaBaseLib.Lite.Utils
{
    public static class HttpUtil
    {
        public class HttpReq
        {
            public string inputUrl;
            public bool logReq;
            /// <summary>
            /// In milliseconds.
            /// </summary>
            public int timeOut;
            public bool logResp;
            public bool useTunnel;
        }

        /// <summary>
        /// An HTTP GET of inputUrl within timeOut: true on a success status, false on any failure.
        /// </summary>
        public static bool PingCheck(HttpReq req)
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(req.timeOut) })
                using (var response = client.GetAsync(req.inputUrl).GetAwaiter().GetResult())
                {
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
