using Talmemex.Devices.Readers;
using MagstripeReader = Talmemex.Devices.Readers.MagStripeReader;

namespace Talmemex.FinancialManagement
{
    /// <summary>
    /// Event arguments class to send the data and payment type of a completed financial transaction.
    /// </summary>
    public class ReplenishReadyEventArgs
    {
        /// <summary>
        /// Set once at construction and read-only afterwards, so a handler cannot change the
        /// replenish type another handler sees.
        /// </summary>
        public ReplenishType Type { get; private set; }

        public ReplenishReadyEventArgs(ReplenishType type)
        {
            Type = type;
        }
    }
    /// <summary>
    /// Immutable payload for sale, refill and authorization results; every property is fixed by the
    /// constructor and has a private setter.
    /// </summary>
    public class FinancialTransactionEventArgs
    {
        /// <summary>
        /// The unique TransactionID for the completed transaction, for a cash purchase it will be the unix timestamp of the transaction
        /// </summary> 
        public long TransactionID { get; private set; }
        /// <summary>
        /// The amount in cents of the transaction
        /// </summary>
        public int Amount { get; private set; }
        /// <summary>
        /// The result of the transaction as defined by the <see cref="FinancialManagement.FinancialResult"/>enumeration
        /// </summary>
        public FinancialResult ReturnCode { get; private set; }
        /// <summary>
        /// The <see cref="FinancialManagement.SalesTransaction"/>object containing the list of purchased items and the total of the transaction.  For cash refills this does not apply and the transaction total will be 0
        /// </summary>
        public SalesTransaction PurchasedItems { get; private set; }
        /// <summary>
        /// The Type of transaction, refer to the <see cref="TransactionType"/>enumeration
        /// </summary>
        public TransactionType Type { get; private set; }
        /// <summary>
        /// The Card Type if processed via card. Cash transactions will pass CardType.Unknown
        /// </summary>
        public Talmemex.Devices.Readers.MagStripeReader.CardType CardType { get; private set; }
        /// <summary>
        /// Determines if the transaction was processed online or offline
        /// </summary>
        public bool TransactionWasOnline { get; private set; }
        /// <summary>
        /// Constructor for the class, sets the fields based on parameters passed in.
        /// </summary>
        /// <param name="transid">The unique ID given to the transaction</param>
        /// <param name="amount">The amount in cents of the transaction</param>
        /// <param name="code">The result of the transaction</param>
        public FinancialTransactionEventArgs(long transid, int amount, FinancialResult code, SalesTransaction list, TransactionType type, Talmemex.Devices.Readers.MagStripeReader.CardType cardType, bool wasOnline)
        {
            // TransactionID is a long so it can hold the seconds-since-1970 value that cash and
            // swipe transactions use as their ID.
            TransactionID = transid;
            // Amount is in cents; callers pass SalesTotalCents or the cash amount, never a dollar
            // double.
            Amount = amount;
            ReturnCode = code;
            // May be null: card authorization and card refill results pass no item list, so
            // handlers must check before reading PurchasedItems.
            PurchasedItems = list;
            Type = type;
            CardType = cardType;
            TransactionWasOnline = wasOnline;
        }
    }

    /// <summary>
    /// The arguments class to specify the error during a payment transaction
    /// </summary>
    public class PaymentProccessingErrorEventArgs : System.EventArgs
    {
        /// <summary>
        /// The Type of Error being reported
        /// </summary>
        public PaymentProcessingError ErrorType { get; set; }
        /// <summary>
        /// The error type is the only payload; ErrorType stays publicly settable after
        /// construction.
        /// </summary>
        public PaymentProccessingErrorEventArgs(PaymentProcessingError error)
        {
            ErrorType = error;
        }
    }

