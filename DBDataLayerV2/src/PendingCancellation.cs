/*
 * Value type holding a pending cancellation's transaction ID, amount, time, pending flag and
 * masked data.
 */
using System;

namespace DBDataLayerV2
{
    public struct PendingCancellation
    {
        public long TransactionID { get; set; }
        public int Amount { get; set; }
        public DateTime Timestamp { get; set; }
        public bool isPending { get; set; }

        public string MaskedData { get; set; }
    }
}
