/*
 * Exports filtered Windows event log records to a text file, or writes a single entry to the
 * Application log, depending on the command-line mode given to Run. In "collect" mode, Collect
 * reads the Application and System logs and keeps Error and Warning entries inside a tick-based
 * time window whose source begins with one of the filters prefixes. It then passes the same
 * DataTable to an EventSourceCollector for each channel in eventSources. Last, it writes every row
 * as one marker-delimited text line. Errors are swallowed at several levels, so a bad argument or
 * an unreadable log yields no output instead of an exception.
 */
using System;
using System.IO;
using System.Data;
using System.Diagnostics;
using System.Globalization;

namespace HyperVEventCollection
{
    public class HyperVEventExporter
    {
        /// <summary>
        /// Source prefixes for Application and System entries, compared by OneOf case-insensitively
        /// as prefixes; "Microsoft-Windows-Hyper-V" alone already matches every longer Hyper-V name
        /// here, and "Disk" matches any source starting with those letters.
        /// </summary>
        private string[] filters = new string[]
        {
            "Microsoft-Windows-Hyper-V-Config",
            "Microsoft-Windows-Hyper-V-High-Availability",
            "Microsoft-Windows-Hyper-V-Hypervisor",
            "Microsoft-Windows-Hyper-V-Image-Management-Service",
            "Microsoft-Windows-Hyper-V-Integration",
            "Microsoft-Windows-Hyper-V-Network",
            "Microsoft-Windows-Hyper-V-SynthNic",
            "Microsoft-Windows-Hyper-V-SynthStor",
            "Microsoft-Windows-Hyper-V-VMMS",
            "Microsoft-Windows-Hyper-V-Worker",
            "Microsoft-Windows-Hyper-V",
            "VSS",
            "Volsnap",
            "Disk"
        };
        /// <summary>
        /// Channels handed one at a time to EventSourceCollector in Collect; Admin and Operational
        /// entries of the same component share their second and third values.
        /// </summary>
        private EventSource[] eventSources = new EventSource[]
        {
            new EventSource ("Microsoft-Windows-FailoverClustering/Operational","Microsoft-Windows-FailoverClustering","Failover Clustering")
            ,new EventSource ("Microsoft-Windows-FailoverClustering-Manager/Admin","Microsoft-Windows-FailoverClustering-Manager","Failover Clustering")
            ,new EventSource ("Microsoft-Windows-Hyper-V-Config-Admin","Microsoft-Windows-Hyper-V-Config","Hyper-V Config")
            ,new EventSource ("Microsoft-Windows-Hyper-V-Config-Operational","Microsoft-Windows-Hyper-V-Config","Hyper-V Config")
            ,new EventSource ("Microsoft-Windows-Hyper-V-High-Availability-Admin","Microsoft-Windows-Hyper-V-High-Availability","Hyper-V High Availability")
            ,new EventSource ("Microsoft-Windows-Hyper-V-Hypervisor-Admin","Microsoft-Windows-Hyper-V-Hypervisor","Hyper-V Hypervisor")
            ,new EventSource ("Microsoft-Windows-Hyper-V-Hypervisor-Operational","Microsoft-Windows-Hyper-V-Hypervisor","Hyper-V Hypervisor")
            ,new EventSource ("Microsoft-Windows-Hyper-V-Image-Management-Service-Admin","Microsoft-Windows-Hyper-V-Image-Management-Service","Hyper-V Image Management Service")
            ,new EventSource ("Microsoft-Windows-Hyper-V-Image-Management-Service-Operational","Microsoft-Windows-Hyper-V-Image-Management-Service","Hyper-V Image Management Service")
            ,new EventSource ("Microsoft-Windows-Hyper-V-Integration-Admin","Microsoft-Windows-Hyper-V-Integration","Hyper-V Integration")
            ,new EventSource ("Microsoft-Windows-Hyper-V-Network-Admin","Microsoft-Windows-Hyper-V-Network","Hyper-V Network")
            ,new EventSource ("Microsoft-Windows-Hyper-V-Network-Operational","Microsoft-Windows-Hyper-V-Network","Hyper-V Network")
            ,new EventSource ("Microsoft-Windows-Hyper-V-SynthNic-Admin","Microsoft-Windows-Hyper-V-SynthNic","Hyper-V SynthNic")
            ,new EventSource ("Microsoft-Windows-Hyper-V-SynthStor-Admin","Microsoft-Windows-Hyper-V-SynthStor","Hyper-V SynthStor")
            ,new EventSource ("Microsoft-Windows-Hyper-V-SynthStor-Operational","Microsoft-Windows-Hyper-V-SynthStor","Hyper-V SynthStor")
            ,new EventSource ("Microsoft-Windows-Hyper-V-VMMS-Admin","Microsoft-Windows-Hyper-V-VMMS","Hyper-V VMMS")
            ,new EventSource ("Microsoft-Windows-Hyper-V-Worker-Admin","Microsoft-Windows-Hyper-V-Worker","Hyper-V Worker")
        };

