/*
 * Holds a payment token with its card, consumer and fingerprint IDs and masked track data; the
 * constructor sets no field.
 */
namespace DBDataLayerV2
{
    public class PaymentTokenRecord
    {
        public long FingerprintID { get; set; }
        public string Token { get; set; }
        public string CardID { get; set; }
        public string ConsumerID { get; set; }
        public string MaskedTrackData { get; set; }

        public PaymentTokenRecord()
        {

        }
    }
}
