/*
 * Checks EventLog. Initialize writes the version, the level and each entry to a UTF-16
 * TraceLog.txt in the given folder, and a registered listener sees every entry at or above the
 * level. A second Initialize with Warn filters the lower entries out of both.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using NLog;
using Renvarel.Logging;
using Xunit;

namespace Renvarel.Tests
{
    public class EventLogTests
    {
        [Fact]
        public void LogWritesTheTraceFileAndListenersAboveTheLevel()
        {
            var entries = new ConcurrentQueue<string>();
            // The listener is registered before either Initialize and still receives entries after
            // both.
            EventLog.RegisterListener(e => entries.Enqueue(e.FormattedMessage));

            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // Without a level the log runs at Trace, so the trace entry is written too.
            EventLog.Initialize(folder, "1.2.3");
            EventLog.LogTrace("pump {0}", "primed");
            EventLog.LogInfo("pump started");
            EventLog.LogFatal("pump lost");
            LogManager.Flush();

            var text = File.ReadAllText(Path.Combine(folder, "TraceLog.txt"), Encoding.Unicode);
            Assert.Contains("Version: 1.2.3", text);
            Assert.Contains("LogLevel: Trace", text);
            Assert.Contains("EventLogTests.LogWritesTheTraceFileAndListenersAboveTheLevel    pump primed", text);
            Assert.Contains("\tInfo\tEventLogTests.LogWritesTheTraceFileAndListenersAboveTheLevel    pump started", text);
            // The first four space-separated words of each formatted message are dropped before
            // comparing, leaving the logged text.
            Assert.Equal(new[] { "pump primed", "pump started", "pump lost" }, entries.Select(e => e.Split(' ').Skip(4).Aggregate((a, b) => a + " " + b)));

            var quiet = Directory.CreateDirectory(Path.Combine(folder, "warn")).FullName;
            EventLog.Initialize(quiet, "1.2.3", LogLevel.Warn);
            EventLog.LogDebug("fan idle");
            EventLog.LogWarn("fan hot");
            EventLog.LogError("fan stopped");
            LogManager.Flush();

            text = File.ReadAllText(Path.Combine(quiet, "TraceLog.txt"), Encoding.Unicode);
            Assert.DoesNotContain("fan idle", text);
            Assert.Contains("fan hot", text);
            Assert.Contains("fan stopped", text);
            Assert.DoesNotContain(entries, e => e.EndsWith("fan idle"));
            // Three entries from the first run plus the two at Warn and above make five.
            Assert.Equal(5, entries.Count);
        }
    }
}
