/*
 * Writes one Windows event log entry from exactly three non-empty command-line arguments: an entry
 * type, a numeric event ID and the message text. Any other input, or any exception raised while
 * parsing or writing, ends the run with nothing written and no error reported.
 */
using System;
using System.Diagnostics;

namespace WinLogWriter
{
    public class Runner
    {
        public void Run(String[] args)
        {
            try
            {
                if (args != null && args.Length == 3)
                {
                    if (args[0] != null && args[1] != null && args[2] != null && args[0].Length > 0 && args[1].Length > 0 && args[2].Length > 0)
                    {
                        EventLog oEventLog = new EventLog();
                        oEventLog.Source = "RenmeNia";
                        // A non-numeric or out-of-range ID throws here, so nothing is written.
                        int nEventID = int.Parse(args[1]);
                        // Matching ignores case, so "Error" works; an unrecognised type writes
                        // nothing.
                        switch (args[0].ToLower())
                        {
                            case "error":
                                oEventLog.WriteEntry(args[2], EventLogEntryType.Error, nEventID);
                                break;
                            case "warning":
                                oEventLog.WriteEntry(args[2], EventLogEntryType.Warning, nEventID);
                                break;
                            case "information":
                                oEventLog.WriteEntry(args[2], EventLogEntryType.Information, nEventID);
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }     
    }
}
