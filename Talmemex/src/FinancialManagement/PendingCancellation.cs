/*
 * Mutable record of one pending cancellation: ID, amount, time, masked text and a pending flag,
 * with no behaviour.
 */
using System;

namespace FinancialManagement
{
    public class PendingCancellation
    {
        public long TransactionID { get; set; }
        public int Amount { get; set; }
        public DateTime Timestamp { get; set; }
        public string MaskedData { get; set; }
        public bool isPending { get; set; }
    }
}
