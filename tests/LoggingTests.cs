using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace IXVEVO.Utility.Tests
{
    public class LoggingTests : IDisposable
    {
        private readonly List<LogEventArgs> m_Entries = new List<LogEventArgs>();

        public LoggingTests()
        {
            // LogManager's handlers are static; clearing them before and after each test keeps one
            // test's handlers out of another's.
            LogManager.ClearLogEventHandlers();
        }

        public void Dispose()
        {
            LogManager.ClearLogEventHandlers();
        }

        private void Record(object sender, LogEventArgs e)
        {
            m_Entries.Add(e);
        }

        private void Throw(object sender, LogEventArgs e)
        {
            throw new InvalidOperationException("handler failed");
        }

        [Fact]
        public void AFileLoggerKeepsOnlyEntriesAtOrAboveItsThreshold()
        {
            string path = Path.Combine(TestMachine.NewFolder(), "trace.log");
            // The test expects every entry to be in the file once the logger is disposed.
            using (FileLogger logger = new FileLogger(path, LoggingLevel.Warning))
            {
                LogManager.LogEvent += logger.OnLogEvent;
                LogManager.Log(LoggingLevel.Informational, "kept out");
                LogManager.Log(LoggingLevel.Warning, "a warning");
                LogManager.Log(LoggingLevel.Critical, "it broke", new HPException("disk lost"));
            }

            string log = File.ReadAllText(path);
            Assert.DoesNotContain("kept out", log);
            Assert.Contains("[Warning] a warning" + Environment.NewLine, log);
            // An exception follows the message: its type's full name, then its message, each on
            // its own line.
            Assert.Contains("[Critical] it broke" + Environment.NewLine + "IXVEVO.Utility.HPException" + Environment.NewLine + "disk lost", log);
        }

        [Fact]
        public void HandlersAreAddedAndRemovedAndOneThatThrowsIsDropped()
        {
            LogManager.LogEvent += Record;
            LogManager.LogEvent += Throw;

            LogManager.Log("first");
            LogManager.Log("second");
            LogManager.LogEvent -= Record;
            // Nothing records "third": Record is removed and the throwing handler was dropped
            // after "first".
            LogManager.Log("third");

            // the failing handler is reported once, through the handlers still there, then removed
            Assert.Equal(new[] { "first", null, "second" }, m_Entries.Select(e => e.Message == null || !e.Message.Contains("threw") ? e.Message : null).ToArray());
            // A plain Log uses Tracing; the report of the failing handler is a Warning carrying
            // its exception.
            Assert.IsType<InvalidOperationException>(m_Entries[1].Exception);
            Assert.Equal(LoggingLevel.Warning, m_Entries[1].LoggingLevel);
            Assert.Equal(LoggingLevel.Tracing, m_Entries[0].LoggingLevel);
        }

        [Fact]
        public void AHandlerThatWaitsForAThreadAddingAHandlerLetsItAdd()
        {
            bool added = false;
            // If adding a handler had to wait for this raise to finish, the join would time out
            // after 5 seconds and added would stay false.
            LogManager.LogEvent += (sender, e) =>
            {
                Thread adder = new Thread(() => LogManager.LogEvent += Record);
                adder.Start();
                added = adder.Join(5000);
            };

            LogManager.Log("raised");

            Assert.True(added);
        }

        [Fact]
        public void LogWithStackFramesAndLogMethodInfoNameTheCallers()
        {
            LogManager.LogEvent += Record;

            // The last argument limits the listed callers to one frame, so only [1] appears.
            LogManager.Log(LoggingLevel.Error, "where", 1);
            Describe("disk", new[] { 1, 2 });
            Describe("disk");

            Assert.Contains("[1] IXVEVO.Utility.Tests.LoggingTests.LogWithStackFramesAndLogMethodInfoNameTheCallers()", m_Entries[0].Message);
            Assert.DoesNotContain("[2]", m_Entries[0].Message);
            Assert.Contains("LoggingTests->Describe()", m_Entries[1].Message);
            Assert.Contains("name = 'disk' (System.String)", m_Entries[1].Message);
            Assert.Contains("sizes = { '1' '2' }", m_Entries[1].Message);
            Assert.Contains("values given doesn't match", m_Entries[2].Message);
        }

        private static void Describe(string name, int[] sizes)
        {
            // Values are given in parameter order; array items are listed one by one.
            LogManager.LogMethodInfo(name, sizes);
        }

        private static void Describe(string name)
        {
            // Two values for a method with one parameter: a mismatch is logged instead of the
            // values.
            LogManager.LogMethodInfo(name, 1);
        }

        [Fact]
        public void TheDefaultHandlerWritesATraceFileAndReplacesItsPredecessor()
        {
            string folder = TestMachine.NewFolder();
            LogManager.UseDefaultLoggingHandler(LoggingLevel.Tracing, Path.Combine(folder, "first.log"), "Test");
            // This call replaces the first handler, and None as threshold lets even
            // DetailedTracing into the file.
            LogManager.UseDefaultLoggingHandler(LoggingLevel.None, Path.Combine(folder, "second.log"), "Test");
            LogManager.Log(LoggingLevel.DetailedTracing, "detail");

            Assert.DoesNotContain("detail", File.ReadAllText(Path.Combine(folder, "first.log")));
            Assert.Contains("[DetailedTracing] detail", File.ReadAllText(Path.Combine(folder, "second.log")));

            // clearing the handlers closes the trace file: it may then be opened for writing
            LogManager.ClearLogEventHandlers();
            using (new FileStream(Path.Combine(folder, "second.log"), FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
            }
        }

        [Fact]
        public void TheDefaultHandlerAboveTracingWritesTheEventLog()
        {
            // Mono keeps the entries of a local event log in this folder
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + TestMachine.NewFolder());
            string source = "IXVEVOTest";
            // With no file, entries at or above the threshold go to the event log; Informational
            // is left out.
            LogManager.UseDefaultLoggingHandler(LoggingLevel.Warning, null, source);
            LogManager.Log(LoggingLevel.Informational, "below the threshold");
            LogManager.Log(LoggingLevel.Error, "disk failed");

            // Only this source's entries are counted, since the log may hold others.
            EventLogEntry[] entries = new EventLog("Application").Entries.Cast<EventLogEntry>().Where(e => e.Source == source).ToArray();
            Assert.Single(entries);
            Assert.Equal("disk failed", entries[0].Message);
            Assert.Equal(EventLogEntryType.Error, entries[0].EntryType);
        }
    }
}
