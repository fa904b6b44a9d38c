/*
 * Mutable value type holding one sale's ID, amount, time, pending flag and masked text.
 */
using System;

namespace DBDataLayerV2
{
    /// <summary>
    /// Assignments copy the struct, so setting a property on a copy leaves the original unchanged.
    /// </summary>
    public struct PendingSale
    {
        public long TransactionID { get; set; }
        public int Amount { get; set; }
        public DateTime Timestamp { get; set; }
        public bool isPending { get; set; }
        public string MaskedData { get; set; }
    }
}
