/*
 * Runs a kiosk's card and cash payments against a remote payment provider: mag stripe swipes,
 * saved tokens, bill validator cash, and offline storage with later replay. A swipe enters through
 * Reader_MagstripeScanned, which looks the card up with getConsumerInfo and, depending on Mode,
 * caches it, authorizes it through AuthorizeCredit, or signals that a refill or a token
 * registration can go ahead. The caller then finishes the sale with creditFinalizePayment or one
 * of the refill methods. These methods share swipeTransactionID, the cached card fields and the
 * online flags. When a call fails on the network and offline use is allowed, the transaction is
 * stored in Storage, and RunOfflineTransactions replays what was stored in a fixed order of
 * stages.
 */
using Talmemex.Devices.Readers.MagStripeReader;
using FinancialManagement;
using FinancialManagement.ePortConnect;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading.Tasks;
using System.Threading;
using System.Net;
using System.Diagnostics;
using SeltaDor;
using NLog;
using System.Security.Cryptography.X509Certificates;

namespace Talmemex.FinancialManagement
{
    public class USATCreditHandler : iFinancialManager, iOfflineOperation
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Scheduling value for the password-update job. updatePassword queues the job with this
        /// value after a check succeeds, and with RETRY_INTERVAL in the same slot after a check
        /// fails.
        /// </summary>
        private const int PasswordInterval = 24 * 60 * 60; // in seconds once a day
        /// <summary>
        /// Records whether the last authorization came from a swipe or from a token. For an offline
        /// sale, creditFinalizePayment reads it to choose between storing encrypted card data and
        /// storing the token.
        /// </summary>
        private TransactionType lastAuthType = TransactionType.Credit;
        /// <summary>
        /// Token from the last AuthToken call, kept for creditFinalizePayment's offline token sale.
        /// Every Mode change sets it back to null.
        /// </summary>
        private TokenData cachedToken = null;
        /// <summary>
        /// True while RunOfflineTransactions is running. Its finally block clears it even when a
        /// stage throws.
        /// </summary>
        public bool OfflineTransactionsInProgress { get; set; }

        /// <summary>
        /// True once the current authorization has a provider reply, and also set to true by the
        /// AUTHORIZE swipe as a default. It becomes false after an offline approval.
        /// creditFinalizePayment uses it to choose between sending a batch and storing the sale
        /// offline.
        /// </summary>
        private bool _auth_was_online = false; 
        /// <summary>
        /// Only the isOnline setter changes this flag. Each remote call raises
        /// SuccessfulNetworkComm while it is false and NetworkFailure on a communication error
        /// while it is true, so those events follow this flag's view of the state. The class never
        /// updates the flag from a call's outcome.
        /// </summary>
        private bool _online = false;
        /// <summary>
        /// Set by getConsumerInfo. It stays true unless the card lookup failed with a communication
        /// error. AuthorizeCredit reads it and skips the network call when it is false, so for each
        /// swipe AuthorizeCredit must run after getConsumerInfo.
        /// </summary>
        private bool _callAuth = false;
        /// <summary>
        /// Besides changing _online, the setter writes "online" or "offline" to the console.
        /// </summary>
        public bool isOnline
        {
            get { return _online; }
            set {   if (value)
                        System.Console.WriteLine("online");
                    else System.Console.WriteLine("offline");
                    _online = value; }
        }
        #region FinansactionStorage
        /// <summary>
        /// Local store for offline sales, auths, token transactions and refills. It also holds the
        /// per-card outstanding debt and income that the offline spending limit is computed from.
        /// </summary>
        public iFinancialTransactionStorage Storage { get; set; }
        #endregion

        #region Hidden Loyalty Card
        /// <summary>
        /// Compared with getCardFirst6 of a masked track. Cards that match are looked up remotely,
        /// and they are the only swiped cards that can be approved or sold offline.
        /// </summary>
        private const string LOYALTY_PREFIX = "639621";
        #endregion


        /// <summary>
        /// Sum of the bill amounts seen in BillInserted since the last ConsumeValidatorCash. The
        /// cash refill paths reset it once their refill has been reported or stored.
        /// </summary>
        public int ValidatorAmount { get; private set; }

        /// <summary>
        /// Source of the financial service credentials. The constructor reads it, and
        /// handlePasswordUpdate writes new values back through it.
        /// </summary>
        private iVEServiceManager accessLayer { get; set; }

        /// <summary>
        /// How long each wrapped provider call is waited on. After this many seconds the call
        /// counts as a communication failure, and the caller's offline or decline handling takes
        /// over.
        /// </summary>
        private const int timeoutSeconds = 10;
        /// <summary>
        /// Guards against overlapping swipes. It is set when a swipe is accepted and cleared one
        /// second after the handler returns (see FinishProcessing). Swipes that arrive in that
        /// window are reported as unexpected and otherwise ignored.
        /// </summary>
        private bool _processing = false;

        /// <summary>
        /// Sent as the protocol version in every processUpdates request, both the swipe-credential
        /// and the token-credential checks.
        /// </summary>
        private const int protocolVersion = 2;
        private const string TRAN_RESULT_CANCELLED = "C";
        /// <summary>
        /// Entry type sent with encrypted swipe requests and with batches. Token requests send "K"
        /// in its place.
        /// </summary>
        private const string ENTRY_TYPE = "S";

        /// <summary>
        /// Current provider transaction ID. Authorizations, batches, cancels, token registrations
        /// and refills all share it. genTransactionID derives new IDs from it, and fixTransID
        /// replaces it when the provider rejects one.
        /// </summary>
        private long swipeTransactionID;
        private iMagstripeReader reader;
        private string devSerial;
        /// <summary>
        /// Backing field of CachedCard1.
        /// </summary>
        private CardSwipeData _cardata1;
        /// <summary>
        /// Raw swipe of the loyalty card, kept in the REPLENISH modes. AddCreditCash's offline
        /// branch stores this data so that runOfflineLoyaltyRefills can replay the refill.
        /// </summary>
        private CardSwipeData LoyaltySwipe;
        /// <summary>
        /// Queue that receives delayed jobs: retries of failed cancels and the repeating
        /// password-update check.
        /// </summary>
        private VEJobList jobQueue;
        private OperationMode _mode;
        private int _authamount;
        /// <summary>
        /// Provider client. It is created only when the financial credentials carry an endpoint.
        /// </summary>
        private ec2PortType ePortConnect;
        /// <summary>
        /// Backing field of Validator. Assign through the property so that the bill events get
        /// subscribed.
        /// </summary>
        private iBillValidator _validator;


        #region Event Handlers
        /// <summary>
        ///     Occurs when an expected card (cached) is read by the mag stripe reader
        /// </summary>
        public event EventHandler<CardScannedEventArgs> ExpectedCardScanned;
        /// <summary>
        ///     Occurs when a card is first detected
        /// </summary>
        public event EventHandler<EventArgs> CardScanned;
        /// <summary>
        ///     Occurs when an unexpected card is read by the mag stripe reader
        /// </summary>
        public event EventHandler<CardScannedEventArgs> UnexpectedCardScanned;
        /// <summary>
        ///     Occurs when card address is acquired
        /// </summary>
        public event EventHandler<CardDataEventArgs> CardInfoAcquired;
        /// <summary>
        ///     Occurs when a credit card purchase has been completed
        /// </summary>
        public event EventHandler<FinancialTransactionEventArgs> SaleCompleted;
        /// <summary>
        ///     Occurs when a loyalty card has been refilled
        /// </summary>
        public event EventHandler<FinancialTransactionEventArgs> RefillCompleted;
        /// <summary>
        ///     Occurs when a card has been authorized and is ready to use
        /// </summary>
        public event EventHandler<FinancialTransactionEventArgs> CardAuthorizationComplete;
        /// <summary>
        ///     Occurs when a loyalty card is ready to be refilled by the validator cash
        /// </summary>
        public event EventHandler<ReplenishReadyEventArgs> ReplenishReady;
        /// <summary>
        ///     Occurs when a bill is inserted into the validator
        /// </summary>
        public event EventHandler<BillValidatorEventArgs> BillInserted;
        /// <summary>
        ///     Occurs when a bill is escrowed after validation
        /// </summary>
        public event EventHandler<BillValidatorEventArgs> BillEscrowed;
        /// <summary>
        ///     Occurs when the state of the validator changed
        /// </summary>
        public event EventHandler<ValidatorStateEventArgs> ValidatorStateChanged;
        /// <summary>
        ///     Occurs when there is an error
        /// </summary>
        public event EventHandler<PaymentProccessingErrorEventArgs> PaymentProcessingError;
        /// <summary>
        ///     Occurs when a network request is  is about to be made
        /// </summary>
        public event EventHandler<EventArgs> PaymentNetworkRequestStarted;
        /// <summary>
        ///     Occurs when a loyalty card is authorized offline
        /// </summary>
        public event EventHandler<OfflineAuthEventArgs> OfflineAuth;
        /// <summary>
        ///     Occurs when processing of offline transactions starts
        /// </summary>
        public event EventHandler<EventArgs> TransactionProcessingStarted;
        /// <summary>
        ///     Occurs when processing of offline transactions finishes
        /// </summary>
        public event EventHandler<EventArgs> TransactionProcessingFinished;
        /// <summary>
        ///     Occurs when an exception when communicating with the service manager or finance manager due to a network issue
        /// </summary>
        public event EventHandler<EventArgs> NetworkFailure;
        /// <summary>
        ///     Occurs when communication with the payment provider succeeds
        /// </summary>
        public event EventHandler<EventArgs> SuccessfulNetworkComm;
        /// <summary>
        ///     Occurs when a card is ready for token registration
        /// </summary>
        public event EventHandler<EventArgs> RegisterTokenReady;
        /// <summary>
        ///     Occurs when an improper card is presented for token registration
        /// </summary>
        public event EventHandler<EventArgs> ImproperTokenPaymentMethod;
        #endregion

        #region Hardware Properties
        /// <summary>
        /// The swiped card being paid with or refilled from. While it is set, further swipes in
        /// AUTHORIZE and REGISTER_TOKEN count as unexpected, and setCachedData refuses to replace
        /// it.
        /// </summary>
        private CardSwipeData CachedCard1
        {
            get { return _cardata1; }
            set { _cardata1 = value; }
        }
        /// <summary>
        /// Loyalty card that receives a refill. A REPLENISH or REPLENISH_CASH swipe sets it, and so
        /// does setLoyaltyCard. AddCredit and both cash refill methods require it.
        /// </summary>
        private LoyaltyCard MoreCard { get; set; }

        /// <summary>
        /// Selects how Reader_MagstripeScanned treats the next swipe. Any assignment, even to the
        /// current mode, clears every cached card field. Callers must therefore run
        /// creditFinalizePayment or the refill before switching, because those read the cached
        /// cards.
        /// </summary>
        public OperationMode Mode
        {
            get { return _mode; }
            set {
                // If we are aborting a pending inflight transaction, we ensure that that transactionID
                // is canceled on the server in case it would later come back and try to rechage the transactionId
                if (!transactionResolved)
                    cancelTransaction(swipeTransactionID); 
                    
                // Clearing masked as well means that an offline creditFinalizePayment after a Mode
                // change fails the loyalty prefix test and reports a decline.
                CachedCard1 = null;
                cachedToken = null;
                MoreCard = null;
                LoyaltySwipe = null;
                masked = string.Empty;
                _mode = value;
                
                // Set after the cancel is queued so the next mode change does not cancel the same
                // ID again. An approved authorization sets this back to false.
                transactionResolved = true;
            }
        }

        /// <summary>
        /// Authorization amount in cents, without AuthFee. An AUTHORIZE swipe sends AuthAmount +
        /// AuthFee to the provider, and AuthToken overwrites this value with its own amount.
        /// </summary>
        public int AuthAmount
        {
            get { return _authamount; }
            set { _authamount = value; }
        }

        /// <summary>
        /// Amount that creditFinalizePayment batches when it is positive; it is zeroed after that
        /// use. Example: AuthAmount 500 and AuthFee 25 authorize 525, while SaleAmount stays 500
        /// and the batch is for 500 plus any additional charges.
        /// </summary>
        public int SaleAmount { get; set; }
        public int AuthFee { get; set; }

        #endregion
        /// <summary>
        /// Masked track of the card or token being authorized. creditFinalizePayment tests it for
        /// ";" followed by the loyalty prefix before storing an offline sale.
        /// </summary>
        private string masked = string.Empty;
        /// <summary>
        /// False only between an approved swipe authorization and a batch reply of 1 or 2 in
        /// AttemptPayment. While it is false, the next Mode change queues a cancel of
        /// swipeTransactionID.
        /// </summary>
        private bool transactionResolved = true;
        /// <summary>
        /// Swipe credentials, read from the financial service record and replaced by
        /// handlePasswordUpdate. Token operations load separate credentials from a file.
        /// </summary>
        private string username = string.Empty;
        private string password = string.Empty;
        /// <summary>
        /// Passed to every delayed job, in the same argument slots where updatePassword also passes
        /// PasswordInterval.
        /// </summary>
        private int RETRY_INTERVAL = 30;


        #region Private: Constructor
        /// <summary>
        /// Stops instances from being built without their reader, validator, services and job
        /// queue.
        /// </summary>
        private USATCreditHandler()
        {

        }
        #endregion
        #region Private: Exceptions
        /// <summary>
        /// Checks to see if an exception is probably due to an inability to communicate and notifies 
        /// the kiosk so that it can change its network availability status
        /// </summary>
        /// <param name="e">The exception to test</param>
        private bool ExceptionIsCommError(Exception e)
        {
            // EndpointNotFoundException derives from CommunicationException, so the second test
            // alone covers both types. Each wrapped call below turns any exception into a null
            // result and then throws EndpointNotFoundException, so provider faults raised inside
            // those calls count as communication errors here too.
            return (e is EndpointNotFoundException || e is CommunicationException);
        }
        #endregion

