/*
 * Tests the three kinds of log that LogFactory creates: a daily file, the Trace listeners and the
 * event log. Each test writes inside a using block, so the log is disposed before its output is
 * read. The file test rebuilds the day's file path under CommonDocuments from the UTC date. The
 * trace test attaches a StringWriter listener for the length of the write. The event test points
 * Mono's event log at a temporary directory through an environment variable, and it restores the
 * variable and deletes the directory afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Selmenex.Util;
using Xunit;

namespace Selmenex.Tests
{
    public class LogTests
    {
        [Fact]
        public void FileLogWritesEnabledLevelsToTheDaysFile()
        {
            // The Guid makes the entry unique, so the check below cannot match text left in the
            // same day's file by an earlier run.
            string message = "file entry " + Guid.NewGuid();
            using (Log log = LogFactory.Create("LogTests", LogType.File))
            {
                log.Info(message);
                log.Debug("debug " + message);
            }

            // The file name is built from the current UTC date in yyMMdd form inside a
            // SelmenexClientLogs folder.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                "SelmenexClientLogs", string.Format("Selmenex.{0:yyMMdd}.log", DateTime.UtcNow));
            string text = File.ReadAllText(path);
            // An entry holds the level padded to eight characters, then "Selmenex.Util, LogTests",
            // then CRLF and the message.
            Assert.Contains("Info    Selmenex.Util, LogTests\r\n" + message, text);
            // Debug entries are not written with the log's default levels, while Info is.
            Assert.DoesNotContain("debug " + message, text);
        }

        [Fact]
        public void TraceLogWritesToTheTraceListeners()
        {
            var output = new StringWriter();
            var listener = new TextWriterTraceListener(output);
            Trace.Listeners.Add(listener);
            try
            {
                using (Log log = LogFactory.Create("LogTests", LogType.Trace))
                {
                    log.Warning("trace entry");
                }
            }
            finally
            {
                // The listener is removed in finally because Trace.Listeners is process-wide and
                // would otherwise keep capturing output for later tests.
                Trace.Listeners.Remove(listener);
            }
            Assert.Contains("Warning: ", output.ToString());
            Assert.Contains("Selmenex.Util, LogTests\r\ntrace entry", output.ToString());
        }

        [Fact]
        public void EventLogWritesAnEntry()
        {
            string dir = Path.Combine(Path.GetTempPath(), "selmenex-eventlog-" + Guid.NewGuid());
            // The "local:" form makes Mono's event log write entries as files under the given
            // directory, which the test then searches.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
            try
            {
                using (Log log = LogFactory.Create("LogTests", LogType.Event))
                {
                    log.Error("event entry");
                }
                Assert.Contains(Directory.GetFiles(dir, "*", SearchOption.AllDirectories),
                    f => File.ReadAllText(f).Contains("event entry"));
            }
            finally
            {
                // The variable is cleared and the directory is deleted even when the check fails.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
