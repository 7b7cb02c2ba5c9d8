using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using HyperVEventCollection;
using Xunit;

namespace Tests
{
    public class HyperVEventExporterTests
    {
        /// <summary>
        /// FIELD separates every column name and value, END closes a row, and RET takes the place
        /// of a line break inside a value, as the expected Disk message shows.
        /// </summary>
        const string FIELD = "#&#&#&#&~FIELD#&#&#&#&~";
        const string END = "#&#&#&#&~END#&#&#&#&~";
        const string RET = "#&#&#&#&~RET#&#&#&#&~";

        /// <summary>
        /// The time column holds DateTime ticks, and a FIELD also comes right before END.
        /// </summary>
        static string Line(long ticks, string type, string source, string message, string data, string xml)
        {
            return "time" + FIELD + ticks + FIELD + "type" + FIELD + type + FIELD + "source" + FIELD + source + FIELD
                + "message" + FIELD + message + FIELD + "data" + FIELD + data + FIELD + "xml" + FIELD + xml + FIELD + END;
        }

        static string Event(string provider, int level, DateTime time, string message)
        {
            return "<Event xmlns=\"http://schemas.microsoft.com/win/2004/08/events/event\"><System><Provider Name=\"" + provider
                + "\" /><Level>" + level + "</Level><TimeCreated SystemTime=\""
                + time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ", CultureInfo.InvariantCulture)
                + "\" /></System><RenderingInfo><Message>" + message + "</Message></RenderingInfo></Event>";
        }

        [Fact]
        public void EachWriteCommandWritesItsEntryUnderTheExportersSource()
        {
            WinLogWriterTests.FreshEventLog();
            new HyperVEventExporter().Run(new[] { "error", "21", "backup failed" });
            new HyperVEventExporter().Run(new[] { "warning", "22", "backup slow" });
            // The severity word is matched without regard to case.
            new HyperVEventExporter().Run(new[] { "INFORMATION", "23", "backup done" });

            WinLogWriterTests.AssertErrorWarningInformation("BackupChain", new long[] { 21, 22, 23 }, new[] { "backup failed", "backup slow", "backup done" });
        }

        [Fact]
        public void CollectExportsTheErrorsAndWarningsOfTheRange()
        {
            string folder = WinLogWriterTests.FreshEventLog();
            DateTime from = DateTime.Now.AddMinutes(-1);
            // Its two data bytes are expected back as 0A-FF; no row is expected for the Outlook
            // error or the VSS information entry.
            EventLog.WriteEntry("Microsoft-Windows-Hyper-V-Worker", "worker crashed", EventLogEntryType.Error, 18, 0, new byte[] { 0x0A, 0xFF });
            EventLog.WriteEntry("Outlook", "mail stuck", EventLogEntryType.Error, 1);
            EventLog.WriteEntry("VSS", "snapshot taken", EventLogEntryType.Information, 8224);
            // Registering Disk under System puts its warning in the System log.
            EventLog.CreateEventSource("Disk", "System");
            EventLog.WriteEntry("Disk", "disk 1 has\r\na bad block", EventLogEntryType.Warning, 7);
            DateTime to = DateTime.Now.AddMinutes(1);

            string channels = Path.Combine(folder, "channels");
            Directory.CreateDirectory(channels);
            Environment.SetEnvironmentVariable("EVENTLOG_CHANNELS", channels);
            string provider = "Microsoft-Windows-Hyper-V-VMMS";
            // Rows are expected for the first three only: both range bounds are inclusive and the
            // provider name matches in any case, while one tick before from, another provider and
            // level 4 are dropped.
            string[] events =
            {
                Event(provider, 2, from, "vm a failed"),
                Event(provider.ToUpper(), 3, from.AddSeconds(1), "vm b slow"),
                Event(provider, 1, to, "vm c lost"),
                Event(provider, 2, from.AddTicks(-1), "too early"),
                Event("Microsoft-Windows-Hyper-V-Worker", 2, from, "other provider"),
                Event(provider, 4, from, "vm d started"),
            };
            File.WriteAllLines(Path.Combine(channels, "Microsoft-Windows-Hyper-V-VMMS-Admin.xml"), events);

            string file = Path.Combine(folder, "export.txt");
            new HyperVEventExporter().Run(new[] { "collect", file, from.Ticks.ToString(), to.Ticks.ToString() });

            // Index 0 is the first entry written to each log.
            long worker = WinLogWriterTests.Entries("Application")[0].TimeGenerated.Ticks;
            long disk = WinLogWriterTests.Entries("System")[0].TimeGenerated.Ticks;
            Assert.Equal(new[]
            {
                Line(worker, "Error", "Microsoft-Windows-Hyper-V-Worker", "worker crashed", "0A-FF", ""),
                Line(disk, "Warning", "Disk", "disk 1 has" + RET + "a bad block", "", ""),
                Line(from.Ticks, "Error", "Hyper-V VMMS", "vm a failed", "", events[0]),
                Line(from.AddSeconds(1).Ticks, "Warning", "Hyper-V VMMS", "vm b slow", "", events[1]),
                Line(to.Ticks, "Error", "Hyper-V VMMS", "vm c lost", "", events[2]),
            }, File.ReadAllLines(file));
        }

        [Fact]
        public void CollectWithoutTheEndOfTheRangeWritesNoFile()
        {
            string folder = WinLogWriterTests.FreshEventLog();
            string file = Path.Combine(folder, "export.txt");
            // Only the start of the range is given.
            new HyperVEventExporter().Run(new[] { "collect", file, DateTime.Now.Ticks.ToString() });
            Assert.False(File.Exists(file));
        }
    }
}
