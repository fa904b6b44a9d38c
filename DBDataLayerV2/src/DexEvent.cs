/*
 * Holds one event reported for a telemeter: its number, telemeter ID, event type, time and message
 * text.
 */
using System;

namespace DBDataLayerV2
{
    public class DexEvent
    {
        public int DexEventID { get; set; }
        public string TelemeterID { get; set; }
        public string EventType { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Stamps the event with the local current time from DateTime.Now and fills each string
        /// with empty text rather than null.
        /// </summary>
        public DexEvent()
        {
            DexEventID = 0;
            TelemeterID = "";
            EventType = "";
            TimeStamp = DateTime.Now;
            Message = "";
        }

        public DexEvent(int dexEventID, string telemeterID, string eventType, DateTime timestamp, string message)
        {
            DexEventID = dexEventID;
            TelemeterID = telemeterID;
            EventType = eventType;
            TimeStamp = timestamp;
            Message = message;
        }
    }
}
