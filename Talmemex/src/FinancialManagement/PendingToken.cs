using System;

namespace FinancialManagement
{
    /// <summary>
    /// Plain data holder with no validation; every property is settable.
    /// </summary>
    public class PendingToken
    {
        public Guid ID { get; set; }
        public int Amount { get; set; }
        public string Token { get; set; }
        public string cardID { get; set; }
        public string CustomerID { get; set; }
        public DateTime Timestamp { get; set; }
        public string MaskedData { get; set; }
    }
}
