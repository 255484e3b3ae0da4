/*
 * Sets up trace-level logging to a log file in the temp folder, builds a weekly backup schedule
 * for Monday and Thursday at 22:30, reads a data rate, and then prints and logs both.
 */
using System;
using System.IO;
using IXVEVO.Utility;

namespace LibraryExample
{
    /// <summary>
    /// A short use of IXVEVO.Utility: logs to a trace file, describes a weekly schedule and reads a data rate.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            string traceLog = Path.Combine(Path.GetTempPath(), "LibraryExample.log");
            LogManager.UseDefaultLoggingHandler(LoggingLevel.Tracing, traceLog, "LibraryExample");

            WeeklySchedule backup = new WeeklySchedule();
            backup.OnMonday = true;
            backup.OnThursday = true;
            backup.Time = DateTime.Today.AddHours(22).AddMinutes(30);
            Console.WriteLine("Backup schedule: " + backup);
            Console.WriteLine("Next backup:     " + backup.NextOccurrence.ToString("yyyy-MM-dd HH:mm"));

            // With no argument, the rate falls back to 1536 KB/s, and the explicit cast turns the
            // text into a DataRate.
            DataRate rate = (DataRate)(args.Length > 0 ? args[0] : "1536 KB/s");
            Console.WriteLine("Replication rate: " + rate + " (" + (long)rate + " bytes/s)");

            LogManager.Log(LoggingLevel.Informational, "Scheduled a backup " + backup + " at " + rate);
            Console.WriteLine("Logged to " + traceLog);
        }
    }
}