        #region Public/Private: Constructor/Hardware Handlers
        /// <summary>
        /// Initializes a new instance of the <see cref="USATCreditHandler"/> class.
        /// Initializes with a default TransID Value.  MUST be set at time of transaction.
        /// </summary>
        /// <param name="reader">Thr Card Reader plugin iMagstripeReader</param>
        /// <param name="validator">The Bill Validator plugin iBillValidator</param>
        /// <param name="sManager">An access layer to the application logical service layer</param>
        /// <param name="list">The jobqueue of which to send jobs</param>
        /// <param name="transactionStorage">A reference to the singelton database storage for local transactions</param>
        public USATCreditHandler(iMagstripeReader reader, iBillValidator validator, iVEServiceManager sManager, VEJobList list, iFinancialTransactionStorage transactionStorage)
        {
            #region Storage
            // Storage is set first because the offline paths read it from the first swipe on.
            Storage = transactionStorage;
            #endregion
            accessLayer = sManager;
            logger.Info("Initializing Credit Handler");
            // When no list is given, the handler builds and keeps its own queue, so cancel retries
            // and the password job are still queued.
            if (list == null)
            {
                jobQueue = new VEJobList();
            }
            else
            {
                jobQueue = list;
            }
            this.reader = reader;
            // Assigned through the property so that the validator's BillInserted and BillEscrowed
            // events are subscribed.
            Validator = validator;
            // Runs before the client exists. It sends no cancel because transactionResolved starts
            // as true.
            Mode = OperationMode.IDLE;
            VEServiceCredentials financecreds = sManager.getFinancialService();
            password = financecreds.Password;
            username = financecreds.Username;
            // The device serial comes from the reader. Every request signed with the swipe
            // credentials carries it.
            devSerial = reader.DeviceSerial;
            // Without an endpoint, no client is built, the password is never checked and the
            // reader event is never subscribed, so swipes never reach Reader_MagstripeScanned.
            if (financecreds.Endpoint != null)
            {                
                // ServicePointManager settings are process-wide, so this applies to every
                // connection the process opens, not only to this client.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ePortConnect = new ec2PortTypeClient("ec2HttpSoap12Endpoint", financecreds.Endpoint);

                var cli = (ec2PortTypeClient)ePortConnect;
                // The client certificate is built from the UTF-8 bytes of the stored certificate
                // string; an empty string leaves the client with no certificate.
                if (financecreds.Certificate.Length > 0)
                    cli.ClientCredentials.ClientCertificate.Certificate = new X509Certificate2(Encoding.UTF8.GetBytes(financecreds.Certificate));
                try
                {
                    // Checks once for new credentials and queues the repeating check. A failure is
                    // logged and construction still completes.
                    updatePassword();
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Password check from USAT Failed");
                }
                // Subscribed last, once the client and credentials are ready, so that a swipe
                // never reaches a handler without a client.
                reader.MagstripeScanned += Reader_MagstripeScanned;
                logger.Info("Credit handler initialization complete");
            }
        }
        #endregion

        #region Public: Cash Processing
        /// <summary>
        /// Sets the validator amount to 0 when the cash is actually processed by the server
        /// </summary>
        public void ConsumeValidatorCash()
        {
            // The cash refill methods call this after reporting or storing the refill, so the same
            // bills are not counted twice.
            ValidatorAmount = 0;
        }

        public iBillValidator Validator
        {
            private get { return _validator; }
            // Each non-null validator assigned here gets both bill events subscribed.
            set
            {
                _validator = value;
                if (_validator != null)
                {
                    _validator.BillInserted += _validator_BillInserted;
                    _validator.BillEscrowed += _validator_BillEscrowed;
                }
            }
        }

        /// <summary>
        /// Reads the escrow value straight from the validator, so a validator must be set.
        /// </summary>
        public int EscrowAmount { get { return Validator.EscrowValue; } }
        #endregion

        /// <summary>
        ///     Allows Offline Transactions
        /// </summary>
        public bool OfflineTransactionsAllowed { get; set; }

        #region Private: Handlers for Cash
        /// <summary>
        /// Forwards the validator's escrow event unchanged to this class's subscribers.
        /// </summary>
        private void _validator_BillEscrowed(object sender, BillValidatorEventArgs e)
        {
            onBillEscrowed(e);
        }

        private void _validator_BillInserted(object sender, BillValidatorEventArgs e)
        {
            // The total is updated before the event is raised, so handlers already see the new
            // ValidatorAmount.
            ValidatorAmount += e.Amount;
            onBillInserted(e);
        }
        #endregion
        
