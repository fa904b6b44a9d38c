/*
 * Stored log entry with the same fields as Log; its constructor sets nothing, so the strings stay
 * null and Timestamp stays DateTime.MinValue until assigned.
 */
using System;

namespace DBDataLayerV2
{
    public class tblLogs_Log
    {
        public int Id { get; set; }
        public string LogLevel { get; set; }
        public string LogType { get; set; }
        public string EventLevel { get; set; }

        public DateTime Timestamp { get; set; }
        public string Message { get; set; }
        public string Note { get; set; }
        public string Metadata { get; set; }

        public string ExceptionData { get; set; }

        public tblLogs_Log()
        {

        }

    }
}
