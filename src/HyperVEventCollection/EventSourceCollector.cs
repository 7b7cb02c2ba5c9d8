using System;
using System.Data;
using System.Diagnostics.Eventing.Reader;

namespace HyperVEventCollection
{
    /// <summary>
    /// Adds the errors and warnings of one channel's provider in a time range to the export table.
    /// </summary>
    public class EventSourceCollector
    {
        /// <summary>
        /// Reads the whole channel. A missing or unreadable channel throws.
        /// </summary>
        public void Collect(EventSource source, ref DataTable data, DateTime FromTime, DateTime ToTime)
        {
            EventLogQuery query = new EventLogQuery(source.Channel, PathType.LogName);
            using (EventLogReader reader = new EventLogReader(query))
            {
                for (EventRecord record = reader.ReadEvent(); record != null; record = reader.ReadEvent())
                {
                    if (!string.Equals(record.ProviderName, source.Provider, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // Both bounds are inclusive, as for the Application and System logs.
                    if ((record.TimeCreated >= FromTime) && (record.TimeCreated <= ToTime))
                    {
                        // Level 1 is critical and 2 is error, both written as errors; 3 is warning.
                        string type = null;
                        if ((record.Level == 1) || (record.Level == 2))
                        {
                            type = "Error";
                        }
                        else if (record.Level == 3)
                        {
                            type = "Warning";
                        }
                        if (type != null)
                        {
                            DataRow row = data.NewRow();
                            row["time"] = record.TimeCreated.Value;
                            row["type"] = type;
                            row["source"] = source.DisplayName;
                            row["message"] = record.FormatDescription();
                            row["xml"] = record.ToXml();
                            data.Rows.Add(row);
                        }
                    }
                }
            }
        }
    }
}