        #region Private: Transaction ID Generation/Fixing
        

        
        /// <summary>
        /// Returns seconds since the Unix epoch. When swipeTransactionID is not below that value,
        /// it returns one more than swipeTransactionID instead, so IDs keep rising even within one
        /// second. Example: a stored 1000 and a clock of 999 give 1001; a clock of 1005 gives 1005.
        /// It does not store the result; callers assign it.
        /// </summary>
        private long genTransactionID()
        {
            long nowTime = (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, 0))).TotalSeconds;
            long oldTID = this.swipeTransactionID;
            if (oldTID >= nowTime)
            {//prevent collisions with actual time
                oldTID = oldTID + 1;
                nowTime = oldTID;
            }
            return nowTime;
        }

        private void fixTransID(string msg)
        {
            try
            {
                long transId;
                // Takes the last space-separated word of the provider message, drops its first
                // character and its last two (or last four when it ends in a newline), then parses
                // the rest. Example: a final word "!123." becomes 123, and swipeTransactionID
                // becomes 124.
                string[] parts = msg.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) return;
                string transIDs = parts[parts.Length - 1];
                //strip off the '!' in the string and the trailing '. ' which is also in there for some reason
                transId = Int64.Parse(transIDs.Substring(1, transIDs.Length - (transIDs[transIDs.Length - 1] == '\n' ? 4 : 2)));
                // A parsed 0, like any parse error swallowed by the catch below, leaves
                // swipeTransactionID unchanged, so the caller's single retry sends the same ID
                // again.
                if (transId == 0)
                {
                    return;
                }
                // Set one above the reported ID, so the caller's retry uses an ID the provider has
                // not seen.
                swipeTransactionID = transId + 1;
            }
            catch
            {
            }
        }
        #endregion

        #region Private: Card Scanned Event Handling
        /// <summary>
        /// Handles every swipe and decides what it means from Mode. Each branch that accepts a card
        /// first sets _processing, looks the card up with getConsumerInfo and raises
        /// CardInfoAcquired. Branch-specific work follows: caching, authorizing, or signalling
        /// readiness.
        /// </summary>
        private void Reader_MagstripeScanned(object sender, MagStripeReaderEventArgs e)
        {
            // Swipes in IDLE, or while a swipe is still being handled, are rejected with null
            // event data.
            if (Mode == OperationMode.IDLE || _processing)
            {
                onUnexpectedCardScanned(null);
                return;
            }
            CardInfo c = null;
            CardScannedEventArgs args = null;
            logger.Info("Card scanned Data={0}", e.Data.MaskedTrack2Data);
            switch (Mode)
            {
                case OperationMode.AUTHORIZE:
                    {
                        //authorize credit card for payment
                        if (CachedCard1 == null)
                        {
                            // The lookup, the authorization and their events all run synchronously
                            // on the reader's event thread. Each provider call can block it for up
                            // to timeoutSeconds.
                            _processing = true;
                            onCardScanned(new EventArgs());
                            c = getConsumerInfo(e.Data);
                            args = new CardScannedEventArgs(e.Data, c.Type);
                            onCardInfoAcquired(new CardDataEventArgs(c, c.WasOnline));
                            // New ID for this authorization. AttemptPayment later batches the sale
                            // under the same ID.
                            swipeTransactionID = genTransactionID();
                            // Cached before AuthorizeCredit runs, because its offline branch reads
                            // CachedCard1's masked track to apply the spending limit.
                            CachedCard1 = e.Data; //cache the card
                            masked = e.Data.MaskedTrack2Data; //cache the mask (will this be cleared?)
                            _auth_was_online = true; //default until told otherwise
                            // The sale amount excludes AuthFee; the fee is added only to the
                            // amount sent for authorization.
                            SaleAmount = AuthAmount;
                            //need to call USAT to authorize payment
                            AuthorizeCredit(AuthAmount + AuthFee, e.Data.CardData, e.Data.UnencryptedDataLen, e.Data.KeySerialNumber, c, c.First6Digits == LOYALTY_PREFIX);
                            // Raised after AuthorizeCredit has already raised
                            // CardAuthorizationComplete.
                            onExpectedCardScanned(args);
                        }
                        else
                        {
                            // A second card while one is cached is refused. args is still null on
                            // this path.
                            onUnexpectedCardScanned(args);
                        }
                        break;
                    }
                case OperationMode.BATCH:
                case OperationMode.REPLENISH_WAIT:
                    {
                        onUnexpectedCardScanned(args);
                        break;
                    }
                // Only an uncached card with the loyalty prefix can be registered. Any other swipe
                // raises both ImproperTokenPaymentMethod and UnexpectedCardScanned.
                case OperationMode.REGISTER_TOKEN:
                    {
                        //generate token given scanned credit card
                        string queryCards = e.Data.MaskedTrack2Data;
                        if (CachedCard1 == null && getCardFirst6(queryCards) == LOYALTY_PREFIX)
                        {
                            _processing = true;
                            onCardScanned(new EventArgs());
                            c = getConsumerInfo(e.Data);
                            args = new CardScannedEventArgs(e.Data, c.Type);
                            onCardInfoAcquired(new CardDataEventArgs(c, c.WasOnline));
                            CachedCard1 = e.Data; //cache the card
                            // GenerateToken needs CachedCard1, which is set just above, before
                            // this event lets the caller go on.
                            onRegisterTokenReady(new EventArgs());
                            onExpectedCardScanned(args);
                        }
                        else
                        {
                            onImproperTokenPaymentMethod(new EventArgs());
                            onUnexpectedCardScanned(args);
                        }
                        break;
                    }
                // Non-loyalty cards are ignored here without any event. For a loyalty card a new
                // ID is drawn although nothing is sent, and the card is cached only after
                // ExpectedCardScanned has been raised.
                case OperationMode.INFO:
                    {
                        string mask = e.Data.MaskedTrack2Data;
                        if (getCardFirst6(mask) == LOYALTY_PREFIX)
                        {
                            _processing = true;
                            onCardScanned(new EventArgs());
                            c = getConsumerInfo(e.Data);
                            args = new CardScannedEventArgs(e.Data, c.Type);
                            onCardInfoAcquired(new CardDataEventArgs(c, c.WasOnline));
                            swipeTransactionID = genTransactionID();
                            onExpectedCardScanned(args);
                            //cache the card
                            CachedCard1 = e.Data;
                        }
                        break;
                    }
                // Expects two swipes: first the loyalty card to refill, then a credit card to pay
                // with. A credit card before any loyalty card, or a second credit card, is
                // reported as unexpected.
                case OperationMode.REPLENISH:
                    {
                        _processing = true;
                        onCardScanned(new EventArgs());
                        
                        c = getConsumerInfo(e.Data);
                        args = new CardScannedEventArgs(e.Data, c.Type);
                        onCardInfoAcquired(new CardDataEventArgs(c, c.WasOnline));
                        // This branch tests the provider's answer, not the prefix. A loyalty
                        // lookup that failed on the network still comes back as Loyalty, because
                        // getConsumerInfo chooses the placeholder's type by prefix.
                        if (args.Type == CardType.Loyalty)
                        {
                            //loyalty card
                            if (MoreCard == null)
                            {
                                swipeTransactionID = genTransactionID();
                                LoyaltySwipe = e.Data;
                                MoreCard = new LoyaltyCard(c.ConsumerID, c.CardID);
                                onExpectedCardScanned(args);
                            }
                        }
                        else
                        {
                            if (CachedCard1 == null && MoreCard != null)
                            {
                                CachedCard1 = e.Data; //cache the card
                                swipeTransactionID = genTransactionID();
                                onExpectedCardScanned(args);
                            }
                            else
                            {
                                CardScannedEventArgs un = new CardScannedEventArgs(e.Data, args.Type);
                                onUnexpectedCardScanned(un);
                            }
                        }
                        // Checked after every REPLENISH swipe. Once both cards are held, any later
                        // swipe raises ReplenishReady again.
                        if (CachedCard1 != null && MoreCard != null)
                        {
                            //ready for refill
                            onReplenishReady(new ReplenishReadyEventArgs(ReplenishType.CREDIT));
                            onExpectedCardScanned(args);
                        }
                        break;
                    }
                // Only the loyalty card is needed here because bills pay for the refill. The swipe
                // data is kept in LoyaltySwipe so AddCreditCash can store it offline.
                case OperationMode.REPLENISH_CASH:
                    {
                        //Get the info for the cached card
                        if (MoreCard == null)
                        {
                            _processing = true;
                            onCardScanned(new EventArgs());

                            //need to call USAT to retrieve int ID and need to set up loyaltycard object
                            c = getConsumerInfo(e.Data);
                            args = new CardScannedEventArgs(e.Data, c.Type); //this may not be needed.
                            onCardInfoAcquired(new CardDataEventArgs(c, c.WasOnline));
                            //cache the card
                            LoyaltySwipe = e.Data;
                            MoreCard = new LoyaltyCard(c.ConsumerID, c.CardID);
                            swipeTransactionID = genTransactionID();
                            onExpectedCardScanned(args);
                        }
                        else
                        {
                            onUnexpectedCardScanned(null);
                        }
                        break;

                    }
            }
            #region Spec Compliance Diagnostics
            // The lookup type is only logged; it changes nothing the branch above already did.
            if (c != null)
            {
                if (c.Type == CardType.ERROR || c.Type == CardType.NA || c.Type == CardType.UNKNOWN)
                {
                    logger.Warn(string.Format("Card swipe returned from processor as {0}", c.Type));
                }
            }
            #endregion
            // Not awaited. _processing is cleared by the continuation one second later, while this
            // handler has already returned.
            FinishProcessing();
        }

        private async void FinishProcessing()
        {
            await Task.Delay(TimeSpan.FromSeconds(1));
            _processing = false;
        }
        #endregion

        #region Public: Cached Cards
        /// <summary>
        /// Gets the card ID from the currently cached card.  Used mostly for Token Registration
        /// </summary>
        /// <returns>The ID on the card (e.x. 1234 where the mask would read '******1234')</returns>
        public string GetCachedCardID()
        {
            // Callers must have a cached card; there is no fallback to MoreCard or a token.
            if (CachedCard1 == null)
            {
                throw new InvalidOperationException("Attempt to get card info with no card present.");
            }
            // Looks the card up again. For loyalty cards that means a new provider request, which
            // also resets _callAuth and raises the lookup events. Non-loyalty cards come back with
            // CardID 0, which gives an empty string.
            CardInfo cinfo = getConsumerInfo(CachedCard1);
            if (cinfo == null || cinfo.CardID == 0)
            {
                return string.Empty;
            }
            return Convert.ToString(cinfo.CardID);
        }
        #endregion

        #region Public: Token Registration
        /// <summary>
        ///     Generates a new Registration Token from the current card (specified in Mode CardReader::REGISTER_TOKEN) and
        ///     Zip code.  Returns true on successful registration, false otherwise
        /// </summary>
        /// <param name="zip">The zip code associated with the Token's credit card</param>
        /// <returns>The TokenData for the card, with GenerateToken::Success as true if successful</returns> 
        public TokenData GenerateToken(string zip)
        {
            // New ID for each registration. The private overload may replace it once through
            // fixTransID.
            swipeTransactionID = genTransactionID();
            return GenerateToken(zip, true);
        }

        private TokenData GenerateToken(string zip, bool firstTry)
        {
            TokenData returnTokenData = new TokenData();
            if (CachedCard1 == null)
            {
                throw new InvalidOperationException("Attempt to register token with no card data present\n");
            }
            // Token calls sign in with credentials loaded from a file, not with the financial
            // service credentials used for swipes.
            USATCredentials usatcreds = USATExtensions.LoadFromFile(new USATCredentials());
            tokenizeEncryptedRequest request = new tokenizeEncryptedRequest(
                 usatcreds.Username
                ,usatcreds.Password
                ,usatcreds.Serial
                ,swipeTransactionID
                ,reader.ReaderType
                ,CachedCard1.UnencryptedDataLen 
                ,CachedCard1.CardData
                ,CachedCard1.KeySerialNumber
                ,zip
                ,string.Empty
                ,string.Empty
                   );
            // Called directly, without the timeout wrapper used elsewhere, so network exceptions
            // reach GenerateToken's caller.
            var response = ePortConnect.tokenizeEncrypted(request);
            if (!_online) onSuccessfulNetworkComm();
            // A reply containing this phrase is treated as a rejected transaction ID. fixTransID
            // moves past the ID in the message and the request is sent once more. On the second
            // pass the reply is reported as a failure.
            if (response.@return.returnMessage.Contains(" than the previous one "))
            {
                //we may try again if this is the first pass
                if (firstTry)
                {
                    logger.Info("Authorizing Credit - First Try, need to fix TransactionID and re-attempt with new ID");
                    fixTransID(response.@return.returnMessage);
                    return GenerateToken(zip, false);

                }
                else
                {
                    returnTokenData.Success = false;
                    returnTokenData.Message = "Failure to generate token";
                    return returnTokenData;
                }
            }
            returnTokenData.Token = response.@return.tokenHex;
            returnTokenData.CardID = Convert.ToString(response.@return.cardId);
            returnTokenData.ConsumerID = Convert.ToString(response.@return.consumerId);

            returnTokenData.MaskedTrackData = CachedCard1.MaskedTrack2Data;

            // Success depends only on the token being non-empty, not on the provider's return
            // code.
            if (returnTokenData.Token.Length > 0)
            {
                returnTokenData.Success = true;
            }
            else
                returnTokenData.Success = false;
            returnTokenData.Message = response.@return.returnMessage;
            return returnTokenData;
        }
        #endregion

        #region Validator Control
        /// <summary>
        /// Returns false only when no validator is set; Stop's own outcome is not reported.
        /// </summary>
        public bool DisableValidator()
        {

            if (Validator != null)
            {
                Validator.Stop();
                return true;
            }
            return false;
        }

        public bool EnableValidator()
        {
            if (Validator != null)
            {
                return Validator.EnableAll();
            }
            return false;
        }
        #endregion

        #region Public: Authorize Credit Card Payment
        /// <summary>
        ///     Authorizes a credit transaction using the cached card.
        /// </summary>
        /// <param name="amount">transaction amount in cents</param>
        /// <returns>true on successful authorization, false on failure to process</returns> 
        private bool AuthorizeCredit(int amount, string t2Data, int decryptedLen, string ksn, CardInfo card, bool isLoyaltyCard, bool firstTry = true)
        {
            // Sends the swipe's encrypted track for authorization. Every path that returns raises
            // CardAuthorizationComplete, and the result is true only for return code 2. amount
            // already includes AuthFee. The method depends on getConsumerInfo having set _callAuth
            // for this swipe, and on CachedCard1 being set whenever the offline branch runs.
            using (CancellationTokenSource ts = new CancellationTokenSource())
            {
                CancellationToken ct = ts.Token;

                string track2Data = t2Data;
                string ksnLocal = ksn;
                int unencDataLen = decryptedLen;
                // Set before any call, so that creditFinalizePayment stores an offline sale of
                // this swipe as card data rather than as a token.
                lastAuthType = TransactionType.Credit;

                authEncryptedRequest request = new authEncryptedRequest(
                    username
                   , password
                   , devSerial
                   , swipeTransactionID
                   , amount
                   , reader.ReaderType
                   , unencDataLen
                   , track2Data
                   , ksnLocal
                   , ENTRY_TYPE
                   , "offline=false"
                   );

                authEncryptedResponse response = null;
                try
                {

                    // When the card lookup already failed on the network, no call is made, and the
                    // throw below sends the swipe straight into offline handling.
                    if (_callAuth)
                    {
                        // The call runs on a task so it can be abandoned after timeoutSeconds.
                        // Errors inside the task are logged and become null, which the code below
                        // rethrows as a communication error.
                        var service = Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                return ePortConnect.authEncrypted(request);
                            }
                            catch (Exception e)
                            {
                                logger.Error(e, "There was an error processing credit authorization");
                                return null;
                            }
                        }, ct);

                        // Cancelling the token only stops a task that has not started yet. A call
                        // already in progress runs on in the background, and its result is
                        // ignored.
                        if (!service.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
                        {
                            ts.Cancel();
                            throw new CommunicationException("Authorization request to payment provider timed out");
                        }

                        if (service.Result != null)
                        {
                            response = service.Result;
                        }
                        else
                        {
                            throw new EndpointNotFoundException("There was no endpoint found listening that could accept the message. " +
                                "This is often caused by a blocked port or broken internet connection.");
                        }
                    }
                    else
                    {
                        throw new CommunicationException("Kiosk was already in an offline state!");
                    }
                    logger.Info("Authorizing Credit for {0:C} ID: {1}, USAT Response: {2}({3}) : {4}", CurrencyUtilities.CentsToDollars(amount), swipeTransactionID, response.@return.returnCode, ((FinancialResult)response.@return.returnCode).ToString(), response.@return.returnMessage);
                    if (!_online) onSuccessfulNetworkComm();
                    if (response.@return.returnMessage.Contains(" than the previous one "))
                    {
                        //we may try again if this is the first pass
                        if (firstTry)
                        {
                            logger.Info("Authorizing Credit - First Try, need to fix TransactionID and re-attempt with new ID");
                            fixTransID(response.@return.returnMessage);
                            // amount holds the fee; SaleAmount is the amount before it.
                            SaleAmount = amount - AuthFee;
                            return AuthorizeCredit(amount, t2Data, decryptedLen, ksn, card, isLoyaltyCard, false);
                        }
                    }
                }
                catch (Exception e)
                {
                    // NetworkFailure fires only while _online is still true.
                    if (ExceptionIsCommError(e) && _online) onNetworkFailure();
                    // Offline approval needs all three: offline use allowed, a loyalty-prefixed
                    // card and a communication error. Any other failure declines the swipe and
                    // queues a cancel of its ID.
                    if (OfflineTransactionsAllowed && isLoyaltyCard && ExceptionIsCommError(e))
                    {
                        // Makes creditFinalizePayment store the sale offline instead of batching
                        // it.
                        _auth_was_online = false;
                        int outG = Storage.getOutstandingDebt(CachedCard1.MaskedTrack2Data);
                        int inG = Storage.getOutstandingIncome(CachedCard1.MaskedTrack2Data);
                        // The limit covers this card's stored debt plus this authorization minus
                        // its stored income, keyed by masked track; a MaxOfflineSpending of 0
                        // means no limit. Example: debt 500, AuthAmount 300, AuthFee 25, income
                        // 200 and a limit of 500 give 625, which is declined.
                        if (((outG + AuthAmount + AuthFee) - inG) > MaxOfflineSpending && MaxOfflineSpending != 0)
                        {
                            logger.Warn(e, "Loyalty Card Authorization Failure - Kiosk was offline: transaction exceeded offline limit");
                            // Offline results carry a fresh ID that is not stored in
                            // swipeTransactionID. Their last argument is false, where a provider
                            // reply passes true.
                            onCardAuthorizationCompleteCompleted(new FinancialTransactionEventArgs(genTransactionID(), (AuthAmount + AuthFee), FinancialResult.RES_DECLINED_OVER_MAX_ONLINE, null, TransactionType.Credit, CardType.Loyalty, false));
                        }
                        else
                        {
                            logger.Warn(e, "Authorizing Loyalty Card - Kiosk was offline and transaction was moved to offline processing");
                            onCardAuthorizationCompleteCompleted(new FinancialTransactionEventArgs(genTransactionID(), (AuthAmount + AuthFee), FinancialResult.RES_APPROVED, null, TransactionType.Credit, isLoyaltyCard ? CardType.Loyalty : CardType.CREDIT_DEBIT, false));
                        }
                    }
                    else
                    { 
                        if(isLoyaltyCard)
                            logger.Warn(e, "Loyalty Card Authorization Failure - Kiosk was offline with Offline Transactions disabled");
                        else
                            logger.Warn(e, "Credit/Debit Card Authorization Failure - Kiosk was offline: credit cards are not eligible for offline processing");
                        // Queued even though the provider was unreachable. CancelTransaction
                        // queues a delayed job whenever its own call does not get code 1.
                        cancelTransaction(request.tranId);
                        onCardAuthorizationCompleteCompleted(new FinancialTransactionEventArgs(genTransactionID(), (AuthAmount + AuthFee), FinancialResult.RES_DECLINED, null, TransactionType.Credit, isLoyaltyCard ? CardType.Loyalty : CardType.CREDIT_DEBIT, false));
                    }
                    return false;
                }

                #region Success (partial or otherwise)
                CardType to;
                // The provider's return code 2 (RES_APPROVED) sets approved, and the method returns
                // that flag. The comparison is against the raw code, not a FinancialResult name.
                bool approved = (response.@return.returnCode == 2);
                // The balance logged is the one returned by the card lookup, not a value from this
                // reply.
                logger.Info("Authorize Credit ID:{0} for {1:C} balance {2:C}, Response from USAT {3}({4}) : {5}", swipeTransactionID, CurrencyUtilities.CentsToDollars(amount), CurrencyUtilities.CentsToDollars((int)card.Balance), response.@return.returnCode, ((FinancialResult)response.@return.returnCode).ToString(), response.@return.returnMessage);


                // A return code of 4 queues a cancel of this ID, and the result is still reported
                // below.
                if (response.@return.returnCode == 4)
                {
                    cancelTransaction(request.tranId);
                }

                // An approved response leaves the transaction unresolved until the sale settles, so
                // the next Mode change sends a cancel for swipeTransactionID.
                transactionResolved = !approved;

                // One provider card-type string marks a loyalty card; every other string is
                // reported as CREDIT_DEBIT.
                if (response.@return.cardType == "MORE Prepaid")
                    to = CardType.Loyalty;
                else
                    to = CardType.CREDIT_DEBIT;
                // The event carries the full authorized amount, fee included, and the raw return
                // code as the result.
                onCardAuthorizationCompleteCompleted(new FinancialTransactionEventArgs(swipeTransactionID, amount, (FinancialResult)(response.@return.returnCode), null, TransactionType.Credit, to, true));
                return approved;
                #endregion
            }
        }


        /// <summary>
        /// Fire-and-forget: the caller continues at once, while the cancel and any retry job it
        /// queues run on the thread pool.
        /// </summary>
        private async void cancelTransaction(long transID)
        {
            await Task.Run(() =>
            {
                return CancelTransaction(transID);
            });
        }

        /// <summary>
        /// Sends a zero-amount batch with code "C" for the ID. A reply of 1 ends there. Any other
        /// reply, a timeout or a failed call queues a delayed job carrying the request and the last
        /// response, which is null after a failure.
        /// </summary>
        private  batchResponse CancelTransaction(long transID)
        {
            using (CancellationTokenSource ts = new CancellationTokenSource())
            {
                var ct = ts.Token;

                batchRequest breq = null;
                batchResponse response = null;
                try
                {
                    logger.Info("Cancelling Transaction");
                    breq = new batchRequest(
                        username, password, devSerial, transID, 0, "C", "", "");

                    var service = Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                return ePortConnect.batch(breq);
                            }
                            catch (Exception e)
                            {
                                logger.Error(e, "There was an error attempting to cancel transaction");
                                return null;
                            }
                        }, ct);

                    if (!service.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
                    {
                        ts.Cancel();
                        throw new CommunicationException("Cancelation request to payment provider timed out");
                    }

                    if (service.Result != null)
                    {
                        response = service.Result;
                    }
                    else
                    {
                        throw new EndpointNotFoundException("There was no endpoint found listening that could accept the message. " +
                            "This is often caused by a blocked port or broken internet connection.");
                    }

                    if (!_online) onSuccessfulNetworkComm();

                    if (response.@return.returnCode == 1)
                        return response;
                }
                catch (Exception exception)
                {
                    if (ExceptionIsCommError(exception) && _online) onNetworkFailure();
                }
                // The job gets the same client's batch call, and handleBatchResponse as its reply
                // handler; breq carries the credentials.
                usatDelayedJob<batchRequest, batchResponse> job = new usatDelayedJob<batchRequest, batchResponse>(breq,response, ePortConnect.batch, handleBatchResponse, RETRY_INTERVAL, RETRY_INTERVAL, RETRY_INTERVAL, false);
                jobQueue.addJob(job);
                return response;
            }
        }
        /// <summary>
        /// Same fire-and-forget wrapper as cancelTransaction, used for token authorizations.
        /// </summary>
        private async void cancelTokenTransaction(long transID)
        {
            await Task.Run(() =>
            {
                return CancelTokenTransaction(transID);
            });
        }
        /// <summary>
        /// Token version of CancelTransaction. Like AuthToken, it signs with the file credentials
        /// and serial.
        /// </summary>
        private batchResponse CancelTokenTransaction(long transID)
        {
            using (CancellationTokenSource ts = new CancellationTokenSource())
            {
                batchRequest breq = null;
                batchResponse response = null;

                try
                {
                    logger.Info("Cancelling Token Transaction");
                    USATCredentials userds = USATExtensions.LoadFromFile(new USATCredentials());
                    breq = new batchRequest(userds.Username, userds.Password, userds.Serial, transID, 0, "C", "", "");

                    // This task is started without the token, so ts.Cancel below only marks the
                    // source.
                    var service = Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            return ePortConnect.batch(breq);
                        }
                        catch (Exception e)
                        {
                            logger.Error(e, "There was an error processing token cancellation");
                            return null;
                        }
                    });

                    if (!service.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
                    {
                        ts.Cancel();
                        throw new CommunicationException("Cancel Toke Transaction request to payment provider timed out");
                    }

                    if (service.Result != null)
                    {
                        response = service.Result;
                    }
                    else
                    {
                        throw new EndpointNotFoundException("There was no endpoint found listening that could accept the message. " +
                            "This is often caused by a blocked port or broken internet connection.");
                    }

                    if (!_online) onSuccessfulNetworkComm();
                    if (response.@return.returnCode == 1)
                        return response;
                }
                catch (Exception e)
                {
                    if (ExceptionIsCommError(e) && _online) onNetworkFailure();
                }
                usatDelayedJob<batchRequest, batchResponse> job = new usatDelayedJob<batchRequest, batchResponse>(breq, response, ePortConnect.batch, handleBatchResponse, RETRY_INTERVAL, RETRY_INTERVAL, RETRY_INTERVAL, false);
                jobQueue.addJob(job);
                return response;
            }
        }

        /// <summary>
        /// Returns true for every reply, whatever its code.
        /// </summary>
        private bool handleBatchResponse(batchResponse resp)
        {
            return true;
        }

        #endregion

        #region Public/Private: Password Updates from USAT
        /// <summary>
        /// Checks for a new password for the file credentials that token calls use, and saves it to
        /// the file. Unlike updatePassword, it queues no repeat job, ignores a new username, and
        /// only logs failures.
        /// </summary>
        public void UpdateTokenPassword()
        {
            try
            {
                // this is the USAT account
                USATCredentials usatcreds = USATExtensions.LoadFromFile(new USATCredentials());
                processUpdatesRequest request = new processUpdatesRequest(
                    usatcreds.Username, // username
                    usatcreds.Password, // password
                    usatcreds.Serial,   // device serial
                    0,                   // update status
                    protocolVersion,     // protocol version
                    string.Empty,        // optional field List(String)
                    string.Empty,
                    string.Empty);

                // Called directly, without the timeout wrapper, so it blocks as long as the client
                // allows.
                processUpdatesResponse response = ePortConnect.processUpdates(request);
            
                if (response.@return!=null && !string.IsNullOrEmpty(response.@return.newPassword))
                {
                    usatcreds.Password = response.@return.newPassword;
                    USATExtensions.SaveToFile(usatcreds);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception occurred while reading token credentials");
            }
        }

        /// <summary>
        /// Asks for credential updates once and queues a repeating job. On success the job gets
        /// PasswordInterval first and the flag true, and the reply is applied at once; on failure
        /// the job gets RETRY_INTERVAL first and the flag false.
        /// </summary>
        private void updatePassword()
        {
            processUpdatesResponse eresp = null;
            // A serial shorter than five characters skips the check entirely and queues no job.
            if (devSerial.Length < 5) return;
            processUpdatesRequest request = new processUpdatesRequest(username, password, devSerial, 0, protocolVersion, "", "", "");
            try
            {
                eresp = ePortConnect.processUpdates(request);
                if (!_online) onSuccessfulNetworkComm();
                usatDelayedJob<processUpdatesRequest, processUpdatesResponse> job = new usatDelayedJob<processUpdatesRequest, processUpdatesResponse>(request, eresp, ePortConnect.processUpdates, handlePasswordUpdate, PasswordInterval, PasswordInterval, RETRY_INTERVAL, true);
                jobQueue.addJob(job);
                handlePasswordUpdate(eresp);
            }
            catch (Exception e)
            {
                if (_online) onNetworkFailure();
                logger.Error(e, "Exception updating password");
                usatDelayedJob<processUpdatesRequest, processUpdatesResponse> job = new usatDelayedJob<processUpdatesRequest, processUpdatesResponse>(request, eresp, ePortConnect.processUpdates, handlePasswordUpdate, RETRY_INTERVAL, PasswordInterval, RETRY_INTERVAL, false);
                jobQueue.addJob(job);
                
            }
        }

        /// <summary>
        /// Copies a new password and a new username from the reply into this instance and writes
        /// each one to the stored "Financial_Login" credentials. Each write re-reads the stored
        /// record and then changes one field. Empty fields leave the current values.
        /// </summary>
        private bool handlePasswordUpdate(processUpdatesResponse res)
        {
            logger.Info("Checking for USAT password updates");
            if (res.@return.newPassword.Length != 0)
            {
                password = res.@return.newPassword;
                VEServiceCredentials s = accessLayer.getFinancialService();
                s.Password = password;
                logger.Info("Updating USATPassword");
                accessLayer.InsertOrUpdateServiceCredential("Financial_Login", s.Username, s.Password, s.Endpoint, s.Certificate);
            }
            if (res.@return.newUsername.Length != 0)
            {
                username = res.@return.newUsername;
                VEServiceCredentials s = accessLayer.getFinancialService();
                s.Username = username;
                logger.Info("Updating USATUsername");
                accessLayer.InsertOrUpdateServiceCredential("Financial_Login", s.Username, s.Password, s.Endpoint, s.Certificate);
            }
            return true;
        }
#endregion

        #region Private: Attempt Payment
        /// <summary>
        /// Settles the current authorization by batching amount under swipeTransactionID. It does
        /// nothing unless Mode is AUTHORIZE when it runs; on creditFinalizePayment's background
        /// thread that check can come after the call was made. Replies 1 or 2 raise SaleCompleted,
        /// a rejected ID is retried once, and other replies raise nothing.
        /// </summary>
        public void AttemptPayment(int amount, SalesTransaction list, bool firstTry = true)
        {
            logger.Debug("Attempting Payment Start - Amount = {0:C}", amount);
            if (Mode != OperationMode.AUTHORIZE)
            {
                return;
            }
            batchRequest request = null;
            batchResponse response = null;
            try
            {
                // The sale records the ID it is batched under, so an offline copy stored below
                // keeps the same ID.
                list.TransactionID = swipeTransactionID;
                logger.Debug("Attempting Payment Call, Amount = {0:C}", CurrencyUtilities.CentsToDollars(amount));
                request = new batchRequest(username, password, devSerial, list.TransactionID, amount, ENTRY_TYPE, "", "");
                                
                // Called directly, without the timeout wrapper, so this thread waits as long as
                // the client allows.
                response = ePortConnect.batch(request);
                if (!_online) onSuccessfulNetworkComm();

                int result = response.@return.returnCode;
                logger.Info("Purchasing products for {0:C} ID: {1}", CurrencyUtilities.CentsToDollars(amount), list.TransactionID);
                // Resolving here stops a later Mode change from cancelling the settled ID.
                if ((result == 2) || (result == 1))
                {
                    transactionResolved = true;
                    list.TransactionID = swipeTransactionID;

                    // The card type is reported as NA; onSaleCompleted also stamps list's
                    // SaleTime.
                    onSaleCompleted(new FinancialTransactionEventArgs(swipeTransactionID, amount, (FinancialResult)result, list, TransactionType.Credit, CardType.NA, true));
                    return;
                }
                else if (response.@return.returnMessage.Contains(" than the previous one "))
                {
                    //we may try again if this is the first pass
                    if (firstTry)
                    {
                        fixTransID(response.@return.returnMessage);
                        // The retry passes the same list, which takes the corrected ID at its
                        // start.
                        AttemptPayment(amount, list, false);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                if (ExceptionIsCommError(e) && _online) onNetworkFailure();
                logger.Error(e, "Error attempting payment");
                // After a failure, with offline use allowed, the batch is stored as a pending sale
                // under the same ID for runOfflineSales. No SaleCompleted is raised on this path.
                if (OfflineTransactionsAllowed)
                {
                    Storage.StoreOfflineSale(swipeTransactionID, amount, string.Empty);
                    HasPendingOfflineTransactions = true;
                }
                
            }
            logger.Debug("Attempting Payment Delay Job, Amount = {0:C}");
        }
#endregion

        #region Private: Token Data Processing
        /// <summary>
        /// Looks up a token's card with the file credentials. Code 1 returns a Token-typed CardInfo
        /// with IDs and balance. Any other non-zero code, or a communication error, returns null.
        /// Code 0 becomes an ArgumentException for the caller, and other exceptions, such as an
        /// invalid token, are wrapped in a general Exception.
        /// </summary>
        private CardInfo getTokenData(TokenData token, bool fireEvents)
        {
            using (CancellationTokenSource ts = new CancellationTokenSource())
            {
                var ct = ts.Token;

                CardInfo tokenInfo = null;
                // A null token is rejected before the try, so this exception reaches the caller
                // unwrapped.
                if (token == null)
                {
                    throw new InvalidOperationException("Attempt to get balance on null token.");
                }
                try
                {
                    logger.Info("Sending token to USAT for loyalty lookup");
                    if (token.CardID == null || token.CardID.Length == 0 ||
                        token.Token == null || token.Token.Length == 0)
                    {
                        throw new InvalidOperationException("Attempt to get token data with invalid token.");
                    }

                    // The plain request joins card ID and token with '|': card 42 and token AB
                    // send "42|AB".
                    string userData = string.Format("{0}|{1}", token.CardID, token.Token);
                    USATCredentials usatcreds = USATExtensions.LoadFromFile(new USATCredentials());
                    getCardInfoPlainRequest req = new getCardInfoPlainRequest(
                        usatcreds.Username, usatcreds.Password, usatcreds.Serial, userData, "K", string.Empty);

                    getCardInfoPlainResponse response=null;

                    var service = Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                return ePortConnect.getCardInfoPlain(req);
                            }
                            catch (Exception e)
                            {
                                logger.Error(e, "There was an error processing token data");
                                return null;
                            }
                        },ct);
                    if (!service.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
                    {
                        ts.Cancel();
                        throw new CommunicationException("Token Data request to payment provider timed out");
                    }

                    if (service.Result != null)
                    {
                        response = service.Result;
                    }
                    else
                    {
                        throw new EndpointNotFoundException("There was no endpoint found listening that could accept the message. " +
                            "This is often caused by a blocked port or broken internet connection.");
                    }
                    // Names and email come from the reply's attribute lines; see parseAttributes
                    // for the keys.
                    consumerAttributes cattributes = parseAttributes(response.@return.attributes);

                    if (response.@return.returnCode == 1)
                    {
                        FinancialResult result = (FinancialResult)response.@return.returnCode;
                        logger.Info("getCardInfoPlainRequest: ResultCode: {0} Balance: {1:C}, Email: {2}", result.ToString(), CurrencyUtilities.CentsToDollars((int)response.@return.balanceAmount), cattributes.Email);

                        // With fireEvents the event carries names, email, balance and the token's
                        // first six and last four digits.
                        if (fireEvents)
                        {
                            onCardInfoAcquired(new CardDataEventArgs(new CardInfo(response.@return.consumerId, response.@return.cardId,
                                                                          cattributes.FirstName, cattributes.LastName, response.@return.balanceAmount, cattributes.Email,
                                                                          CardType.Loyalty, getCardFirst6(token.MaskedTrackData), getCardLast4(token.MaskedTrackData),
                                                                          true), true));
                        }
                        // The returned info holds only IDs and balance; names and email go only
                        // into the event.
                        tokenInfo = new CardInfo(response.@return.consumerId, response.@return.cardId,
                                            string.Empty, string.Empty, response.@return.balanceAmount, string.Empty,
                                            CardType.Token, string.Empty, string.Empty,
                                            true);
                    }
                    else if (response.@return.returnCode == 0)
                    {
                        throw new ArgumentException("Token authentication returned result 'RES_FAILED', password may need to be updated.");
                    }
                    else
                    {
                        FinancialResult result = (FinancialResult)response.@return.returnCode;
                        logger.Info(string.Format("Result from USAT: {0}", result.ToString()));

                        if (fireEvents)
                        {
                            onCardInfoAcquired(new CardDataEventArgs(new CardInfo(response.@return.consumerId, response.@return.cardId,
                                                                          cattributes.FirstName, cattributes.LastName, response.@return.balanceAmount, cattributes.Email,
                                                                          CardType.Loyalty, getCardFirst6(token.MaskedTrackData), getCardLast4(token.MaskedTrackData),
                                                                          true), true));

                        }
                    }

                    if (!_online) onSuccessfulNetworkComm();

                    return tokenInfo;
                }
                catch (ArgumentException exp)
                {
                    // Rethrown as a new ArgumentException with the same message, so
                    // GetTokenBalance can recognise it and pass it on.
                    throw new ArgumentException(exp.Message);
                }
                catch (Exception e)
                {
                    if (ExceptionIsCommError(e))
                    {
                        if (_online) onNetworkFailure();
                        // Raised even when fireEvents is false. The placeholder has IDs 0, a
                        // balance of int.MinValue, and false in both online flags.
                        onCardInfoAcquired(new CardDataEventArgs(new CardInfo(0L,0L,"Unable To Complete Operation","Unable To Complete Operation",int.MinValue,"Unable To Complete Operation",CardType.Loyalty,
                                                                   string.Empty,string.Empty,false),false));
                    }
                    else
                        throw new Exception("Erorr Processing Token Balance", e);
                }
                return tokenInfo;
            }
        }
        #endregion

        #region Public: Credit Card Token Operations
        /// <summary>
        /// Gets the token banalce for a token.
        /// </summary>
        /// <param name="token">The token to query.</param>
        /// <returns></returns>
        public int GetTokenBalance(TokenData token)
        {
            // Returns the balance in cents, or int.MinValue when the lookup fails or returns no
            // info. Only the ArgumentException raised for code 0 reaches the caller.
            CardInfo c = null;
            try
            {
                c = getTokenData(token, true);
            }
            catch (Exception e)
            {
                c = null;
                if (e is ArgumentException)
                {
                    throw new ArgumentException(e.Message);
                }
            }
            if (c != null)
            {
                return (int)c.Balance;
            }
            return int.MinValue;
        }

        /// <summary>
        /// Unregisters a token so it can no longer be used.
        /// </summary>
        /// <param name="token">The token to unregister.</param>
        public void UnregisterToken(TokenData token)
        {
            // Signs with the swipe credentials and device serial, unlike the other token calls.
            // long.Parse throws on a non-numeric card ID, and the reply is not checked.
            untokenizeRequest request = new untokenizeRequest(username, password, devSerial, long.Parse(token.CardID), token.Token, string.Empty);
            ePortConnect.untokenize(request);
        }
#endregion

        #region Private: Hardware Data Processing, Consumer Info Processing
        /// <summary>
        /// Skips the first character of the masked track, which creditFinalizePayment expects to be
        /// ';', and returns the next six. A track shorter than seven characters throws.
        /// </summary>
        private string getCardFirst6(string maskedData)
        {
            return maskedData.Substring(1, 6);
        }

        /// <summary>
        /// Last four characters of the masked track; a track shorter than four throws.
        /// </summary>
        private string getCardLast4(string maskedData)
        {
            return maskedData.Substring(maskedData.Length - 4, 4);
        }

        private struct consumerAttributes
        {
            public string FirstName;
            public string LastName;
            public string Email;
        }
        /// <summary>
        /// Splits the attribute text into lines and takes the text after the first '=' on lines
        /// starting with 'f' (first name), "em" (email) or 'l' (last name). Example: "fn=A\nem=E"
        /// gives FirstName "A" and Email "E". Lines with nothing after '=' are skipped, later lines
        /// overwrite earlier ones, and unset fields stay null.
        /// </summary>
        private consumerAttributes parseAttributes(string attributes)
        {
            consumerAttributes retAtt = new consumerAttributes();
            string[] strList = attributes.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string attrib in strList)
            {
                int eqPos;
                if (attrib[0] == 'f')
                {
                    if ((eqPos = attrib.IndexOf('=')) != -1)
                    {
                        if (eqPos + 1 >= attrib.Length) continue;
                        retAtt.FirstName = attrib.Substring(eqPos + 1);
                        continue;
                    }
                }
                if (attrib[0] == 'e' && attrib[1] == 'm')
                {
                    if ((eqPos = attrib.IndexOf('=')) != -1)
                    {
                        if (eqPos + 1 >= attrib.Length) continue;
                        retAtt.Email = attrib.Substring(eqPos + 1);
                        continue;
                    }
                }
                if (attrib[0] == 'l')
                {
                    if ((eqPos = attrib.IndexOf('=')) != -1)
                    {
                        if (eqPos + 1 >= attrib.Length) continue;
                        retAtt.LastName = attrib.Substring(eqPos + 1);
                        continue;
                    }
                }
            }
            return retAtt;
        }

        /// <summary>
        /// Returns card details and sets _callAuth. Cards without the loyalty prefix are never sent
        /// to the provider; they come back as Credit with the current online flag. On any failure
        /// it returns a placeholder with IDs 0 and the type Loyalty or NA, chosen by prefix, and
        /// it never throws for network errors.
        /// </summary>
        private CardInfo getConsumerInfo(CardSwipeData data)
        {
            using (CancellationTokenSource ts = new CancellationTokenSource())
            {
                var ct = ts.Token;

                // Reset at each lookup; only a communication failure below clears it.
                _callAuth = true; //default

                //need to call USAT to retrieve card information
                string first6 = string.Empty;
                string last4 = string.Empty;
                first6 = getCardFirst6(data.MaskedTrack2Data);
                last4 = getCardLast4(data.MaskedTrack2Data);

                // Raised before the prefix test, so it fires for every swipe, including cards that
                // are never sent to the provider.
                onPaymentNetworkRequestStarted(new EventArgs());
                {
                    if (first6 != LOYALTY_PREFIX)
                    {
                        // Non-loyalty cards get IDs 0, a balance of 0 and type CREDIT_DEBIT
                        // without any request.
                        return new CardInfo(0, 0, string.Empty, string.Empty, 0, string.Empty, CardType.CREDIT_DEBIT, first6, last4, _online);
                    }
                }

                getCardInfoEncryptedResponse response=null;

                getCardInfoEncryptedRequest request = new getCardInfoEncryptedRequest(username, password, devSerial, reader.ReaderType, data.UnencryptedDataLen, data.CardData, data.KeySerialNumber, ENTRY_TYPE, "");
                
                try
                {

                    var service = Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                return ePortConnect.getCardInfoEncrypted(request);
                            }
                            catch (Exception e)
                            {
                                logger.Error(e, "There was an error processing request to payment provider");
                                return null;
                            }
                        },ct);

                    if (!service.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
                    {
                        ts.Cancel();
                        throw new CommunicationException("Information request to service provider timed out");
                    }
                    if (service.Result != null)
                    {
                        response = service.Result;
                    }
                    else
                    {
                        throw new EndpointNotFoundException("There was no endpoint found listening that could accept the message.  This is often caused by a blocked port or broken internet connection.");
                    }

                    if (!_online) onSuccessfulNetworkComm();
                }
                catch (Exception ex)
                {
                    if (ExceptionIsCommError(ex))
                    {
                        if (_online) onNetworkFailure();
                        // AuthorizeCredit reads this flag and goes offline without calling the
                        // provider.
                        _callAuth = false;
                    }
                    logger.Error(ex, "Error: USAT Communication Error");
                    if (ExceptionIsCommError(ex))
                    {
                        onPaymentProcessingError(new PaymentProccessingErrorEventArgs(Talmemex.FinancialManagement.PaymentProcessingError.NETWORK_FAILURE));
                    }
                    else
                    {
                        onPaymentProcessingError(new PaymentProccessingErrorEventArgs(Talmemex.FinancialManagement.PaymentProcessingError.REMOTE_EXCEPTION));
                    }
                    // The placeholder reports false as its online flag, and its email field holds
                    // "Invalid".
                    return new CardInfo(0L, 0L, string.Empty, string.Empty, 0L, "Invalid", first6 == LOYALTY_PREFIX ? CardType.Loyalty : CardType.NA, first6, last4, false);
                }

                consumerAttributes tmp = parseAttributes(response.@return.attributes);

                CardType ct1;
                // An empty card type string maps to ERROR, and an unmatched type maps to Credit.
                // Because of this, a type the provider introduces later is treated as a credit
                // card.
                switch (response.@return.cardType)
                {
                    case "MORE Prepaid":
                        ct1 = CardType.Loyalty;
                        logger.Info(string.Format("Card swiped at {0} was a Loyalty card, Card Balance: {1}", DateTime.Now.ToString(), (response.@return.balanceAmount / 100.00).ToString("C2")));
                        break;
                    case "Unknown":
                        ct1 = CardType.UNKNOWN;
                        logger.Info(string.Format("Card swiped at {0} was detected as UNKNOWN", DateTime.Now.ToString()));
                        break;
                    case "":
                        ct1 = CardType.ERROR;
                        logger.Info(string.Format("Card swiped at {0} was detected as ERROR - Password may be invalid.", DateTime.Now.ToString()));
                        break;
                    default:
                        ct1 = CardType.CREDIT_DEBIT;
                        logger.Info(string.Format("Card swiped at {0} was detected as a CREDIT/DEBIT", DateTime.Now.ToString()));
                        break;
                }
                return new CardInfo(response.@return.consumerId, response.@return.cardId, tmp.FirstName, tmp.LastName, response.@return.balanceAmount, tmp.Email, ct1, first6, last4, true);
            }
        }
        #endregion

        #region Public: Loyalty Card Operations
        /// <summary>
        /// Sets the refill target without a swipe, so LoyaltySwipe keeps whatever it held before.
        /// AddCreditCash's offline branch reads LoyaltySwipe.
        /// </summary>
        public void setLoyaltyCard(LoyaltyCard card)
        {
            MoreCard = card;
        }

        /// <summary>
        /// Credits the specified Amount to the currently cached <seealso cref="LoyaltyCard"/> 
        /// </summary>
        /// <param name="Amount">The amount to credit in cents</param>
        public void AddCredit(int Amount)
        {
            AddCredit(Amount, true);
        }
        /// <summary>
        /// Credits the specified Amount to the currently cached <seealso cref="LoyaltyCard"/>
        /// </summary>
        /// <param name="Amount">The amount to credit in cents</param>
        /// <param name="firstTry">if set to <c>true</c>, implies that this is the first request using this transaction ID</param>
        private void AddCredit(int Amount, bool firstTry)
        {
            // Refills MoreCard by charging the cached credit card. If either card is missing it
            // returns without an event. Otherwise the only result is RefillCompleted: the
            // provider's return code, or RES_FAILED on any exception.
            using (CancellationTokenSource ts = new CancellationTokenSource())
            {
                var ct = ts.Token;
                if (CachedCard1 == null || MoreCard == null)
                    return;
                // Only the first attempt draws a new ID; the retry keeps the one fixTransID set.
                if (firstTry)
                    swipeTransactionID = genTransactionID();
                try
                {
                    replenishEncryptedRequest credreq = new replenishEncryptedRequest(username, password, devSerial, swipeTransactionID, Amount, reader.ReaderType,
                                                        CachedCard1.UnencryptedDataLen, CachedCard1.CardData, CachedCard1.KeySerialNumber, ENTRY_TYPE, MoreCard.CardID, MoreCard.ConsumerID, "");


                    replenishEncryptedResponse response = null;

                    var service = Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                return ePortConnect.replenishEncrypted(credreq);
                            }
                            catch (Exception e)
                            {
                                logger.Error(e, "There was an error adding credit");
                                return null;
                            }
                        },ct);

                    if (!service.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
                    {
                        ts.Cancel();
                        throw new CommunicationException("Add Credit request to payment provider timed out");
                    }

                    if (service.Result != null)
                    {
                        response = service.Result;
                    }
                    else
                    {
                        throw new EndpointNotFoundException("There was no endpoint found listening that could accept the message. " +
                            "This is often caused by a blocked port or broken internet connection.");
                    }

                    if (!_online) onSuccessfulNetworkComm();
                    string status = string.Format("Adding Credit: {0} ID: {1}", (Amount / 100).ToString("C2"), swipeTransactionID);

                    logger.Info(status);
                    // On the second pass, a repeated rejection falls through and is reported with
                    // its return code.
                    if (response.@return.returnMessage.Contains(" than the previous one "))
                    {
                        //we may try again if this is the first pass
                        if (firstTry)
                        {
                            fixTransID(response.@return.returnMessage);
                            AddCredit(Amount, false);
                            return;
                        }
                    }
                    // The provider's return code is passed on unchanged as the refill result.
                    onRefillCompleted(new FinancialTransactionEventArgs(swipeTransactionID, Amount, (FinancialResult)response.@return.returnCode, null, TransactionType.Credit, CardType.NA, true));
                }
                catch (Exception e)
                {
                    if (ExceptionIsCommError(e) && _online) onNetworkFailure();
                    logger.Info("Error adding Loyalty Credit");
                    onRefillCompleted(new FinancialTransactionEventArgs(swipeTransactionID, Amount, FinancialResult.RES_FAILED, null, TransactionType.Credit, CardType.NA, true));
                }
            }
        }

        /// <summary>
        /// Credits the specified amount to the given token using credit.
        /// </summary>
        /// <param name="token">The token to credit.</param>
        /// <param name="credit">The credit, in cents, to credit to the token's card.</param>
        /// <returns>An instance of <see cref="FinancialResult"/> indicating the result of the operation.</returns>
        public FinancialResult AddCreditToken(TokenData token, int credit)
        {
            return AddCreditToken(token, credit, true);
        }

        /// <summary>
        /// Credits the specified amount to the given token using credit.
        /// </summary>
        /// <param name="token">The token to credit.</param>
        /// <param name="credit">The credit, in cents, to credit to the token's card.</param>
        /// <param name="firstTry">if set to <c>true</c>, implies that this is the first request using this transaction ID</param>
        /// <returns>An instance of <see cref="FinancialResult"/> indicating the result of the operation.</returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        private FinancialResult AddCreditToken(TokenData token, int credit, bool firstTry)
        {
            // Like AddCredit, but the target is a token's card and consumer, and the result is
            // also returned. A missing card or token, or an invalid token, throws before the
            // request. Anything that fails after that, including code 0, ends as a RES_FAILED
            // event and return value.
            using (CancellationTokenSource ts = new CancellationTokenSource())
            {
                var ct = ts.Token;
                if (CachedCard1 == null || token == null)
                {
                    throw new InvalidOperationException(string.Format("Attempt to add credit to token with: Card Data ({0}) or Token Data ({1}) null", CachedCard1 == null, token == null));
                }
                if (token.CardID == null || token.CardID.Length == 0 ||
                    token.Token == null || token.Token.Length == 0)
                {
                    throw new InvalidOperationException("Attempt to get token data with invalid token.");
                }
                if (firstTry)
                    swipeTransactionID = genTransactionID();
                try
                {
                    // long.Parse of the token's IDs throws on non-numeric values; that lands in
                    // the catch below as RES_FAILED.
                    replenishEncryptedRequest credreq = new replenishEncryptedRequest(username, password, devSerial, swipeTransactionID, credit, reader.ReaderType,
                                                        CachedCard1.UnencryptedDataLen, CachedCard1.CardData, CachedCard1.KeySerialNumber, ENTRY_TYPE, long.Parse(token.CardID), long.Parse(token.ConsumerID), string.Empty);
                    replenishEncryptedResponse response = null;

                    var service = Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                return ePortConnect.replenishEncrypted(credreq);
                            }
                            catch (Exception e)
                            {
                                logger.Error(e, "There was an error adding credit token");
                                return null;
                            }
                        },ct);

                    if (!service.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
                    {
                        ts.Cancel();
                        throw new CommunicationException("Add Credit Token request to payment provider timed out");
                    }

                    if (service.Result != null)
                    {
                        response = service.Result;
                    }
                    else
                    {
                        throw new EndpointNotFoundException("There was no endpoint found listening that could accept the message. " +
                            "This is often caused by a blocked port or broken internet connection.");
                    }

                    if (!_online) onSuccessfulNetworkComm();

                    if (response.@return.returnCode == 0)
                    {
                        // Thrown inside the try, so the catch below turns it into RES_FAILED
                        // instead of passing it to the caller.
                        throw new ArgumentException("Token replenishment returned result 'RES_FAILED', password may need to be updated.");
                    }

                    string status = string.Format("Adding Credit: {0} ID: {1}", (credit / 100).ToString("C2"), swipeTransactionID);

                    logger.Info(status);
                    if (response.@return.returnMessage.Contains(" than the previous one "))
                    {
                        //we may try again if this is the first pass
                        if (firstTry)
                        {
                            fixTransID(response.@return.returnMessage);
                            return AddCreditToken(token, credit, false);
                        }
                    }

                    onRefillCompleted(new FinancialTransactionEventArgs(swipeTransactionID, credit, (FinancialResult)response.@return.returnCode, null, TransactionType.Credit, CardType.Token, true));
                    return (FinancialResult)response.@return.returnCode;
                }
                catch (Exception e)
                {
                    if (ExceptionIsCommError(e) && _online) onNetworkFailure();
                    logger.Error(e, "Network comm error during credit card token recharge");
                    onRefillCompleted(new FinancialTransactionEventArgs(swipeTransactionID, credit, FinancialResult.RES_FAILED, null, TransactionType.Credit, CardType.Token, true));
                }
                return FinancialResult.RES_FAILED;
            }
        }
        public FinancialResult AddCreditCashToken(TokenData token, int cash, SalesTransaction items)
        {
            return AddCreditCashToken(token, cash, items, true);
        }
        /// <summary>
        /// Refills a token's card with validator cash. MoreCard must be set, although the IDs sent
        /// come from the token. On a communication error with offline use allowed, the refill is
        /// stored as a token refill, reported as RES_OK, the validator cash is consumed, and
        /// RES_APPROVED is returned.
        /// </summary>
        private FinancialResult AddCreditCashToken(TokenData token, int cash, SalesTransaction items, bool firstTry)
        {
            using (CancellationTokenSource ts = new CancellationTokenSource())
            {
                var ct = ts.Token;
                logger.Debug("Add Credit Cash {0:C}", cash);
                if (MoreCard == null)
                {
                    logger.Warn("Attempt to Replenish with no active Loyalty Card");
                    return FinancialResult.RES_INVALID_CARD;
                }
                if (firstTry)
                    swipeTransactionID = genTransactionID();
                try
                {
                    replenishCashRequest credreq = null;
                    replenishCashResponse response = null;
                    try
                    {
                        // This check sits inside the inner try. Its exception is not a
                        // communication error, so the inner catch does not return, and the code
                        // after it runs with whatever credreq and response hold at that point.
                        if (token.CardID == null || token.CardID.Length == 0 ||
                            token.Token == null || token.Token.Length == 0)
                        {
                            throw new InvalidOperationException("Attempt to get token data with invalid token.");
                        }
                        credreq = new replenishCashRequest(username, password, devSerial, swipeTransactionID, cash, long.Parse(token.CardID), long.Parse(token.ConsumerID), string.Empty);

                        var service = Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    return ePortConnect.replenishCash(credreq);
                                }
                                catch (Exception e)
                                {
                                    logger.Error(e, "There was an error adding credit cash token");
                                    return null;
                                }
                            },ct);

                        if (!service.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
                        {
                            ts.Cancel();
                            throw new CommunicationException("Add Credit Cash Token request to payment provider timed out");
                        }

                        if (service.Result != null)
                        {
                            response = service.Result;
                        }
                        else
                        {
                            throw new EndpointNotFoundException("There was no endpoint found listening that could accept the message. " +
                                "This is often caused by a blocked port or broken internet connection.");
                        }

                        if (!_online) onSuccessfulNetworkComm();

                        if (response.@return.returnCode == 0)
                        {
                            throw new ArgumentException("Token replenishment returned result 'RES_FAILED', password may need to be updated.");
                        }

                        if (response.@return.returnMessage.Contains(" than the previous one "))
                        {
                            //we may try again if this is the first pass
                            if (firstTry)
                            {
                                fixTransID(response.@return.returnMessage);
                                logger.Info("Resetting Transaction ID (Add credit Cash)");
                                return AddCreditCashToken(token, cash, items, false);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (ExceptionIsCommError(e))
                        {
                            if (_online) onNetworkFailure();
                            if (OfflineTransactionsAllowed)
                            {
                                logger.Error(e, "Error: Storing offline AddCreditCash");
                                // Stored with the token's masked track;
                                // runOfflineLoyaltyTokenRefills replays it later.
                                Storage.StoreOfflineToken(cash, token.Token, token.CardID,OfflineTransactionTypes.LoyaltyRefill,token.MaskedTrackData);
                                HasPendingOfflineTransactions = true;
                                //Update the items sale time
                                items.SaleTime = DateTime.Now;
                                // Reported with TransactionType Cash and the ID already placed in
                                // the request.
                                onRefillCompleted(new FinancialTransactionEventArgs(credreq.tranId, (int)credreq.amount, FinancialResult.RES_OK, items, TransactionType.Cash, CardType.NA, true));
                                ConsumeValidatorCash();
                                return FinancialResult.RES_APPROVED;
                            }
                            onRefillCompleted(new FinancialTransactionEventArgs(credreq.tranId, (int)credreq.amount, FinancialResult.RES_FAILED, items, TransactionType.Cash, CardType.NA, true));
                            logger.Error(e, "Error Processing Add Credit Cash");
                            return FinancialResult.RES_FAILED;
                        }
                    }
                    //Update the items sale time
                    items.SaleTime = DateTime.Now;
                    // The items' sale time is set just before this report, on the online path and
                    // the offline path alike.
                    onRefillCompleted(new FinancialTransactionEventArgs(credreq.tranId, (int)credreq.amount, (FinancialResult)response.@return.returnCode, items, TransactionType.Cash, CardType.NA, true));
                    ConsumeValidatorCash();
                    logger.Debug("Finishing call to Add Credit Cash, Result: {0}({1}) : {2}", response.@return.returnCode, ((FinancialResult)response.@return.returnCode).ToString(), response.@return.returnMessage);
                    return (FinancialResult)response.@return.returnCode;
                }
                catch (Exception e)
                {
                    // Exceptions raised in the code after the inner try end here, and the method
                    // then returns RES_INVALID_CARD.
                    logger.Error(e, "Error in Add Credit Cash");
                }
                logger.Info("Fell through Add Credit Cash");
                return FinancialResult.RES_INVALID_CARD;
            }
        }
        public FinancialResult AddCreditCash(int cash, SalesTransaction items)
        {
            return AddCreditCash(cash, items, true);
        }
        /// <summary>
        /// Refills MoreCard with validator cash under a new ID and returns the provider's code,
        /// which RefillCompleted also reports. On a communication error with offline use allowed,
        /// the loyalty swipe is stored as a LoyaltyRefill auth for runOfflineLoyaltyRefills and the
        /// refill counts as approved. Without offline use the result is RES_FAILED.
        /// </summary>
        public FinancialResult AddCreditCash(int cash, SalesTransaction items, bool firstTry)
        {
            using (CancellationTokenSource ts = new CancellationTokenSource())
            {
                var ct = ts.Token;
                logger.Debug("Add Credit Cash {0:C}", cash);
                if (MoreCard == null)
                {
                    logger.Warn("Attempt to Replenish with no active Loyalty Card");
                    return FinancialResult.RES_INVALID_CARD;
                }
                if (firstTry)
                    swipeTransactionID = genTransactionID();
                try
                {
                    replenishCashRequest credreq = null;
                    replenishCashResponse response = null;
                    try
                    {
                        credreq = new replenishCashRequest(username, password, devSerial, swipeTransactionID, cash, MoreCard.CardID, MoreCard.ConsumerID, string.Empty);

                        var service = Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    return ePortConnect.replenishCash(credreq);
                                }
                                catch (Exception e)
                                {
                                    logger.Error(e, "There was an error adding credit cash");
                                    return null;
                                }
                            },ct);
                        if (!service.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
                        {
                            ts.Cancel();
                            throw new CommunicationException("Add Credit Cash request to payment provider timed out");
                        }

                        if (service.Result != null)
                        {
                            response = service.Result;
                        }
                        else
                        {
                            throw new EndpointNotFoundException("There was no endpoint found listening that could accept the message. " +
                                "This is often caused by a blocked port or broken internet connection.");
                        }

                        if (!_online) onSuccessfulNetworkComm();

                        if (response.@return.returnMessage.Contains(" than the previous one "))
                        {
                            //we may try again if this is the first pass
                            if (firstTry)
                            {
                                fixTransID(response.@return.returnMessage);
                                logger.Info("Resetting Transaction ID (Add credit Cash)");
                                return AddCreditCash(cash, items, false);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (ExceptionIsCommError(e))
                        {
                            if (_online) onNetworkFailure();
                            if (OfflineTransactionsAllowed)
                            {
                                logger.Error(e, "Error: Storing offline AddCreditCash");

                                // Reads LoyaltySwipe, which a REPLENISH or REPLENISH_CASH swipe
                                // sets along with MoreCard.
                                Storage.StoreOfflineAuth(cash, LoyaltySwipe.CardData, LoyaltySwipe.UnencryptedDataLen, LoyaltySwipe.KeySerialNumber,
                                                        OfflineTransactionTypes.LoyaltyRefill, LoyaltySwipe.MaskedTrack2Data, swipeTransactionID);
                                HasPendingOfflineTransactions = true;
                                //Update the items sale time
                                items.SaleTime = DateTime.Now;
                                onRefillCompleted(new FinancialTransactionEventArgs(credreq.tranId, (int)credreq.amount, FinancialResult.RES_OK, items, TransactionType.Cash, CardType.NA, true));
                                // Validator cash is cleared only after the refill has been
                                // reported, on the stored path and on the online path.
                                ConsumeValidatorCash();
                                return FinancialResult.RES_APPROVED;
                            }
                            else
                            {
                                onRefillCompleted(new FinancialTransactionEventArgs(credreq.tranId, (int)credreq.amount, FinancialResult.RES_FAILED, items, TransactionType.Cash, CardType.NA, true));
                                logger.Error(e, "Error Processing Add Credit Cash");
                                return FinancialResult.RES_FAILED;
                            }
                        }
                    }
                    //Update the items sale time
                    items.SaleTime = DateTime.Now;
                    // Non-communication errors in the inner try also fall through to here. If
                    // response is still null, these lines throw, and the outer catch returns
                    // RES_INVALID_CARD.
                    onRefillCompleted(new FinancialTransactionEventArgs(credreq.tranId, (int)credreq.amount, (FinancialResult)response.@return.returnCode, items, TransactionType.Cash, CardType.NA, true));
                    ConsumeValidatorCash();
                    logger.Debug("Finishing call to Add Credit Cash, Result: {0}({1}) : {2}", response.@return.returnCode, ((FinancialResult)response.@return.returnCode).ToString(), response.@return.returnMessage);
                    return (FinancialResult)response.@return.returnCode;
                }
                catch (Exception e)
                {
                    logger.Error(e, "Error in Add Credit Cash");
                }
                logger.Info("Fell through Add Credit Cash");
                return FinancialResult.RES_INVALID_CARD;
            }
        }
        #endregion

        #region Public: Validator Commands
        /// <summary>
        /// Sends an ACCEPT signal to the validator (to hold the inserted bill)
        /// </summary>
        /// <returns>false on failure to process</returns> 
        public bool AcceptBill()
        {
            return Validator.AcceptBill();
        }
        /// <summary>
        /// Sends a REJECT signal to the validator (to send back the inserted bill)
        /// </summary>
        /// <returns>false on failure to process</returns> 
        public bool RejectBill()
        {
            return Validator.RejectBill();
        }
        #endregion

        #region Public: Magstripe Data Overrides (used for FIS Tunneling)
        /// <summary>
        /// Allows set of raw CardSwipeData for FIS EPort plugin overides.
        /// </summary>
        /// <param name="data">The CardSwipeData object form the override class instance</param>
        /// <returns></returns>
        public bool setCachedData(CardSwipeData data)
        {
            // Refuses to replace a cached card; only a Mode change clears it.
            if (CachedCard1 != null)
                return false;
            CachedCard1 = data;
            return true;
        }
        #endregion

        #region Private: onXXXX
        protected virtual void onReplenishReady(ReplenishReadyEventArgs e)
        {
            ReplenishReady?.Invoke(this, e);
        }

        protected virtual void onRegisterTokenReady(EventArgs e)
        {
            RegisterTokenReady?.Invoke(this, e);
        }
        protected virtual void onExpectedCardScanned(CardScannedEventArgs e)
        {
            ExpectedCardScanned?.Invoke(this, e);
        }

        protected virtual void onCardScanned(EventArgs e)
        {
            CardScanned?.Invoke(this, e);
        }

        protected virtual void onNetworkFailure()
        {
            // Always passes a new EventArgs; callers decide when to raise it from _online.
            if (NetworkFailure != null) NetworkFailure(this, new EventArgs());
        }

        protected virtual void onSuccessfulNetworkComm()
        {
            if (SuccessfulNetworkComm != null) SuccessfulNetworkComm(this, new EventArgs());
        }
        protected virtual void onSaleCompleted(FinancialTransactionEventArgs e)
        {
            // PurchasedItems must not be null; both callers here pass the sale.
            e.PurchasedItems.SaleTime = DateTime.Now;
            SaleCompleted?.Invoke(this, e);
        }
        protected virtual void onCardAuthorizationCompleteCompleted(FinancialTransactionEventArgs e)
        {
            CardAuthorizationComplete?.Invoke(this, e);
        }
        protected virtual void onRefillCompleted(FinancialTransactionEventArgs e)
        {
            RefillCompleted?.Invoke(this, e);
        }

        protected virtual void onBillInserted(BillValidatorEventArgs e)
        {
            BillInserted?.Invoke(this, e);
        }

        protected virtual void onBillEscrowed(BillValidatorEventArgs e)
        {
            BillEscrowed?.Invoke(this, e);
        }

        protected virtual void onPaymentNetworkRequestStarted(EventArgs e)
        {
            PaymentNetworkRequestStarted?.Invoke(this, e);
        }

        protected virtual void onOfflineAuth(OfflineAuthEventArgs e)
        {
            OfflineAuth?.Invoke(this, e);
        }

        protected virtual void onPaymentProcessingError(PaymentProccessingErrorEventArgs e)
        {
            this.PaymentProcessingError?.Invoke(this, e);
        }
        protected virtual void onCardInfoAcquired(CardDataEventArgs e)
        {
            CardInfoAcquired?.Invoke(this, e);
        }

        protected virtual void onImproperTokenPaymentMethod(EventArgs e)
        {
            ImproperTokenPaymentMethod?.Invoke(this, e);
        }

        protected virtual void onUnexpectedCardScanned(CardScannedEventArgs e)
        {
            UnexpectedCardScanned?.Invoke(this, e);
        }
        #endregion

        #region Public: Fields
        /// <summary>
        /// The maximum spend allowed on an offline loyalty card.
        /// </summary>
        public int MaxOfflineSpending { get; set; }
        #endregion

        #region Public: Offline Transactions
        /// <summary>
        /// Set by every offline store and by every failed replay. RunOfflineTransactions clears it
        /// at the start and returns its inverse.
        /// </summary>
        public bool HasPendingOfflineTransactions { get; set; }
        public void AuthToken(TokenData token, int amount)
        {
            AuthToken(token, amount, true);
        }

        /// <summary>
        /// Authorizes a saved token for amount plus AuthFee with the file credentials. Before the
        /// call it caches the token, the amount and the masked track for creditFinalizePayment. The
        /// result arrives through CardAuthorizationComplete. A null token throws; an invalid token
        /// is caught below and declined.
        /// </summary>
        private void AuthToken(TokenData token, int amount, bool firstTry)
        {
            using (CancellationTokenSource ts = new CancellationTokenSource())
            {
                var ct = ts.Token;
                authPlainRequest request=null;
                if (token == null)
                {
                    throw new InvalidOperationException("Request to authorize null token.");
                }
                try
                {
                    if (token.CardID == null || token.CardID.Length == 0 || 
                        token.Token == null || token.Token.Length == 0)
                    {
                        throw new InvalidOperationException("Attempt to get token data with invalid token.");
                    }
                    // Cached before the call, so the offline branch and creditFinalizePayment can
                    // use them even when the call fails.
                    cachedToken = token;
                    lastAuthType = TransactionType.Token;
                    AuthAmount = amount;
                    swipeTransactionID = genTransactionID();
                    masked = cachedToken.MaskedTrackData;
                    USATCredentials usatcreds = USATExtensions.LoadFromFile(new USATCredentials());
                    string tokenPlain = string.Format("{0}|{1}", token.CardID, token.Token);
                    request = new authPlainRequest(
                         usatcreds.Username //username
                        , usatcreds.Password //password
                        , usatcreds.Serial
                        , swipeTransactionID //tid
                        , amount + AuthFee //amount, with the kiosk fee as a swipe's authorisation has it
                        , tokenPlain //plain>
                        , "K" //entry type
                        , "offline=false");

                    
                    authPlainResponse response =null;

                    // Started without the cancellation token, unlike the swipe authorization.
                    var service = Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                return ePortConnect.authPlain(request);
                            }
                            catch (Exception e)
                            {
                                logger.Error(e, "There was an error processing token authorization");
                                return null;
                            }
                        });

                    if (!service.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
                    {
                        ts.Cancel();
                        throw new CommunicationException("Authorize Token request to payment provider timed out");
                    }

                    if (service.Result != null)
                    {
                        response = service.Result;
                    }
                    else
                    {
                        throw new EndpointNotFoundException("There was no endpoint found listening that could accept the message. " +
                            "This is often caused by a blocked port or broken internet connection.");
                    }

                    // Any reply counts as an online authorization, whatever its code.
                    _auth_was_online = true;

                    if (!_online) onSuccessfulNetworkComm();
                    // A rejected-ID reply is retried once. The event below carries newTranId from
                    // the reply rather than swipeTransactionID.
                    if (response.@return.returnMessage.Contains(" than the previous one "))
                    {
                        //we may try again if this is the first pass
                        if (firstTry)
                        {
                            logger.Info("Authorizing Credit - First Try, need to fix TransactionID and re-attempt with new ID");
                            fixTransID(response.@return.returnMessage);
                            AuthToken(token, amount, false);
                            return;
                        }
                    }
                    #region Authorized
                    // The reported amount is the authorized one, fee included.
                    onCardAuthorizationCompleteCompleted(new FinancialTransactionEventArgs(response.@return.newTranId,
                        AuthAmount + AuthFee, (FinancialResult)response.@return.returnCode, null, TransactionType.Token, CardType.Loyalty, true));//Default CardType.Loyalty, as tokens are by default Loyal
                    return;

                    #endregion

                }
                catch (Exception e)
                {
                    if (ExceptionIsCommError(e) && _online) onNetworkFailure();
                    logger.Error(e, "Authorizing Failed - Need to determine if Offline Processing/Retry is possible");
                    // Same rule as for swipes, but with no prefix test: every token counts as a
                    // loyalty card for offline approval.
                    if (OfflineTransactionsAllowed && ExceptionIsCommError(e))
                    {
                        _auth_was_online = false;
                        #region Check Offline Values
                        int outG = Storage.getOutstandingDebt(token.MaskedTrackData);
                        int inG = Storage.getOutstandingIncome(token.MaskedTrackData);
                        // Same limit as AuthorizeCredit: stored debt plus AuthAmount and AuthFee,
                        // minus stored income, keyed by the token's masked track. A limit of 0
                        // means no limit.
                        if (((outG + AuthAmount + AuthFee) - inG) > MaxOfflineSpending && MaxOfflineSpending != 0)
                        {
                            logger.Warn(e, "Authorizing Token failed - Kiosk offline and transaction over offline limit");
                            onCardAuthorizationCompleteCompleted(new FinancialTransactionEventArgs(genTransactionID(), (AuthAmount + AuthFee), FinancialResult.RES_DECLINED_OVER_MAX_ONLINE, null, TransactionType.Credit, CardType.Loyalty, false));
                        }
                        else
                        {
                            logger.Warn(e, "Authorizing Token - Kiosk offline and transaction moved to offline processing");
                            onCardAuthorizationCompleteCompleted(new FinancialTransactionEventArgs(genTransactionID(), (AuthAmount + AuthFee), FinancialResult.RES_APPROVED, null, TransactionType.Token, CardType.Loyalty, false));
                        }
                        #endregion
                    }
                    else
                    {
                        logger.Warn(e, "Authorizing Token failed - Kiosk offline, credit cards not eligible for offline processing");
                        // request is still null when the token check failed, and in that case
                        // nothing is cancelled.
                        if (request != null)
                            cancelTokenTransaction(request.tranId);
                        onCardAuthorizationCompleteCompleted(new FinancialTransactionEventArgs(genTransactionID(), (AuthAmount + AuthFee), FinancialResult.RES_DECLINED, null, TransactionType.Token, CardType.Loyalty, false));
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Completes the sale after an authorization. With an online auth it starts a background
        /// thread that batches the amount plus additionalCharges (converted from dollars) and
        /// returns at once. With an offline auth it stores the sale for replay. It returns false
        /// only for a zero amount.
        /// </summary>
        public bool creditFinalizePayment(SalesTransaction items, double additionalCharges)
        {
            int amount;
            if (SaleAmount > 0)
            {
                // SaleAmount is used once and then zeroed, so a second call falls back to the
                // items' total.
                amount = SaleAmount;
                SaleAmount = 0;
            }
            else
                amount = items.SalesTotalCents;
            logger.Info("Finalize Payment invoked");
            if (amount == 0)
                return false;//some problem occurred during transaction - free vend or error
            // With an offline auth and offline use disallowed, nothing is sent or stored, no event
            // fires, and the method still returns true.
            if (_auth_was_online)
            {
                // The result arrives later through SaleCompleted from AttemptPayment, which also
                // checks Mode when the thread runs.
                System.Threading.Thread paythread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    AttemptPayment(amount + CurrencyUtilities.DollarsToCents(additionalCharges), items,true);
                }));

                paythread.IsBackground = true;
                paythread.Start();
            }
            else if (!_auth_was_online && OfflineTransactionsAllowed)
            {
                FinancialResult res;
                // Only a masked track with ';' followed by the loyalty prefix can be stored; every
                // other card is declined.
                if (masked.StartsWith(";639621") && OfflineTransactionsAllowed)
                {
                    #region Loyalty Card
                    res = FinancialResult.RES_OK;
                    // New ID for the stored sale; the ID in the offline authorization event is not
                    // reused.
                    swipeTransactionID = genTransactionID();
                    if (lastAuthType != TransactionType.Token)
                    {
                        // Swipes are stored with their encrypted track for runOfflineCardAuths,
                        // tokens for runOfflineTokenSales. CachedCard1 or cachedToken must still
                        // be set, so no Mode change may come before this call.
                        Storage.StoreOfflineAuth(amount + CurrencyUtilities.DollarsToCents(additionalCharges), CachedCard1.CardData, CachedCard1.UnencryptedDataLen, CachedCard1.KeySerialNumber
                                                , OfflineTransactionTypes.Sale, CachedCard1.MaskedTrack2Data, swipeTransactionID);
                    }
                    else
                    {
                        Storage.StoreOfflineToken(amount + CurrencyUtilities.DollarsToCents(additionalCharges), cachedToken.Token, cachedToken.CardID, OfflineTransactionTypes.Sale, cachedToken.MaskedTrackData);
                    }
                    HasPendingOfflineTransactions = true;
                    #endregion

                }
                else
                {
                    #region Credit-Non Loyalty
                    // Non-loyalty cards cannot be sold offline; SaleCompleted reports the decline.
                    res = FinancialResult.RES_DECLINED;
                    #endregion
                }
                // Reported with the online flag false and the amount before additionalCharges.
                onSaleCompleted(new FinancialTransactionEventArgs(swipeTransactionID, amount, res, items, TransactionType.Credit, CardType.NA, false));
            }
            return true;
        }

        /// <summary>
        /// Replays stored offline card payments. Each gets its own ID, starting at transID and
        /// counting up, and the next unused ID is returned for the following stage. An auth reply
        /// of code 2 is followed by a batch with the same ID. A batch reply of code 1 removes the
        /// stored auth; a batch that throws moves it to a pending sale.
        /// </summary>
        private long runOfflineCardAuths(long transID)
        {
            // Only stored sales are read here; LoyaltyRefill auths are left for
            // runOfflineLoyaltyRefills.
            List<PendingAuth> pendingAuths = Storage.GetPendingAuths(OfflineTransactionTypes.Sale);
            if (pendingAuths != null && pendingAuths.Count() > 0)
            {
                logger.Info("Running Offline Transactions, Attempting to send {0} Pending Transactions", pendingAuths.Count());
                //Build auth packets

                foreach (PendingAuth auth in pendingAuths)
                {
                    try
                    {
                        //Send Auth Packet By Itself

                        authEncryptedRequest authRequest = new authEncryptedRequest(
                             username
                            ,password
                            ,devSerial
                            ,transID
                            ,auth.Amount
                            ,reader.ReaderType
                            ,auth.DataLen
                            ,auth.cardData
                            ,auth.KSN
                            ,ENTRY_TYPE
                            , "offline=true");
                        // Called directly, without the timeout wrapper, and with "offline=true"
                        // where a live authorization sends "offline=false".
                        authEncryptedResponse response = ePortConnect.authEncrypted(authRequest);
                        if (response.@return.returnCode == 2)
                        {
                            //We may only auth one batch per terminal, so send the batch it pairs with
                            batchRequest batRequest = new batchRequest(username, password, devSerial, transID, auth.Amount, ENTRY_TYPE, "", "");
                            try
                            {
                                batchResponse batResponse = ePortConnect.batch(batRequest);
                                onSuccessfulNetworkComm();
                                // A batch reply other than 1 keeps the auth stored, so the next
                                // run authorizes it again under a new ID.
                                if (batResponse.@return.returnCode == 1)
                                {
                                    logger.Info("Completed offline Auth ID:{0} for {1:C},  USAT response {2}({3}) : {4}", auth.ID, CurrencyUtilities.CentsToDollars(auth.Amount), response.@return.returnCode, ((FinancialResult)response.@return.returnCode).ToString(), response.@return.returnMessage);
                                    Storage.CompleteOfflineAuth(auth.ID);
                                }
                                else
                                {
                                    HasPendingOfflineTransactions = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                HasPendingOfflineTransactions = true;
                                if (ExceptionIsCommError(ex) && _online) onNetworkFailure();
                                // If the batch call throws, the pair is stored as a pending sale,
                                // so runOfflineSales settles it by ID later, and the pending auth
                                // is completed so it is not authorised again.
                                Storage.StoreOfflineSale(transID, auth.Amount, auth.MaskedData);
                                Storage.CompleteOfflineAuth(auth.ID);
                                HasPendingOfflineTransactions = true;
                            }
                        }
                        else
                        {
                            // A declined replay is only logged. The auth stays stored, and this
                            // path does not set the pending flag.
                            logger.Info("Failure to Auth previous sale from: {0} for {1:C}, USAT response; {2}({3})", auth.ID, CurrencyUtilities.CentsToDollars(auth.Amount), response.@return.returnCode.ToString(), ((FinancialResult)response.@return.returnCode).ToString());
                        }

                    }
                    catch (Exception ex)
                    {
                        HasPendingOfflineTransactions = true;
                        if (ExceptionIsCommError(ex) && _online) onNetworkFailure();
                        logger.Error(ex, "Failure to complete delayed auth with USAT");

                    }
                    // Every stored item takes an ID, whether it succeeded or not, so IDs within
                    // one run never repeat.
                    transID++;
                }
            }
            return transID;
        }
        private long runOfflineTokenSales(long transID)
        {
            // Stored token sales. Both the auth and its batch are signed with the file credentials
            // and serial.
            List<PendingToken> pendingTokenSales = Storage.GetPendingTokens(OfflineTransactionTypes.Sale);
            foreach (PendingToken tok in pendingTokenSales)
            {
                try
                {
                    //Send Auth Packet By Itself
                    USATCredentials usatcreds = USATExtensions.LoadFromFile(new USATCredentials());
                    string userData = string.Format("{0}|{1}", tok.cardID, tok.Token);
                    authPlainRequest tokenRequest = new authPlainRequest(
                        usatcreds.Username , usatcreds.Password , usatcreds.Serial
                        , transID, tok.Amount, userData, "K"
                        , "offline=true");

                    authPlainResponse response = ePortConnect.authPlain(tokenRequest);
                    if (response.@return.returnCode == 2)
                    {
                        //We may only auth one batch per terminal, so send the batch it pairs with
                        batchRequest batRequest = new batchRequest(usatcreds.Username, usatcreds.Password, usatcreds.Serial, transID, tok.Amount, ENTRY_TYPE, "", "");
                        try
                        {
                            batchResponse batResponse = ePortConnect.batch(batRequest);
                            onSuccessfulNetworkComm();
                            if (batResponse.@return.returnCode == 1)
                            {
                                logger.Info("Completed offline Token Auth ID:{0} for {1:C},  USAT response {2}({3}) : {4}", tok.ID, CurrencyUtilities.CentsToDollars(tok.Amount), response.@return.returnCode, ((FinancialResult)response.@return.returnCode).ToString(), response.@return.returnMessage);
                                Storage.CompleteOfflineTokenAuth(tok.ID);
                            }
                            else
                            {
                                HasPendingOfflineTransactions = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            HasPendingOfflineTransactions = true;
                            if (ExceptionIsCommError(ex) && _online) onNetworkFailure();
                            // As for card auths: stored as a pending sale with the token's
                            // masked value, and the pending token auth is completed.
                            Storage.StoreOfflineSale(transID, tok.Amount, tok.MaskedData);
                            Storage.CompleteOfflineTokenAuth(tok.ID);
                            HasPendingOfflineTransactions = true;
                        }
                    }
                    else
                    {
                        logger.Info("Failure to Auth previous sale from: {0} for {1:C}, USAT response; {2}({3})", tok.ID, CurrencyUtilities.CentsToDollars(tok.Amount), response.@return.returnCode.ToString(), ((FinancialResult)response.@return.returnCode).ToString());
                    }

                }
                catch (Exception ex)
                {
                    HasPendingOfflineTransactions = true;
                    if (ExceptionIsCommError(ex) && _online) onNetworkFailure();
                    logger.Error(ex, "Failure to complete delayed auth with USAT");
                }
                // Advances once per item, as in the card stage.
                transID++;
            }
            return transID;
        }
        private long runOfflineSales(long transID)
        {
            // Sales are batched under their own stored IDs, so this stage uses none of transID and
            // returns it unchanged. It runs after both auth stages, so any sales they stored as
            // pending are read here if Storage returns them.
            List<PendingSale> sales = Storage.GetPendingSales();
            if (sales != null && sales.Count() > 0)
            {
                logger.Info("Running Pending Sales, Attempting to send {0} Pending Sales", sales.Count());
                foreach (PendingSale sale in sales)
                {
                    try
                    {
                        batchRequest request = new batchRequest(username, password, devSerial, sale.TransactionID, sale.Amount, ENTRY_TYPE, "", "");

                        batchResponse response = ePortConnect.batch(request);
                        onSuccessfulNetworkComm();
                        // Code 1 completes the sale; any other reply keeps it stored for the next
                        // run.
                        if (response.@return.returnCode == 1)
                        {
                            logger.Info("Completed offline Auth TID:{0} for {1:C} - USAT response {2}({3}) : {4}", sale.TransactionID, CurrencyUtilities.CentsToDollars(sale.Amount), response.@return.returnCode, ((FinancialResult)response.@return.returnCode).ToString(), response.@return.returnMessage);
                            Storage.CompleteOfflineSale(sale.TransactionID);
                        }
                        else
                        {
                            HasPendingOfflineTransactions = true;
                            logger.Info("Failure to Auth offline sale TID:{0} for {1:C}, USAT response; {2}{3} : {4}", sale.TransactionID, CurrencyUtilities.CentsToDollars(sale.Amount), response.@return.returnCode, ((FinancialResult)response.@return.returnCode).ToString(), response.@return.returnMessage);
                        }
                    }
                    catch (Exception ex)
                    {
                        HasPendingOfflineTransactions = true;
                        if (ExceptionIsCommError(ex) && _online) onNetworkFailure();
                        logger.Error(ex, "Failure to Auth offline sale TID:{0} for {1:C}", sale.TransactionID, CurrencyUtilities.CentsToDollars(sale.Amount));
                    }

                }
            }
            else
            {
                logger.Info("No Offline Sales pending processing");
            }
            return transID;
        }
        /// <summary>
        /// Replays stored cash refills of swiped loyalty cards. Each stored swipe is looked up
        /// again to get its card and consumer IDs, then refilled under the next transID. Reply code
        /// 2 completes it. A card that no longer comes back as Loyalty is skipped, stays stored,
        /// and still takes an ID.
        /// </summary>
        public long runOfflineLoyaltyRefills(long transID)
        {
            List<PendingAuth> pendingRefills = Storage.GetPendingAuths(OfflineTransactionTypes.LoyaltyRefill);
            if (pendingRefills != null && pendingRefills.Count() > 0)
            {
                logger.Info("Running Pending Refills, Attempting to send {0} Pending Refills", pendingRefills.Count());
                foreach (PendingAuth load in pendingRefills)
                {
                    try
                    {
                        //Get card info from USAT
                        CardSwipeData card = new CardSwipeData(load.cardData, load.KSN, load.DataLen, transID, CardType.Loyalty, load.MaskedData);
                        // getConsumerInfo raises the lookup events and resets _callAuth, just as
                        // it does for a live swipe.
                        CardInfo cdInfo = getConsumerInfo(card);
                        //if for some reason this isn't a loyalty card...
                        if (cdInfo.Type == CardType.Loyalty)
                        {
                            replenishCashRequest request = new replenishCashRequest(username, password, devSerial, transID, load.Amount, cdInfo.CardID, cdInfo.ConsumerID, string.Empty);
                            replenishCashResponse response = ePortConnect.replenishCash(request);
                            onSuccessfulNetworkComm();
                            // Refills complete on code 2, while batches complete on code 1.
                            if (response.@return.returnCode == 2)
                            {
                                Storage.CompleteOfflineAuth(load.ID);
                                logger.Info("Completed offline loyalty refill {0} for {1:C} USAT response; {2}({3})", load.Timestamp, CurrencyUtilities.CentsToDollars(load.Amount), response.@return.returnCode, ((FinancialResult)response.@return.returnCode).ToString());
                            }
                            else
                            {
                                HasPendingOfflineTransactions = true;
                                logger.Info("Failure to auth previous loyalty refill from: {0} for {1:C} - USAT response; {2}({3})", load.Timestamp, CurrencyUtilities.CentsToDollars(load.Amount), response.@return.returnCode, ((FinancialResult)response.@return.returnCode).ToString());

                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        HasPendingOfflineTransactions = true;

                        if (ExceptionIsCommError(ex) && _online) onNetworkFailure();
                        logger.Error(ex, "Error completing Offline Refill");
                    }
                    transID++;
                }
            }
            else
            {
                logger.Info("No Offline Refills pending processing");
            }
            return transID;
        }

        /// <summary>
        /// Token version of runOfflineLoyaltyRefills. A lookup that returns null skips the item,
        /// and its continue also skips advancing transID. The card ID is parsed as int
        /// here, and a value past int range throws into the catch below.
        /// </summary>
        public long runOfflineLoyaltyTokenRefills(long transID)
        {
            List<PendingToken> pendingTokenRefills = Storage.GetPendingTokens(OfflineTransactionTypes.LoyaltyRefill);
            if (pendingTokenRefills != null && pendingTokenRefills.Count() > 0)
            {
                logger.Info("Running Pending Refills, Attempting to send {0} Pending Refills", pendingTokenRefills.Count());
                foreach (PendingToken load in pendingTokenRefills)
                {
                    try
                    {
                        //Get token info
                        TokenData token = new TokenData();
                        token.CardID = load.cardID;
                        token.Token = load.Token;
                        // fireEvents false keeps a successful lookup quiet, but a communication
                        // error still raises CardInfoAcquired with the placeholder info.
                        CardInfo cdInfo = getTokenData(token,false);
                        //if for some reason this isn't a loyalty card...
                        if (cdInfo == null)
                            continue;
                        USATCredentials usatcreds = USATExtensions.LoadFromFile(new USATCredentials());

                        replenishCashRequest request = new replenishCashRequest(usatcreds.Username, usatcreds.Password, usatcreds.Serial, transID, load.Amount, int.Parse(load.cardID), cdInfo.ConsumerID, string.Empty);
                        replenishCashResponse response = ePortConnect.replenishCash(request);
                        onSuccessfulNetworkComm();
                        // Completion needs code 2, as for card refills; any other code keeps the
                        // refill stored.
                        if (response.@return.returnCode == 2)
                        {
                            Storage.CompleteOfflineTokenAuth(load.ID);
                            logger.Info("Completed offline loyalty refill {0} for {1:C} - USAT Response: {2}({3})", load.Timestamp, CurrencyUtilities.CentsToDollars(load.Amount), response.@return.returnCode, ((FinancialResult)response.@return.returnCode).ToString());
                        }
                        else
                        {
                            HasPendingOfflineTransactions = true;
                            logger.Info("Failure to auth previous loyalty refill from: {0} for {1:C} - USAT response; {2}({3})", load.Timestamp, CurrencyUtilities.CentsToDollars(load.Amount), response.@return.returnCode, ((FinancialResult)response.@return.returnCode).ToString());

                        }

                    }
                    catch (Exception ex)
                    {
                        HasPendingOfflineTransactions = true;

                        if (ExceptionIsCommError(ex) && _online) onNetworkFailure();
                        logger.Error(ex, "Error completing Offline Refill");
                    }
                    transID++;
                }
            }
            else
            {
                logger.Info("No Offline Refills pending processing");
            }
            return transID;
        }
        /// <summary>
        /// Runs the offline transactions.  Returns true if all transactions are processed, false if
        /// there are still items in the queue.
        /// </summary>
        /// <returns></returns>
        public bool RunOfflineTransactions()
        {
            // Cleared first, so only failures during this run can set it again.
            HasPendingOfflineTransactions = false;
            try
            {
                OfflineTransactionsInProgress = true;
                // The starting ID comes from the clock and swipeTransactionID. The IDs this run
                // uses are not written back to swipeTransactionID.
                long transId = genTransactionID();
                onOfflineProcessingStarted(new EventArgs());
                #region Card Auths
                // The auth stages come first, so the sales stage after them can send sales they
                // stored as pending. Each stage returns the next unused ID.
                transId = runOfflineCardAuths(transId);
                #endregion

                #region Token Sales
                transId = runOfflineTokenSales(transId);
                #endregion

                #region Sales
                transId = runOfflineSales(transId);
                #endregion

                #region Card Reloads
                transId = runOfflineLoyaltyRefills(transId);
                #endregion

                #region Token Reloads
                transId = runOfflineLoyaltyTokenRefills(transId);
                #endregion


            }
            finally
            {
                // Runs even when a stage throws. The exception skips the later stages and still
                // reaches the caller after this block.
                OfflineTransactionsInProgress = false;
                onOfflineProcessingFinished(new EventArgs());
            }
            return !HasPendingOfflineTransactions;
        }

        protected virtual void onOfflineProcessingStarted(EventArgs e)
        {
            TransactionProcessingStarted?.Invoke(this, e);
        }
        protected virtual void onOfflineProcessingFinished(EventArgs e)
        {
            TransactionProcessingFinished?.Invoke(this, e);
        }
        #endregion



    }
}
