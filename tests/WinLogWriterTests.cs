/*
 * Check WinLogWriter's Runner, which takes a severity, a numeric id and a message, against Mono's
 * file-backed event log, and share the log helpers with HyperVEventExporterTests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WinLogWriter;
using Xunit;

// Every test points the process-wide MONO_EVENTLOG_TYPE at its own folder, so none run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class WinLogWriterTests
    {
        // Points Mono's file-backed event log at a fresh folder and returns that folder.
        internal static string FreshEventLog()
        {
            // The random name gives a folder that does not exist yet; it is not created here.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            return folder;
        }

        internal static EventLogEntry[] Entries(string log)
        {
            // Reads the named log from whatever store MONO_EVENTLOG_TYPE currently selects.
            return new EventLog(log).Entries.Cast<EventLogEntry>().ToArray();
        }

        [Fact]
        public void EachSeverityWritesOneEntryUnderTheWritersSource()
        {
            FreshEventLog();
            // The severity word is matched in any case and the id lands in InstanceId, as
            // AssertErrorWarningInformation checks.
            new Runner().Run(new[] { "error", "11", "disk failed" });
            new Runner().Run(new[] { "Warning", "12", "disk slow" });
            new Runner().Run(new[] { "information", "13", "disk fine" });

            AssertErrorWarningInformation("RenmeNia", new long[] { 11, 12, 13 }, new[] { "disk failed", "disk slow", "disk fine" });
        }

        // The Application log holds just an error, a warning and an information entry, in that order.
        internal static void AssertErrorWarningInformation(string source, long[] ids, string[] messages)
        {
            var entries = Entries("Application");
            Assert.All(entries, e => Assert.Equal(source, e.Source));
            Assert.Equal(new[] { EventLogEntryType.Error, EventLogEntryType.Warning, EventLogEntryType.Information }, entries.Select(e => e.EntryType).ToArray());
            Assert.Equal(ids, entries.Select(e => e.InstanceId).ToArray());
            Assert.Equal(messages, entries.Select(e => e.Message).ToArray());
        }

        [Fact]
        public void ArgumentsTheCodeRejectsWriteNothing()
        {
            string folder = FreshEventLog();
            // Each call breaks one rule: an empty message, an id that is not a number, an unknown
            // severity, an extra argument.
            new Runner().Run(new[] { "error", "11", "" });
            new Runner().Run(new[] { "error", "eleven", "disk failed" });
            new Runner().Run(new[] { "fatal", "11", "disk failed" });
            new Runner().Run(new[] { "error", "11", "disk failed", "extra" });

            // Because of &&, Entries is read only when the Application folder exists, so the test
            // also passes when nothing ever created it.
            Assert.False(Directory.Exists(Path.Combine(folder, "Application")) && Entries("Application").Length > 0);
        }
    }
}
