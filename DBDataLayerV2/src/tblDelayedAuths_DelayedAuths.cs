/*
 * Stored row for a delayed authorisation: Guid key, amount, card data with its length and KSN,
 * time, pending flag, transaction type and masked data.
 */
using System;

namespace DBDataLayerV2
{
    public class tblDelayedAuths_DelayedAuths
    {
        public Guid RECORD_ID { get; set; }
        public int Amount { get; set; }
        public int DataLen { get; set; }
        public string cardData { get; set; }
        public string KSN { get; set; }
        public DateTime Timestamp { get; set; }
        public bool isPending { get; set; }
        public string TransType { get; set; }
        public string MaskedData { get; set; }
        //temporary holding spot until sale is rendered on VM
        public long tmpTransID { get; set; }
    }
}
