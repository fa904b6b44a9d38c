/*
 * Pairs a fingerprint and PIN with an ID, a last-use time and the payment token records linked to
 * it.
 */
using System;

namespace DBDataLayerV2
{
    public class FingerPrintRecord
    {
        public long ID { get; set; }
        public string PIN { get; set; }
        public string FingerPrint { get; set; }
        public DateTime LastUsed { get; set; }
        public PaymentTokenRecord[] PaymentMethods { get; set; }

        public FingerPrintRecord()
        {

        }
    }
}
