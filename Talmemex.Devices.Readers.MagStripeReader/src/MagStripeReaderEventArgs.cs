/*
 * Carries one card swipe to event subscribers: the event-args constructor forwards its values into
 * a CardSwipeData, whose properties have private setters and so stay fixed once built.
 */
namespace Talmemex.Devices.Readers.MagStripeReader
{
    public class MagStripeReaderEventArgs
    {
        public CardSwipeData Data { get; private set; }

        /// <summary>
        /// Being private, it makes callers supply the swipe values, so every outside instance gets
        /// Data from the constructor below.
        /// </summary>
        private MagStripeReaderEventArgs() //disable default parameterless constructor
        {

        }

        public MagStripeReaderEventArgs(string cardData, string ksn, int unencryptedDataLen, long transactionID, string t2masked, CardType type = CardType.UNKNOWN)
        {
            Data = new CardSwipeData(cardData, ksn, unencryptedDataLen, transactionID, type, t2masked);
        }

    }

    public class CardSwipeData
    {
        public string MaskedTrack2Data { get; private set; }
        public string CardData { get; private set; }
        public string KeySerialNumber { get; private set; }
        public int UnencryptedDataLen { get; private set; }
        public long TransactionID { get; private set; }

        /// <summary>
        /// Leaves every property at its default: strings null, numbers zero.
        /// </summary>
        public CardSwipeData()
        {

        }
        
        public CardSwipeData(string cardData, string ksn, int unencryptedDataLen, long transID, CardType type, string t2masked)
        {
            CardData = cardData;
            KeySerialNumber = ksn;
            UnencryptedDataLen = unencryptedDataLen;
            TransactionID = transID;
            MaskedTrack2Data = t2masked;
        }
    }

}
