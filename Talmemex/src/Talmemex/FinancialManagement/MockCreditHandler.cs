using System;
using Talmemex.Devices.Readers;
using SeltaDor;
using NLog;
using NLog.Targets;
using System.Security.Cryptography;
using MagstripeReader = Talmemex.Devices.Readers.MagStripeReader;

namespace Talmemex.FinancialManagement
{
    /// <summary>
    /// Mock object that simulates credit based transactions for magstripe cards, approving every request.
    /// </summary>
    public class MockCreditHandler : iFinancialManager, iOfflineOperation
    {
        /// <summary>
        /// Holds the last issued transaction ID; genTransactionID reads it to keep the next ID
        /// strictly increasing.
        /// </summary>
        private long swipeTransactionID=  0;

        private MagstripeReader.iMagstripeReader reader;

        public event System.EventHandler<CardScannedEventArgs> ExpectedCardScanned;
        public event System.EventHandler<System.EventArgs> CardScanned;
        public event System.EventHandler<CardScannedEventArgs> UnexpectedCardScanned;
        public event System.EventHandler<CardDataEventArgs> CardInfoAcquired;
        public event System.EventHandler<FinancialTransactionEventArgs> SaleCompleted;
        public event System.EventHandler<FinancialTransactionEventArgs> RefillCompleted;
        public event System.EventHandler<FinancialTransactionEventArgs> CardAuthorizationComplete;
        public event System.EventHandler<ReplenishReadyEventArgs> ReplenishReady;
        public event System.EventHandler<SeltaDor.BillValidatorEventArgs> BillInserted;
        public event System.EventHandler<SeltaDor.BillValidatorEventArgs> BillEscrowed;
        public event System.EventHandler<SeltaDor.ValidatorStateEventArgs> ValidatorStateChanged;
        public event System.EventHandler<PaymentProccessingErrorEventArgs> PaymentProcessingError;
        public event System.EventHandler<System.EventArgs> PaymentNetworkRequestStarted;
        public event System.EventHandler<OfflineAuthEventArgs> OfflineAuth;
        public event System.EventHandler<System.EventArgs> TransactionProcessingStarted;
        public event System.EventHandler<System.EventArgs> TransactionProcessingFinished;
        public event EventHandler<EventArgs> NetworkFailure;
        public event EventHandler<EventArgs> SuccessfulNetworkComm;
        public event System.EventHandler<System.EventArgs> RegisterTokenReady;
        public event System.EventHandler<System.EventArgs> ImproperTokenPaymentMethod;
        /// <summary>
        /// Always false, and writes are ignored, because this handler never queues offline work.
        /// </summary>
        public bool OfflineTransactionsInProgress { get { return false; } set { } } 
        private static Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Always reports online, so every CardInfo and event built here is marked as online.
        /// </summary>
        public bool isOnline { get { return true; } set { } } 

        public global::FinancialManagement.iFinancialTransactionStorage Storage { get; set; }

        /// <summary>
        /// Gets the amount inserted into the validator
        /// </summary>
        public int ValidatorAmount { get; private set; }

