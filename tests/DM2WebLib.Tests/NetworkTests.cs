/*
 * Tests CvNetworkClient's URI handling and AnalyticsClientNameUtil against a small local HTTP
 * responder. StartPingServer listens on a free loopback port and answers 200 only to the
 * AnalyticsSvc ping path. GetUri can therefore tell a reachable host from an unreachable one, and
 * it records the outcome in CacheImpl under an NW_<host>_Analytics key. The remaining tests cover
 * ParseUri's port handling and the inputs for client names and tunnel ports.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DM2WebLib.DM2Cache;
using Xunit;

namespace DM2WebLib.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// Answers 200 to the analytics ping path and 404 to anything else, on 127.0.0.1 only.
        /// </summary>
        private static int StartPingServer()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint after
            // Start.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The accept loop runs on a pool thread for the rest of the process. Each connection
            // is answered once and then closed.
            Task.Run(() =>
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        var buffer = new byte[4096];
                        // Only one Read is made per connection. The request line at its start is
                        // all the check looks at.
                        string request = Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                        string status = request.StartsWith("GET /AnalyticsSvc/rest/ping ") ? "200 OK" : "404 Not Found";
                        // An empty body with Connection: close lets the client finish once the
                        // socket closes at the end of the using block.
                        byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        stream.Write(response, 0, response.Length);
                    }
                }
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Fact]
        public void GetUriKeepsAReachableHostAndTunnelsAnUnreachableOne()
        {
            int port = StartPingServer();

            string direct = "http://127.0.0.1:" + port + "/AnalyticsSvc/Server/query";
            Assert.Equal(direct, CvNetworkClient.GetUri(direct));
            Assert.Equal(CvNetworkConnectionOption.Direct, CacheImpl.Get("NW_127.0.0.1_Analytics", CacheImpl.CacheEntity.CvNetworkConnectionOption));

            string far = "http://127.0.0.2:" + port + "/AnalyticsSvc/Server/query";
            Assert.Equal("http://localhost:" + port + "/AnalyticsSvc/Server/query", CvNetworkClient.GetUri(far));
            Assert.Equal(CvNetworkConnectionOption.Tunnel, CacheImpl.Get("NW_127.0.0.2_Analytics", CacheImpl.CacheEntity.CvNetworkConnectionOption));

            // A URI without a port comes back exactly as given.
            Assert.Equal("http://127.0.0.2/AnalyticsSvc/x", CvNetworkClient.GetUri("http://127.0.0.2/AnalyticsSvc/x"));
        }

        [Fact]
        public void ParseUriNeedsANumericPort()
        {
            string hostAndPort, host;
            int port;
            Assert.True(CvNetworkClient.ParseUri("http://server:81/app/x", out hostAndPort, out host, out port));
            Assert.Equal("server:81", hostAndPort);
            Assert.Equal("server", host);
            Assert.Equal(81, port);

            // Without a port ParseUri returns false, but it still fills hostAndPort with the host
            // alone.
            Assert.False(CvNetworkClient.ParseUri("http://server/app", out hostAndPort, out host, out port));
            Assert.Equal("server", hostAndPort);

            // A non-numeric port also gives false, and port is left at 0.
            Assert.False(CvNetworkClient.ParseUri("http://server:ab/app", out hostAndPort, out host, out port));
            Assert.Equal(0, port);
        }

        [Fact]
        public void ClientNameLookupAndTunnelPortInput()
        {
            Tuple<string, NetworkClientType> name = AnalyticsClientNameUtil.GetClientName("hostX", 81);
            Assert.Equal("hostX", name.Item1);
            Assert.Equal(NetworkClientType.Analytics, name.Item2);

            // An empty host gives tunnel port 0.
            Assert.Equal(0u, CvNetworkClient.GetTunnellingPort("", 81));
        }
    }
}