        /// <summary>
        /// Dispatches on args[0]: "error", "warning" and "information" write args[2] as the message
        /// with event id args[1]; "collect" exports to file args[1] for the tick range args[2] to
        /// args[3].
        /// </summary>
        public void Run(string[] args)
        {
            // Every exception is swallowed here, so a bad id, bad ticks or a log access failure
            // ends the call silently with no signal to the caller.
            try
            {
                // At least three arguments, all non-null and non-empty, are needed before any mode
                // is tried; otherwise nothing happens.
                if (args != null && args.Length >= 3)
                {
                    if (args[0] != null && args[1] != null && args[2] != null && args[0].Length > 0 && args[1].Length > 0 && args[2].Length > 0)
                    {
                        // The mode is matched after lowercasing with the current culture, so
                        // "Error" and "ERROR" both select the error branch; an unknown mode does
                        // nothing.
                        switch (args[0].ToLower())
                        {
                            case "error":
                                // Each write mode uses a fresh EventLog with the fixed source
                                // "BackupChain"; if that source is not registered, WriteEntry
                                // tries to register it, which can fail without sufficient rights.
                                using (EventLog log1 = new EventLog())
                                {
                                    log1.Source = "BackupChain";
                                    // int.Parse throws on a non-numeric id, which jumps to the
                                    // outer catch before anything is written.
                                    int errorid = int.Parse(args[1]);
                                    log1.WriteEntry(args[2], EventLogEntryType.Error, errorid);
                                }
                                break;
                            case "warning":
                                using (EventLog log2 = new EventLog())
                                {
                                    log2.Source = "BackupChain";
                                    int warningid = int.Parse(args[1]);
                                    log2.WriteEntry(args[2], EventLogEntryType.Warning, warningid);
                                }
                                break;
                            case "information":
                                using (EventLog log3 = new EventLog())
                                {
                                    log3.Source = "BackupChain";
                                    int informationid = int.Parse(args[1]);
                                    log3.WriteEntry(args[2], EventLogEntryType.Information, informationid);
                                }
                                break;
                            case "collect":
                                // "collect" needs a fourth argument; with exactly three, the
                                // switch falls through to break and nothing is exported.
                                if (args.Length >= 4)            
                                {
                                    Collect(args[1], args[2], args[3]);
                                }
                                break;
                        }
                    }
                }
            }            
            catch (Exception)
            {                
            }
        }

