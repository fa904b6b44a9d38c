/*
 * Stored row for a delayed sale: Guid key, transaction ID, amount, time, pending flag and masked
 * data.
 */
using System;

namespace DBDataLayerV2
{
    public class tblDelayedSales_DelayedSales
    {
        public Guid RECORD_ID { get; set; }
        public long TransactionID { get; set; }
        public int Amount { get; set; }
        public DateTime Timestamp { get; set; }
        public bool isPending { get; set; }
        public string MaskedData { get; set; }
    }
}
