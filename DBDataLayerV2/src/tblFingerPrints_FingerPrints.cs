/*
 * Stored fingerprint with its data, time, phone number and the card tokens registered to it; the
 * constructor starts that collection empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace DBDataLayerV2
{
    public class tblFingerPrints_FingerPrints
    {
        public long FingerPrintID { get; set; }
        public string FP_FMD { get; set; }
        public DateTime Timestamp { get; set; }
        public string Phonenumber { get; set; }

        public virtual ICollection<tblCardTokens_CardTokens> RegisteredCards { get; set; }

        public tblFingerPrints_FingerPrints()
        {
            RegisteredCards = new List<tblCardTokens_CardTokens>();
        }
    }
}