        /// <summary>
        /// Returns true as soon as text starts with any entry of things, ignoring case under the
        /// invariant culture; an empty array gives false.
        /// </summary>
        private bool OneOf(string text, string[] things)
        {
            bool result = false;
            foreach (string thing in things)
            {
                // For example, source "Microsoft-Windows-Hyper-V-VMMS-Foo" matches
                // "Microsoft-Windows-Hyper-V-VMMS" and stops the loop there.
                if (text.StartsWith(thing,true,CultureInfo.InvariantCulture))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a DataTable of matching events from the Application and System logs and the
        /// listed channels, then writes it to Filename. Both tick strings are parsed before the
        /// file name is checked, so bad ticks throw even when no file would be written.
        /// </summary>
        protected void Collect(string Filename, string FromTicksString, string ToTicksString)
        {
            // long.Parse throws on non-numeric text, and the DateTime constructors below throw if
            // the ticks fall outside the DateTime range; both propagate to Run's catch.
            long FromTicks = long.Parse(FromTicksString);
            long ToTicks = long.Parse(ToTicksString);
            int Total = 0;
            DateTime FromTime = new DateTime(FromTicks);
            DateTime ToTime = new DateTime(ToTicks);
            if ((Filename != null) && (Filename.Length > 0))
            {
                // File.CreateText replaces any existing file, so a run that then fails still
                // leaves an empty or partial file behind.
                using (StreamWriter stream = File.CreateText(Filename))
                {
                    // The rows below use lowercase names such as "time" while the columns are
                    // declared as "Time"; the DataTable column lookup falls back to a
                    // case-insensitive match, so they resolve to the same columns.
                    DataTable data = new DataTable();
                    data.Columns.Add("Time", typeof(DateTime));
                    data.Columns.Add("Type", typeof(string));
                    data.Columns.Add("Source", typeof(string));
                    data.Columns.Add("Message", typeof(string));
                    data.Columns.Add("Data", typeof(byte[]));
                    data.Columns.Add("xml", typeof(string));

                    using (EventLog AppLog = new EventLog("Application"))
                    using (EventLog SystemLog = new EventLog("System"))
                    {
                        if ((AppLog != null) && (SystemLog != null))
                        {
                            foreach (EventLogEntry entry in AppLog.Entries)
                            {
                                Total++;
                                // Both ends of the window are inclusive: an entry generated
                                // exactly at FromTime or ToTime is kept.
                                if ((entry.TimeGenerated >= FromTime) && (entry.TimeGenerated <= ToTime))
                                {
                                    // Eerst kijken of het Error of Warning is
                                    if ((entry.EntryType == EventLogEntryType.Error) || (entry.EntryType == EventLogEntryType.Warning))
                                    {
                                        if (OneOf(entry.Source, filters))
                                        {
                                            DataRow row = data.NewRow();
                                            row["time"] = entry.TimeGenerated;
                                            row["type"] = entry.EntryType;
                                            row["source"] = entry.Source;
                                            row["message"] = entry.Message;
                                            row["data"] = entry.Data;
                                            data.Rows.Add(row);
                                        }
                                    }
                                }                            
                            }
                            // The System log gets the same window, type and source filtering as
                            // the Application log, and its rows go into the same table.
                            foreach (EventLogEntry entry in SystemLog.Entries)
                            {
                                Total++;
                                if ((entry.TimeGenerated >= FromTime) && (entry.TimeGenerated <= ToTime))
                                {
                                    // Eerst kijken of het Error of Warning is
                                    if ((entry.EntryType == EventLogEntryType.Error) || (entry.EntryType == EventLogEntryType.Warning))
                                    {
                                        if (OneOf(entry.Source, filters))
                                        {
                                            DataRow row = data.NewRow();
                                            row["time"] = entry.TimeGenerated;
                                            row["type"] = entry.EntryType;
                                            row["source"] = entry.Source;
                                            row["message"] = entry.Message;
                                            row["data"] = entry.Data;
                                            data.Rows.Add(row);
                                        }
                                    }
                                }                            
                            }
                        }
                    }
                    // Each channel gets its own collector and the shared table by reference; an
                    // exception from one channel is swallowed so the remaining channels are still
                    // collected.
                    foreach (EventSource source in eventSources)
                    {
                        try
                        {
                            EventSourceCollector parser = new EventSourceCollector();
                            parser.Collect(
                                source,
                                ref data,
                                FromTime,
                                ToTime
                            );
                        }
                        catch (Exception)
                        {                            
                        }
                    }
                    // Each row becomes one line of the form name, FIELD, value, FIELD for time,
                    // type, source, message, data and xml in that order, closed by END.
                    foreach (DataRow row in data.Rows)
                    {
                        string lineToWrite = "";
                        // These marker strings delimit fields, end a record, and stand in for line
                        // breaks inside values, so a reader has to split on the same exact text.
                        string FIELD = "#&#&#&#&~FIELD#&#&#&#&~";
                        string END = "#&#&#&#&~END#&#&#&#&~";
                        string RET = "#&#&#&#&~RET#&#&#&#&~";

                        try
                        {
                            lineToWrite = lineToWrite + "time" + FIELD;
                            try
                            {
                                // Time is written as raw DateTime ticks; if the cell holds DBNull,
                                // the cast throws, the value is left empty, and the surrounding
                                // markers are still written.
                                lineToWrite = lineToWrite + ((DateTime)row["time"]).Ticks.ToString();

                            }
                            catch
                            {
                            }
                            lineToWrite = lineToWrite + FIELD;
                            lineToWrite = lineToWrite + "type" + FIELD;
                            try
                            {
                                // Carriage returns are removed and each line feed becomes RET, so
                                // a multi-line message stays on one output line; a missing
                                // (DBNull) value fails the string cast and leaves the field empty.
                                lineToWrite = lineToWrite + ((string)row["type"]).Replace("\r", "").Replace("\n", RET);
                            }
                            catch
                            {
                            }
                            lineToWrite = lineToWrite + FIELD;
                            lineToWrite = lineToWrite + "source" + FIELD;
                            try
                            {
                                lineToWrite = lineToWrite + ((string)row["source"]).Replace("\r", "").Replace("\n", RET);
                            }
                            catch
                            {
                            }
                            lineToWrite = lineToWrite + FIELD;
                            lineToWrite = lineToWrite + "message" + FIELD;
                            try
                            {
                                lineToWrite = lineToWrite + ((string)row["message"]).Replace("\r", "").Replace("\n", RET);
                            }
                            catch
                            {
                            }
                            lineToWrite = lineToWrite + FIELD;
                            lineToWrite = lineToWrite + "data" + FIELD;
                            // DBNull is not null, so an empty data cell passes this check but
                            // fails the byte[] cast, which is caught and leaves the field empty.
                            if (row["data"] != null)
                            {
                                try
                                {
                                    byte[] b = (byte[])row["data"];
                                    if ((b != null) && (b.Length > 0))
                                    {
                                        // Bytes are written as two-digit uppercase hex joined by
                                        // dashes; for example, bytes 0x0A and 0xFF give "0A-FF".
                                        // An empty array writes nothing.
                                        for (int i = 0; i < b.Length; i++)
                                        {
                                            if (i > 0)
                                            {
                                                lineToWrite = lineToWrite + "-";
                                            }
                                            lineToWrite = lineToWrite + b[i].ToString("X2");
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                            lineToWrite = lineToWrite + FIELD;
                            lineToWrite = lineToWrite + "xml" + FIELD;
                            try
                            {
                                // The xml value is never set for Application and System rows here,
                                // so for those rows the cast fails and the field stays empty.
                                lineToWrite = lineToWrite + ((string)row["xml"]).Replace("\r", "").Replace("\n", RET);
                            }
                            catch
                            {
                            }
                            lineToWrite = lineToWrite + FIELD;
                            lineToWrite = lineToWrite + END;
                            // An exception anywhere in a row drops that whole row, and the loop
                            // continues with the next one.
                            stream.WriteLine(lineToWrite);
                        }
                        catch
                        {
                        }
                    }
                    // Tot slot
                    stream.Close();
                    stream.Dispose();
                }
            }
        }
    }
}
