/*
 * Checks LogUtil, EvDebugDM2Wrapper and CustomXMLSerializer by writing through them and reading
 * back the log files that TestRegistry.ReadLog finds by logger name. Loggers are set up with
 * LogUtil.Initialize or obtained through getLogger. Their debug level comes from EventManager
 * registry values, and entries above that level are dropped. XmlSample serves both as a logged XML
 * object and for serializer round trips. One test has a writer thread add many loggers while the
 * test thread keeps looking up the newest one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DM2WebLib.Utils;
using Xunit;

namespace DM2WebLib.Tests
{
    /// <summary>
    /// Mixes public fields, a property and a list, so the serializer tests cover each kind of
    /// member.
    /// </summary>
    public class XmlSample
    {
        public string Name;
        public int Count { get; set; }
        public List<string> Tags;
    }

    public class LoggingTests
    {
        [Fact]
        public void LoggerWithAJobIdWritesTheMessageFunctionAndJobId()
        {
            // The last argument is a job id. The test expects it to appear in the written line
            // between spaces, next to the function name.
            LogUtil.Initialize("JobLogTest", null, false, 4242);
            // Arguments are substituted as with string.Format, so "{kept}" inside an argument
            // stays literal because it is not part of the format string.
            LogUtil.getLogger("JobLogTest").DebugLvl("Tests:JobLog", 1, "message [{0}] {1}", "m1", "{kept}");

            // Single fails if the message is missing or written twice, so this also checks that
            // exactly one entry was written.
            string line = TestRegistry.ReadLog("JobLogTest").Split('\n').Single(l => l.Contains("message [m1] {kept}"));
            Assert.Contains(" 4242 ", line);
            Assert.Contains(" Tests:JobLog ", line);
        }

        [Fact]
        public void EntryAboveTheLoggerLevelIsLeftOut()
        {
            // The level is read from EventManager under <name>_DEBUGLEVEL. With 3, entries at
            // level 3 are written and those at 4 are not.
            TestRegistry.Set("EventManager", "LevelLogTest_DEBUGLEVEL", "3");
            EvDebugDM2Wrapper logger = LogUtil.getLogger("LevelLogTest");
            logger.DebugLvl("Tests:Level", 4, "above the level");
            logger.DebugLvl("Tests:Level", 3, "at the level");

            string log = TestRegistry.ReadLog("LevelLogTest");
            Assert.Contains("at the level", log);
            Assert.DoesNotContain("above the level", log);
        }

        [Fact]
        public void LogXMLObjectWritesTheXmlOnlyWhenTheLevelAllows()
        {
            // The entry at level 5 is written and the one at 6 is left out. Both go to the
            // IndexGateway log as the message, a colon, then XML whose root element carries the
            // full type name.
            LogUtil.LogXMLObject("Tests:Xml", "sample at 5", new XmlSample { Name = "five" }, 0, 5);
            LogUtil.LogXMLObject("Tests:Xml", "sample at 6", new XmlSample { Name = "six" }, 0, 6);

            string log = TestRegistry.ReadLog("IndexGateway");
            Assert.Contains("sample at 5: ", log);
            Assert.Contains("<DM2WebLib.Tests.XmlSample", log);
            Assert.Contains("<Name>five</Name>", log);
            Assert.DoesNotContain("sample at 6", log);
        }

        [Fact]
        public void LoggerIsFoundWhileAnotherThreadAddsLoggers()
        {
            // The map of loggers grows many times while this thread looks up the newest one.
            string[] names = Enumerable.Range(0, 60000).Select(i => "AddedLogTest" + i).ToArray();
            // added counts finished Initialize calls. Interlocked and Volatile make each increment
            // visible to the reading thread, so names[count - 1] always names a logger that has
            // already been added.
            int added = 0;
            var writer = new Thread(() =>
            {
                foreach (string name in names)
                {
                    LogUtil.Initialize(name, null, false);
                    Interlocked.Increment(ref added);
                }
            });
            writer.Start();
            var failures = new List<Exception>();
            // Exceptions from a lookup are collected rather than rethrown, so the loop keeps
            // reading until the writer thread ends and all failures are reported together.
            while (writer.IsAlive)
            {
                int count = Volatile.Read(ref added);
                try
                {
                    // Before the first logger is added there is nothing to look up, and names[-1]
                    // would throw.
                    if (count > 0)
                    {
                        LogUtil.getLogger(names[count - 1]);
                    }
                }
                catch (Exception ex)
                {
                    failures.Add(ex);
                }
            }
            Assert.Empty(failures);
        }

        [Fact]
        public void WrapperGetLoggerSwitchesWithTheFileName()
        {
            EvDebugDM2Wrapper first = EvDebugDM2Wrapper.getLogger("WrapperFirst");
            EvDebugDM2Wrapper second = EvDebugDM2Wrapper.getLogger("WrapperSecond");
            Assert.NotSame(first, second);
            // Lookup ignores case: the lower-case name returns the same instance as WrapperSecond.
            Assert.Same(second, EvDebugDM2Wrapper.getLogger("wrappersecond"));

            second.Debug("Tests:Wrapper", "to the second file");
            Assert.Contains("to the second file", TestRegistry.ReadLog("WrapperSecond"));
            // Each wrapper writes to its own file, so the message must not appear in the first
            // logger's log.
            Assert.DoesNotContain("to the second file", TestRegistry.ReadLog("WrapperFirst"));
        }

        [Fact]
        public void LogExceptionWritesTheMessageAndStackTrace()
        {
            try
            {
                throw new InvalidOperationException("boom for the log");
            }
            catch (Exception ex)
            {
                LogUtil.getLogger("ExceptionLogTest").logException("Tests:Exception", ex);
            }

            string log = TestRegistry.ReadLog("ExceptionLogTest");
            Assert.Contains("Exception Message [boom for the log]", log);
            Assert.Contains("Exception StackTrace [", log);
            // The stack trace contains the throwing method's name, which shows the trace itself
            // was logged and not only its label.
            Assert.Contains(nameof(LogExceptionWritesTheMessageAndStackTrace), log);
        }

        [Fact]
        public void CustomXMLSerializerRoundTripsThroughAFileAndAString()
        {
            var serializer = new CustomXMLSerializer();
            string file = Path.Combine(TestRegistry.Root, "sample.xml");
            // Serialize with a path writes to that file. Deserialize with a string treats it as a
            // path, while the TextReader overload reads XML text.
            serializer.Serialize(new XmlSample { Name = "file", Count = 3 }, file);
            XmlSample fromFile = serializer.Deserialize<XmlSample>(file);
            Assert.Equal("file", fromFile.Name);
            Assert.Equal(3, fromFile.Count);

            // Without a path, Serialize returns the XML as a string.
            string xml = serializer.Serialize(new XmlSample { Name = "text", Count = 4, Tags = new List<string> { "a", "b" } });
            XmlSample fromString = serializer.Deserialize<XmlSample>(new StringReader(xml));
            Assert.Equal("text", fromString.Name);
            Assert.Equal(4, fromString.Count);
            Assert.Equal(new[] { "a", "b" }, fromString.Tags);

            // A missing file surfaces as FileNotFoundException, not as a null result.
            Assert.Throws<FileNotFoundException>(() => serializer.Deserialize<XmlSample>(Path.Combine(TestRegistry.Root, "none.xml")));
        }
    }
}