        private SeltaDor.iVEServiceManager accessLayer { get; set; }
        private MagstripeReader.CardSwipeData CachedCard1 
        {
            get { return _cardata1; }
            set
            {
                _cardata1 = value;
            }
        }
        private LoyaltyCard MoreCard { get; set; }
        private Talmemex.Devices.Readers.MagStripeReader.CardSwipeData _cardata1;
        private OperationMode _mode;
        public OperationMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                // Changing the mode drops the cached swipe and the loyalty card, so data from one
                // mode is never reused in another.
                CachedCard1 = null;
                MoreCard = null;
                _mode = value;
            }
        }
        private int _authamount;
        public int AuthAmount
        {
            get { return _authamount; }
            set
            {
                
                _authamount = value;
            }
        }

        public int AuthFee { get; set; }

        /// <summary>
        /// Constructor, takes an implementation of the iMagstripeReader and iBillValidator objects
        /// </summary>
        /// <param name="reader">Interface pointer to the MSR</param>
        /// <param name="validator">Interface pointer to the bill validator</param>
        public MockCreditHandler(MagstripeReader.iMagstripeReader reader, SeltaDor.iBillValidator validator, global::FinancialManagement.iFinancialTransactionStorage transactionStorage)
        {
            this.reader = reader;
            // Subscribed for the life of this object; there is no matching unsubscribe here.
            reader.MagstripeScanned += new System.EventHandler<Talmemex.Devices.Readers.MagStripeReader.MagStripeReaderEventArgs>(Reader_MagstripeScanned);
            Storage = transactionStorage;
            // Assigned through the property so that the bill event handlers are attached.
            Validator = validator;
            
        }
        public void ConsumeValidatorCash()
        {
            // Called after a cash refill is reported, so the same bills are not counted twice in a
            // later refill.
            ValidatorAmount = 0;
        }

        private SeltaDor.iBillValidator _validator;
        /// <summary>
        /// Interface pointer that gives access to the bill validator object
        /// </summary>
        public SeltaDor.iBillValidator Validator
        {
            private get { return _validator; }
            set
            {
                // Assigning a second validator does not detach handlers from the first one, so
                // both keep raising events into this object.
                _validator = value;
                if(_validator != null)
                {
                    _validator.BillInserted += new System.EventHandler<SeltaDor.BillValidatorEventArgs>(_validator_BillInserted);
                    _validator.BillEscrowed += new System.EventHandler<SeltaDor.BillValidatorEventArgs>(_validator_BillEscrowed);
                }
            }
        }
        /// <summary>
        /// Throws if no validator was assigned, because Validator is read without a null check.
        /// </summary>
        public int EscrowAmount { get { return Validator.EscrowValue; } }                                                    

        public bool OfflineTransactionsAllowed { get; set; }

        private void _validator_BillEscrowed(object sender, SeltaDor.BillValidatorEventArgs e)
        {
            onBillEscrowed(e);
        }

        private void _validator_BillInserted(object sender, SeltaDor.BillValidatorEventArgs e)
        {
            // Only stacked bills add to the running total; escrowed bills are reported but not
            // counted until they are inserted.
            ValidatorAmount += e.Amount;
            onBillInserted(e);
        }

        private long genTransactionID()
        {
            // Whole seconds since 1970 in UTC; for example 1,700,000,000.4 seconds gives the ID
            // 1,700,000,000.
            long id = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

            // Make sure they are never the same
            long temp = this.swipeTransactionID;
            // Two IDs issued within the same second would collide, so the last ID plus one is used
            // instead; for example last 1000 and now 1000 gives 1001.
            if(temp >= id)
            {
                temp += 1;
                id = temp;
            }

            return id;
        }
        private void Reader_MagstripeScanned(object sender, Talmemex.Devices.Readers.MagStripeReader.MagStripeReaderEventArgs e)
        {
            onCardScanned(new System.EventArgs());
            logger.Info("Card scanned Data={0}", e.Data.MaskedTrack2Data);

            // Throws if the masked track data is shorter than 7 characters, from the Substring
            // calls in getConsumerInfo.
            CardInfo data = getConsumerInfo(e.Data);
            CardScannedEventArgs args = new CardScannedEventArgs(e.Data, data.Type);
            onExpectedCardScanned(args);

            onCardInfoAcquired(new CardDataEventArgs(data, data.WasOnline));
            // The cache is overwritten on every swipe, unlike setCachedData, which only fills an
            // empty cache.
            CachedCard1 = e.Data;
            // A new ID is issued before the authorization event so that the later sale or refill
            // reuses this swipe's ID.
            this.swipeTransactionID = this.genTransactionID();

            // Always approved, for AuthAmount plus AuthFee in cents, whatever card was read.
            FinancialTransactionEventArgs swipeResultArgs = new FinancialTransactionEventArgs(this.swipeTransactionID, AuthAmount + AuthFee, FinancialResult.RES_APPROVED, null, TransactionType.Credit, MagstripeReader.CardType.CREDIT_DEBIT, true);
            onCardAuthorizationCompleteCompleted(swipeResultArgs);

        }
        public bool DisableValidator()
        {
            return true;
        }
        public bool EnableValidator()
        {
            return true;
        }

        private bool AuthorizeCredit(int amount, string t2Data, int decryptedLen, string ksn, CardInfo card, bool isLoyaltyCard,bool firstTry = true)
        {
            // The format placeholders get no arguments, so the message is logged with the
            // placeholders as they stand.
            logger.Info("Mock Authorized Credit ID:{0} for {1:C}, Successful!");
            return true;
            
        }

        /// <summary>
        /// Mock payment attempt, only logs the requested amount.
        /// </summary>
        public void AttemptPayment(int amount, string t2Data, int decryptedLen, string ksn, SalesTransaction list, bool firstTry = true)
        {
            logger.Info("Attempting Payment Start - Amount = {0:C}", amount);
            
        }
        private CardInfo getConsumerInfo(Talmemex.Devices.Readers.MagStripeReader.CardSwipeData data)
        {
            logger.Info("Attempt GetConsumerInfo");
            string CardMaskedF6 = string.Empty, CardMaskedL4 = string.Empty;

            // Skips the first character of the masked track 2 data; index 1 to 6 gives the first
            // six digits.
            CardMaskedF6= data.MaskedTrack2Data.Substring(1, 6);
            // The last four characters of the masked data are taken as the last four digits.
            CardMaskedL4 = data.MaskedTrack2Data.Substring(data.MaskedTrack2Data.Length - 4, 4);
            return new CardInfo(0,0, string.Empty, string.Empty, 0, string.Empty, MagstripeReader.CardType.CREDIT_DEBIT,CardMaskedF6, CardMaskedL4,  isOnline);
        }
        public void setLoyaltyCard(LoyaltyCard card)
        {
            MoreCard = card;
        }

        public void AddCredit(int Amount)
        {
            AddCredit(Amount, true);
        }

        /// <summary>
        /// Overload carrying a retry flag, reports the refill as approved.
        /// </summary>
        private void AddCredit(int Amount, bool firstTry)
        {            
            // Reuses the ID from the last swipe or cash refill; before any of those it is 0.
            FinancialTransactionEventArgs swipeResultArgs = new FinancialTransactionEventArgs(this.swipeTransactionID, Amount, FinancialResult.RES_APPROVED, null, TransactionType.Credit, MagstripeReader.CardType.UNKNOWN, true);

            onRefillCompleted(swipeResultArgs);                
            
        }
        /// <summary>
        /// Public interface to allow the UI to add cash credit to the users account, it also gets the items being sold.
        /// </summary>
        /// <param name="cash">The Amount of cash to add</param>
        /// <param name="items">The list of items being sold for this transaction</param>
        public FinancialResult AddCreditCash(int cash, SalesTransaction items)
        {
            logger.Debug("Add Credit Cash {0:C}", cash);
            // Throws if items is null, and this timestamp is local time, while the ID below is
            // based on UTC.
            items.SaleTime= DateTime.Now;

            
            /*
             * Since the transaction was done in cash we give the time in UTC as the transaction ID
             * */

            swipeTransactionID = genTransactionID();
            // The refill event is raised before the validator total is cleared, so handlers can
            // still read ValidatorAmount.
            onRefillCompleted(new FinancialTransactionEventArgs(swipeTransactionID, cash, FinancialResult.RES_APPROVED, items, TransactionType.Cash, MagstripeReader.CardType.UNKNOWN, true));
            ConsumeValidatorCash();
            

            logger.Debug("Finishing call to Add Credit Cash, Result: {0} : {1}", FinancialResult.RES_APPROVED, "MOCK APPROVAL");
            return FinancialResult.RES_APPROVED;
        }

        public bool AcceptBill()
        {
            // Passes straight through to the validator and throws if none was assigned.
            return Validator.AcceptBill();
        }

        public bool RejectBill()
        {
            return Validator.RejectBill();
        }

        public bool setCachedData(MagstripeReader.CardSwipeData data)
        {
            // Only fills an empty cache, and returns false without overwriting an existing swipe.
            if(CachedCard1 == null)
            {
                CachedCard1 = data;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Event Dispatch method for sending the ReplenishReady Event
        /// </summary>
        /// <param name="e">Event arguments containing the type of Replenish, either Card or Funds will be sent according to the Type of Swipe</param>
        protected virtual void onReplenishReady(ReplenishReadyEventArgs e)
        {
            if (ReplenishReady != null)
                ReplenishReady(this, e);
        }
        /// <summary>
        /// Event Dispatch method for sending the ExpectedCardScanned Event
        /// </summary>
        /// <param name="e">Event arguments containing the card data and the card type</param>
        protected virtual void onExpectedCardScanned(CardScannedEventArgs e)
        {
            if (ExpectedCardScanned != null)
                ExpectedCardScanned(this, e);
        }
        protected virtual void onCardScanned(System.EventArgs e)
        {
            if (CardScanned != null)
                CardScanned(this, e);
        }

        protected virtual void onNetworkFailure()
        {
            if (NetworkFailure != null)
                NetworkFailure(this, new EventArgs());
        }
        protected virtual void onSuccessfulNetworkComm()
        {
            if (SuccessfulNetworkComm != null)
                SuccessfulNetworkComm(this, new EventArgs());
        }

        /// <summary>
        /// Event Dispatch method for sending the SaleCompleted Event
        /// </summary>
        /// <param name="e">Event arguments containing the transaction result</param>
        protected virtual void onSaleCompleted(FinancialTransactionEventArgs e)
        {
            // Throws when PurchasedItems is null; this class only calls it with a non-null item
            // list.
            e.PurchasedItems.SaleTime = DateTime.Now;
            if (SaleCompleted != null)  
                SaleCompleted(this, e);
        }
        /// <summary>
        /// Event Dispatch method for sending the CardAuthorizationComplete Event
        /// </summary>
        /// <param name="e">Event arguments containing the transaction result</param>
        protected virtual void onCardAuthorizationCompleteCompleted(FinancialTransactionEventArgs e)
        {
            if (CardAuthorizationComplete != null)
                CardAuthorizationComplete(this, e);
        }
        /// <summary>
        /// Event Dispatch method for sending the RefillCompleted Event
        /// </summary> 
        /// <param name="e">Event arguments containing the transaction result</param>
        protected virtual void onRefillCompleted(FinancialTransactionEventArgs e)
        {
            if (RefillCompleted != null)
                RefillCompleted(this, e);
        }
        /// <summary>
        /// Event Dispatch method to send a bill inserted event.
        /// </summary>
        /// <param name="e">SeltaDor.BillValidator EventArgs object</param>
        protected virtual void onBillInserted(SeltaDor.BillValidatorEventArgs e)
        {
            if (BillInserted != null)
                BillInserted(this, e);
        }

        /// <summary>
        /// Event dispatch definition
        /// </summary>
        protected virtual void onBillEscrowed(SeltaDor.BillValidatorEventArgs e)
        {
            if (BillEscrowed != null)
                BillEscrowed(this, e);
        }
        /// <summary>
        /// Event dispatch method to send a financial processing event start.
        /// </summary>
        /// <param name="e">EventArgs.Empty</param>
        protected virtual void onPaymentNetworkRequestStarted(System.EventArgs e)
        {
            if(PaymentNetworkRequestStarted != null)
                PaymentNetworkRequestStarted(this, e);
        }
        /// <summary>
        /// Event dispatch method to send the offline authorization result
        /// </summary>
        /// <param name="e">Custom event argument class</param>
        protected virtual void onOfflineAuth(OfflineAuthEventArgs e)
        {
            if (OfflineAuth != null)
                OfflineAuth(this, e);
        }
        /// <summary>
        /// Method to send the error if the system times out during payment bill processing or other unforseen communication error.
        /// </summary>
        protected virtual void onPaymentProcessingError(PaymentProccessingErrorEventArgs e)
        {
            if (this.PaymentProcessingError != null)
                PaymentProcessingError(this, e);
        }

        /// <summary>
        /// Event dispatch method to send the Account info for a swiped card
        /// </summary>
        protected virtual void onCardInfoAcquired(CardDataEventArgs e)
        {
            if (CardInfoAcquired != null)
                CardInfoAcquired(this, e);
        }
        protected virtual void onUnexpectedCardScanned(CardScannedEventArgs e)
        {
            if (UnexpectedCardScanned != null)
                UnexpectedCardScanned(this, e);
        }

        public int MaxOfflineSpending { get; set; }

        public bool HasPendingOfflineTransactions
        {
            get { return false; } set { }
        }
        /// <summary>
        /// Method to report the payment card transaction as completed for the given items.
        /// </summary>
        /// <param name="items">The items being sold</param>
        /// <returns>Always true</returns>
        public  bool creditFinalizePayment(SalesTransaction items, double additionalCharges)
        {
            // The amount is taken from the item totals in cents; additionalCharges is not added to
            // it.
            int approvedAmount = items.SalesTotalCents;
            logger.Info("Finalize Payment invoked");
            // Reports RES_OK rather than RES_APPROVED and reuses the ID from the last swipe.
            onSaleCompleted(new FinancialTransactionEventArgs(swipeTransactionID, approvedAmount, FinancialResult.RES_OK, items, TransactionType.Credit, MagstripeReader.CardType.CREDIT_DEBIT, true));
            return true;
        }

        public bool RunOfflineTransactions()
        {
            return true;
        }


        protected virtual void onOfflineProcessingStarted(EventArgs e)
        {
            if (TransactionProcessingStarted != null)
                TransactionProcessingStarted(this, e);
        }
        protected virtual void onOfflineProcessingFinished(EventArgs e)
        {
            if (TransactionProcessingFinished != null)
                TransactionProcessingFinished(this, e);
        }

        public void UpdateTokenPassword()
        {
        }
    }
}
