/*
 * Stored row for a telemeter event with the same five fields as DexEvent, but with no constructors
 * or defaults.
 */
using System;

namespace DBDataLayerV2
{
    public class tblDexEvents_DexEvent
    {
        public int DexEventID { get; set; }
        public string TelemeterID { get; set; }
        public string EventType { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Message { get; set; }
    }
}
