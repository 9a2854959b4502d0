/*
 * Checks the dmConf and CVRegistryWrapper settings readers against the file-based registry that
 * TestRegistry writes under its root. CacheTests show that values are cached for the time set in
 * CacheExpirationTimeInSecFor_Registry, so a changed value is seen only after its entry expires.
 * SettingsTests cover defaults for missing or unparsable values, which registry section each
 * reader uses, derived paths and URLs, a section whose values cannot be read, and a missing
 * CV_REGISTRY_ROOT environment variable.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace DM2WebLib.Tests
{
    public class CacheTests
    {
        [Fact]
        public void CachedFlagAnswersFromTheCacheUntilItsEntryExpires()
        {
            // Entries here expire after 2 seconds, and the first read caches false.
            TestRegistry.Set("DM2WebSearchServer", "CacheExpirationTimeInSecFor_Registry", "2");
            TestRegistry.Set("DM2WebSearchServer", "sEnableCIFailedOnly", "false");
            Assert.False(dmConf.IsCIFailedOnlyEnabled());

            TestRegistry.Set("DM2WebSearchServer", "sEnableCIFailedOnly", "true");
            // The registry now says true, but the cached false is still returned.
            Assert.False(dmConf.IsCIFailedOnlyEnabled());

            // 2.2 seconds passes the 2-second expiry, so this read goes back to the registry and
            // sees true.
            Thread.Sleep(2200);
            Assert.True(dmConf.IsCIFailedOnlyEnabled());
        }

        [Fact]
        public void ContentPreviewUrlNeedsThePortThenNamesEachMode()
        {
            // Without ContentAnalyzer/contentPreviewPort the call throws a plain Exception with
            // this message.
            Exception missing = Assert.Throws<Exception>(() => dmConf.GetContentPreviewServiceURL(ExtractorServiceCallMode.Rest));
            Assert.Equal("Content extractor service port number not available.", missing.Message);

            TestRegistry.Set("ContentAnalyzer", "contentPreviewPort", "8020");
            Assert.Equal("http://localhost:8020/CvContentPreviewGenApp/messagequeue/DoAnalysis",
                dmConf.GetContentPreviewServiceURL(ExtractorServiceCallMode.RestDoAnalysis));
            Assert.Equal("http://localhost:8020/CvContentPreviewGenApp/messagequeue/GetAnalysisResult",
                dmConf.GetContentPreviewServiceURL(ExtractorServiceCallMode.RestGetAnalysisResult));
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void ReadersGiveTheValueOrTheirDefaultWhenMissing()
        {
            // Before the values exist, each reader returns the default passed in, and
            // ReadRegistryAsNumber returns false and leaves the ref argument at -1.
            Assert.Equal(3, dmConf.GetGenericIntVal("TestIntSetting", 3));
            Assert.Equal("fallback", dmConf.GetGenericStringVal("TestStrSetting", "fallback"));
            Assert.Equal(9, dmConf.GetMediaAgentRegistrySettingAsNumber("TestMaSetting", 9));
            int number = -1;
            Assert.False(CVRegistryWrapper.ReadRegistryAsNumber("TestGwNumber", ref number));
            Assert.Equal(-1, number);

            // The generic readers use the DM2WebSearchServer section, the media agent reader uses
            // MediaAgent, and CVRegistryWrapper reads IndexGateway.
            TestRegistry.Set("DM2WebSearchServer", "TestIntSetting", "42");
            TestRegistry.Set("DM2WebSearchServer", "TestStrSetting", "some text");
            TestRegistry.Set("MediaAgent", "TestMaSetting", "11");
            TestRegistry.Set("IndexGateway", "TestGwNumber", "55");
            Assert.Equal(42, dmConf.GetGenericIntVal("TestIntSetting", 3));
            Assert.Equal("some text", dmConf.GetGenericStringVal("TestStrSetting", "fallback"));
            Assert.Equal(11, dmConf.GetMediaAgentRegistrySettingAsNumber("TestMaSetting", 9));
            Assert.True(CVRegistryWrapper.ReadRegistryAsNumber("TestGwNumber", ref number));
            Assert.Equal(55, number);
        }

        [Fact]
        public void BadOrMissingValuesFallBackAsDocumented()
        {
            // With no nPort set, the port is 5000.
            Assert.Equal(5000, CVRegistryWrapper.GetPortNumber());
            TestRegistry.Set("IndexGateway", "nPort", "8400");
            Assert.Equal(8400, CVRegistryWrapper.GetPortNumber());

            TestRegistry.Set("DM2WebSearchServer", "QueryTimeoutInMs", "abc");
            // A non-numeric timeout falls back to 600000 ms, ten minutes, rather than failing.
            Assert.Equal(600000, dmConf.getTimeoutInMS());

            TestRegistry.Set("DM2WebSearchServer", "sGenerateCommonPreview", "yes");
            // The text "yes" does not count as enabled.
            Assert.False(dmConf.isGenerateCommonPreviewEnabled());

            // A number cached under a flag's name, the flag itself missing: the flag's default.
            dmConf.GetWebSearchServerRegistrySettingAsNumber("TestFlagReadAsNumber", 1);
            Assert.True(dmConf.GetWebSearchServerRegistrySettingAsBoolean("TestFlagReadAsNumber", true));
            dmConf.GetGenericIntValWithCache("sDM2DELETEFILE", 1);
            Assert.True(dmConf.isDeleteFile());
        }

        [Fact]
        public void AuthenticationCheckThatCannotReadTheRegistryThrowsAndCachesNothing()
        {
            TestRegistry.Set("IndexGateway", "bEnableAuthentication", "True");
            // A section's values live in a .properties file under Galaxy/Instance001/<section>.
            // Moving it aside makes room for the socket.
            string file = Path.Combine(TestRegistry.Root, "Galaxy", "Instance001", "IndexGateway", ".properties");
            File.Move(file, file + ".kept");
            // A socket where the values file should be: the key opens, but reading it fails.
            try
            {
                using (var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified))
                {
                    socket.Bind(new UnixDomainSocketEndPoint(file));
                    // ThrowsAny accepts IOException or any type derived from it.
                    Assert.ThrowsAny<IOException>(() => CVRegistryWrapper.IsAuthenticationEnabled());
                }
            }
            finally
            {
                // Passing true overwrites whatever is left at the path, so the original values
                // file comes back.
                File.Move(file + ".kept", file, true);
            }
            // With the file back the check returns true, so the failed attempt left nothing cached
            // that changes the answer.
            Assert.True(CVRegistryWrapper.IsAuthenticationEnabled());
        }

        [Fact]
        public void ClientNameComesFromCommServeOnlyOnACommServe()
        {
            // With nPLATTYPE 3 the client name comes from CommServe/sCSCLIENTNAME.
            TestRegistry.Set("Base", "nPLATTYPE", "3");
            TestRegistry.Set("CommServe", "sCSCLIENTNAME", "csclient");
            Thread.Sleep(1100);
            Assert.Equal("csclient", dmConf.getClientName());

            TestRegistry.Set("Base", "nPLATTYPE", "2");
            Thread.Sleep(1100);
            // Any other platform type gives the machine's own client name, which is testclient in
            // this registry.
            Assert.Equal("testclient", dmConf.getClientName());
        }

        [Fact]
        public void JobResultsFolderIsTheRestoreFolderUnlessACachePathIsSet()
        {
            // Section names may contain a slash. The job results folder of client testclient
            // serves as the restore folder until szCacheDataFilesPath is set.
            TestRegistry.Set("Machines/testclient", "dJOBRESULTSDIR", "/jobresults/testclient");
            Assert.Equal("/jobresults/testclient", dmConf.getJobResultsDirectory());
            Assert.Equal("/jobresults/testclient", dmConf.getRestoreFolderPath());

            TestRegistry.Set("DM2WebSearchServer", "szCacheDataFilesPath", "/cache/data");
            Assert.Equal("/cache/data", dmConf.getRestoreFolderPath());
        }

        [Fact]
        public void WebserverUrlPrefersTheExplicitSetting()
        {
            TestRegistry.Set("IndexGateway", "sDefaultWebServerURL", "http://default");
            Assert.Equal("http://default", CVRegistryWrapper.GetWebserverURL());

            // Once sWebServerURL exists it is used in place of sDefaultWebServerURL.
            TestRegistry.Set("IndexGateway", "sWebServerURL", "http://explicit");
            Assert.Equal("http://explicit", CVRegistryWrapper.GetWebserverURL());
        }

        [Fact]
        public void MissingRegistryRootGivesEveryDefault()
        {
            TestRegistry.Set("DM2WebSearchServer", "NoRootInt", "8");
            TestRegistry.Set("IndexGateway", "sUrlRoot", "OwnRoot");
            // Clearing CV_REGISTRY_ROOT makes every read miss, so the readers give their defaults:
            // 5 for the int, IndexGateway as the URL root, null from readRegistry and 1200 seconds
            // as expiry.
            Environment.SetEnvironmentVariable("CV_REGISTRY_ROOT", null);
            try
            {
                Assert.Equal(5, dmConf.GetGenericIntVal("NoRootInt", 5));
                Assert.Equal("IndexGateway", CVRegistryWrapper.GetUrlRoot());
                Assert.Null(CVRegistryWrapper.readRegistry("IndexGateway", "sUrlRoot"));
                Assert.Equal(1200, dmConf.GetExpirationTimeInSec());
            }
            finally
            {
                // Restoring the variable in finally keeps later tests on the test registry. The
                // read after it shows the value was there all along.
                Environment.SetEnvironmentVariable("CV_REGISTRY_ROOT", TestRegistry.Root);
            }
            Assert.Equal("OwnRoot", CVRegistryWrapper.GetUrlRoot());
        }
    }
}
