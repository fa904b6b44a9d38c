/*
 * Value type holding a pending authorisation's amount, card data with its length and KSN, time,
 * pending flag and masked data; copies are independent.
 */
using System;

namespace DBDataLayerV2
{
    public struct PendingAuth
    {
        public Guid RECORD_ID { get; set; }
        public int Amount { get; set; }
        public int DataLen { get; set; }
        public string cardData { get; set; }
        public string KSN { get; set; }
        public DateTime Timestamp { get; set; }
        public bool isPending { get; set; }

        public string MaskedData { get; set; }
    }
}
