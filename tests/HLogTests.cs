/*
 * Checks that HLog writes every level into log/belsatra.log under the test output folder, with and
 * without an exception and through the formatted variants. It also checks that each line names the
 * calling method. Each test tags its messages with a fresh GUID, so lines left in the file by
 * earlier runs cannot satisfy the checks.
 */
using System;
using System.IO;
using CsharpLog;
using Xunit;

namespace belsatra.Tests
{
    public class HLogTests
    {
        static string LogText()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "log", "belsatra.log");
            // FileShare.ReadWrite lets the test open the file while the logger may still hold it
            // open for writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void EveryLevelReachesTheLogFileWithTheCallersName()
        {
            string id = Guid.NewGuid().ToString("N");
            HLog.Debug("debug " + id);
            HLog.Info("info " + id);
            HLog.Warn("warn " + id);
            HLog.Error("error " + id);
            HLog.Error("error with exception " + id, new InvalidOperationException("inner " + id));
            HLog.Fatal("fatal " + id);
            HLog.Fatal("fatal with exception " + id, new InvalidOperationException("fatal inner " + id));

            string[] lines = LogText().Split('\n');
            foreach (var expected in new[] { ("DEBUG", "debug "), ("INFO", "info "), ("WARN", "warn "), ("ERROR", "error "), ("ERROR", "error with exception "), ("FATAL", "fatal "), ("FATAL", "fatal with exception ") })
            {
                // The message text follows " - " on its line. That same line must also hold the
                // level name and the caller's name, written as ":" then the test method name then
                // "(".
                string line = Array.Find(lines, l => l.Contains(" - " + expected.Item2 + id));
                Assert.NotNull(line);
                Assert.Contains(expected.Item1, line);
                Assert.Contains(":EveryLevelReachesTheLogFileWithTheCallersName(", line);
            }
            // Exception texts are searched in the whole log, since they need not sit on the
            // message's own line.
            string text = string.Join("\n", lines);
            Assert.Contains("inner " + id, text);
            Assert.Contains("fatal inner " + id, text);
        }

        [Fact]
        public void FormattedCallsWriteTheirArgumentsFormatted()
        {
            string id = Guid.NewGuid().ToString("N");
            HLog.DebugFormatted("d {0} {1}", id, 1);
            HLog.InfoFormatted("i {0} {1}", id, 2);
            HLog.WarnFormatted("w {0} {1}", id, 3);
            HLog.ErrorFormatted("e {0} {1}", id, 4);
            // The {1:D3} format pads 5 to three digits, so the log must show 005.
            HLog.FatalFormatted("f {0} {1:D3}", id, 5);

            string text = LogText();
            Assert.Contains(":FormattedCallsWriteTheirArgumentsFormatted(", text);
            Assert.Contains("d " + id + " 1", text);
            Assert.Contains("i " + id + " 2", text);
            Assert.Contains("w " + id + " 3", text);
            Assert.Contains("e " + id + " 4", text);
            Assert.Contains("f " + id + " 005", text);
        }
    }
}
