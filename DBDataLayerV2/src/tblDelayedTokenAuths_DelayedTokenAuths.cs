/*
 * Stored row for a delayed authorisation by token: Guid key, amount, pending flag, transaction
 * type, token, card ID, masked data and time.
 */
using System;

namespace DBDataLayerV2
{
    public class tblDelayedTokenAuths_DelayedTokenAuths
    {
        public Guid RECORD_ID { get; set; }
        public int Amount { get; set; }
        public bool isPending { get; set; }
        public string TransType { get; set; }
        public string Token { get; set; }
        public string CardID { get; set; }
        public string MaskedData { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
