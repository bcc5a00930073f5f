/*
 * Writes log entries to a daily rolling file through one shared Serilog logger. initLogger must
 * run before WriteToLogger, because _log is null until then.
 */
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.IO;

namespace RenvaNex
{
    public static class uLogger
    {
        public static Logger _log;
        public static void initLogger()
        {
            // Each day gets its own file named from log.txt, and 31 files are kept. A file stops
            // growing at 1 GiB because it does not roll over on size.
            _log = new LoggerConfiguration()
                .WriteTo.File($"log.txt", restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1073741824,
                    rollOnFileSizeLimit: false,
                    rollingInterval: Serilog.RollingInterval.Day,
                    retainedFileCountLimit: 31)
                .CreateLogger();
        }

        public static void WriteToLogger(LogEventLevel logEventLevel, string message)
        {         
            _log.Write(logEventLevel, message);
        }   
    }
}
