/*
 * Checks the logging wrappers. RtdLogging writes a file at a level chosen from a server setting
 * and a local setting, and the static LoggingHelper writes to the event log. The tests change the
 * shared RtdLocalConfig.Instance, so a setting made in one test stays for later ones unless it is
 * reset, as the finally block does. File output is read back through logLines, and event log
 * output through eventLogEntries.
 */
using System;
using System.IO;
using System.Linq;
using NSpring.Logging;
using Sollavo.TorreVex;
using Xunit;

namespace Sollavo.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// Expects exactly one file in the log's directory, so each test passes its own directory
        /// name to keep its files apart.
        /// </summary>
        static string[] logLines(RtdLogging log)
        {
            string file = Assert.Single(Directory.GetFiles(log.LogDirectoryPath));
            Assert.Matches(@"ApplicationLog_" + DateTime.Now.Year + @"\d\d\.txt$", file);
            return File.ReadAllLines(file);
        }

        [Fact]
        public void RtdLoggingWritesItsPatternAtTheServerLevel()
        {
            RtdLocalConfig.Instance.LogFileEnabled = false;
            RtdLocalConfig.Instance.EventLogEnabled = false;
            // The third argument sets the server level to Warning, so Exception passes and Info
            // does not, and the Log call with only a message writes nothing at this level.
            RtdLogging log = new RtdLogging("Admin", true, "Warning", false, null, "ServerLevelLogs");
            Assert.True(log.CanLogLevel(Level.Exception));
            Assert.False(log.CanLogLevel(Level.Info));
            log.Log("not written");
            log.Log(Level.Warning, "written {0}", 1);
            log.Log(new InvalidOperationException("broken"));
            log.Close();

            string[] lines = logLines(log);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} \[WARNING\] \[Admin\] written 1$", lines[0]);
            // Splitting on the level and application prefix checks that the exception's type and
            // message come right after the tags on the second line.
            Assert.StartsWith("System.InvalidOperationException: broken", lines[1].Split(new[] { "[EXCEPTION] [Admin] " }, StringSplitOptions.None)[1]);
            Assert.DoesNotContain(lines, line => line.Contains("not written"));
        }

        [Fact]
        public void LocalLevelLowersTheServerLevel()
        {
            RtdLocalConfig.Instance.LogFileEnabled = true;
            // A local file level of Debug lets Debug lines and the Info startup banner through
            // although the server level is Warning, while Verbose stays out; at the server level
            // alone, the first line is the warning, not the banner.
            RtdLocalConfig.Instance.LogFileLevel = "Debug";
            try
            {
                RtdLogging log = new RtdLogging("Admin", true, "Warning", false, null, "LocalLevelLogs");
                log.Log("debug line", Level.Debug);
                log.Log("verbose line", Level.Verbose);
                log.Close();
                string[] lines = logLines(log);
                Assert.Contains(lines, line => line.EndsWith("[INFO] [Admin] -----------------------Logging Started-----------------------------"));
                Assert.Contains(lines, line => line.EndsWith("[DEBUG] [Admin] debug line"));
                Assert.DoesNotContain(lines, line => line.Contains("verbose line"));

                // An unknown server level ends the look-up at the default, Exception.
                RtdLogging unknown = new RtdLogging("Admin", true, "WARN", false, null, "UnknownLevelLogs");
                Assert.False(unknown.CanLogLevel(Level.Warning));
                Assert.True(unknown.CanLogLevel(Level.Exception));
            }
            finally
            {
                // Resets the shared setting even when an assertion fails, so later tests do not
                // write local logs.
                RtdLocalConfig.Instance.LogFileEnabled = false;
            }
            Assert.False(new RtdLogging("Admin", false, null, false, null, "NoLogs").LoggingEnabled);
        }

        [Fact]
        public void RtdRefreshKeepsTheApplicationNameWhenASinkIsAdded()
        {
            RtdLogging log = new RtdLogging("Admin", true, "Warning", false, null, "RefreshLogs");
            log.ServerEventLogEnabled = true;
            // After the server event log is turned on and the sinks are rebuilt, file lines must
            // still carry the application name.
            log.RefreshLoggers();
            log.Log(Level.Warning, "after refresh");
            log.Close();
            Assert.Contains(logLines(log), line => line.EndsWith("[WARNING] [Admin] after refresh"));
        }

        [Fact]
        public void LoggingHelperWritesErrorsToTheEventLog()
        {
            LoggingHelper.InitialiseLogging("AdminToolTest");
            LoggingHelper.LogError(new ApplicationException("event log check"));
            LoggingHelper.LogMessage(Level.Warning, "{0} warning", "formatted");
            LoggingHelper.FinaliseLogging();

            string[] entries = eventLogEntries();
            // EntryType 1 is the event log's Error type, so the exception is recorded as an error.
            Assert.Contains(entries, entry => entry.Contains("Source: AdminToolTest") && entry.Contains("EntryType: 1") && entry.Contains("event log check"));
            Assert.Contains(entries, entry => entry.Contains("[WARNING] formatted warning"));
            Assert.Contains(entries, entry => entry.Contains("Server Stopped"));
        }
    
        [Fact]
        public void RefreshKeepsTheEventLogger()
        {
            LoggingHelper.InitialiseLogging("RefreshedLogTest");
            // Refreshing must keep the event-log sink, because both the later warning and the stop
            // entry are expected to reach it.
            LoggingHelper.Logger.RefreshLoggers();
            Assert.True(LoggingHelper.Logger.LoggingEnabled);
            LoggingHelper.LogMessage(Level.Warning, "after refresh");
            LoggingHelper.FinaliseLogging();

            // Entries are filtered by source because other tests write to the same local event
            // log.
            string[] entries = eventLogEntries().Where(entry => entry.Contains("Source: RefreshedLogTest")).ToArray();
            Assert.Contains(entries, entry => entry.Contains("after refresh"));
            Assert.Contains(entries, entry => entry.Contains("Server Stopped"));
        }

        static string[] eventLogEntries()
        {
            // Needs MONO_EVENTLOG_TYPE to hold a local: value; the rest is the folder where Mono's
            // local event log keeps its entries as files, which are read back whole.
            string folder = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE").Substring("local:".Length);
            return Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText).ToArray();
        }
    }
}
