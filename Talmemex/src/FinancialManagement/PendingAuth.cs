/*
 * Holds one pending authorization: its id, amount, card data with its length, KSN, masked data,
 * time and pending flag.
 */
using System;

namespace FinancialManagement
{
    public class PendingAuth
    {
        public Guid ID { get; set; }
        public int Amount { get; set; }
        public int DataLen { get; set; }
        public string cardData { get; set; }
        public string KSN { get; set; }
        public DateTime Timestamp { get; set; }
        public string MaskedData { get; set; }
        public bool isPending { get; set; }
    }
}
