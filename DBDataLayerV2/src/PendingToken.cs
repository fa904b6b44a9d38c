/*
 * Holds a pending token payment's Guid, amount, token, card ID, time and masked data, none of
 * which the constructor sets.
 */
using System;

namespace DBDataLayerV2
{
    public class PendingToken
    {
        public Guid ID { get; set; }
        public int Amount { get; set; }
        public string Token { get; set; }
        public string cardID { get; set; }
        public DateTime Timestamp { get; set; }
        public string MaskedData { get; set; }

        public PendingToken()
        {

        }
    }
}