    /// <summary>
    /// Arguments class to be sent as a result of the CardInfoAcquired event
    /// </summary>
    public class CardDataEventArgs
    {
        /// <summary>
        /// Object containing the information related to the card ( loyalty, employee, etc. )
        /// </summary>
        public CardInfo Info { get; private set; }

        /// <summary>
        /// Whether the info returned is from cache or the internet
        /// </summary>
        public bool WasOnline { get; private set; }

        /// <summary>
        /// The private parameterless constructor forces callers to supply both the card info and
        /// the online flag.
        /// </summary>
        private CardDataEventArgs() { }

        public CardDataEventArgs(CardInfo info, bool online)
        {
            // Info may report its own WasOnline; this copy is what the sender passed and is not
            // checked against it.
            Info = info;
            WasOnline = online;
        }
    }

    /// <summary>
    /// Arguments class to send the card data and the determination of what type of card was scanned
    /// </summary>
    public class CardScannedEventArgs
    {
        public MagstripeReader.CardSwipeData Data { get; private set; }
        public MagstripeReader.CardType Type { get; private set; }

        /// <summary>
        /// Private so that the swipe data and the card type are always supplied together.
        /// </summary>
        private CardScannedEventArgs() { }
        public CardScannedEventArgs(MagstripeReader.CardSwipeData data, MagstripeReader.CardType type)
        {
            Data = data;
            Type = type;
        }
    }

    /// <summary>
    /// Arguments class to send the result of an offline authorization
    /// </summary>
    public class OfflineAuthEventArgs
    {
        /// <summary>
        /// Whether the transaction is allowed
        /// </summary>
        public bool TransactionAllowed { get; private set; }

        public OfflineAuthEventArgs(bool isAllowed)
        {
            TransactionAllowed = isAllowed;
        }
    }

    /// <summary>
    /// Object containing information relevant to a scanned card.
    /// </summary>
    public class CardInfo
    {
        /// <summary>
        /// The first name of the user
        /// </summary>
        public string FirstName { get; private set; }
        /// <summary>
        /// The last name of the user
        /// </summary>
        public string LastName { get; private set; }
        /// <summary>
        /// The user outstanding balance prior to any transactions (In Pennies)
        /// </summary>
        public long Balance { get; private set; }
        /// <summary>
        /// Masked Pan - First 6 digits of the card
        /// </summary>
        public string First6Digits { get; private set; }
        /// <summary>
        /// Masked Pan - Last 4 digits of the card
        /// </summary>
        public string Last4Digits { get; private set; }
        /// <summary>
        /// The Consumer ID number of the user
        /// </summary>
        public long ConsumerID { get; private set; }
        /// <summary>
        /// Whether the information returned was from cache or the confirmation server
        /// </summary>
        public bool WasOnline { get; private set; }
        /// <summary>
        /// Private so that every CardInfo is built through the full constructor; Type is the only
        /// member settable afterwards.
        /// </summary>
        private CardInfo() { }

        public Talmemex.Devices.Readers.MagStripeReader.CardType Type { get; set; }
        /// <summary>
        /// The Card ID ( Magstripe barcode ID )
        /// </summary>
        public long CardID { get; private set; }
        /// <summary>
        /// The Email the user registered with
        /// </summary>
        public string Email { get; private set; }
        /// <summary>
        /// Constructor to set fields based on parameters
        /// </summary>
        public CardInfo(long consumerid, long cardid, string firstname, string lastname, long balance, string email, Talmemex.Devices.Readers.MagStripeReader.CardType type, string first6, string last4, bool infoWasOnline)
        {
            // Stored as given, with no validation; the handler passes empty strings and zero IDs
            // when no account lookup is done.
            FirstName = firstname;
            LastName = lastname;
            // Balance is in pennies, as a long like the IDs.
            Balance = balance;
            ConsumerID = consumerid;
            Email = email;
            Type = type;
            WasOnline = infoWasOnline;
            First6Digits = first6;
            Last4Digits = last4;
            CardID = cardid;
        }
    }
}
