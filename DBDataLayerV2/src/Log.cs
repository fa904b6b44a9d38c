/*
 * Carries one log entry's level, type, event level, time, message, note, metadata and exception
 * text.
 */
using System;
using NLog;

namespace DBDataLayerV2
{
    public class Log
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

        /// <summary>
        /// Leaves Id at zero, stamps the local current time and sets all seven strings to empty
        /// text rather than null.
        /// </summary>
        public Log()
        {
            LogLevel = "";
            LogType = "";
            EventLevel = "";

            Timestamp = DateTime.Now;
            Message = "";
            Note = "";
            Metadata = "";

            ExceptionData = "";
        }

        /// <summary>
        /// Copies each argument as given, so a null string passed in stays null.
        /// </summary>
        public Log(int id, string level, string type, string eLevel, DateTime tStamp,
            string message, string note, string metaData, string exData)
        {
            Id = id;
            LogLevel = level;
            LogType = type;
            EventLevel = eLevel;
            Timestamp = tStamp;
            Message = message;
            Note = note;
            Metadata = metaData;
            ExceptionData = exData;
        }

    }
}
