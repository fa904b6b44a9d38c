using System;
using System.Linq;
using System.Timers;
using SeltaDor;
using System.ServiceModel;
using FinancialManagement.ePortConnect;
using Talmemex.Devices;
using Talmemex.Devices.Readers.MagStripeReader;
using NLog;

namespace Talmemex.FinancialManagement
{
    /// <summary>
    /// Result of a financial card payment method configuration
    /// </summary>
    public class TokenData
    {
        /// <summary>
        /// Token
        /// </summary>
        public string Token;
        /// <summary>
        /// CardID
        /// </summary>
        public string CardID;
        /// <summary>
        /// Consumer ID
        /// </summary>
        public string ConsumerID;
        /// <summary>
        /// Masked Track Data
        /// </summary>
        public string MaskedTrackData;
        /// <summary>
        /// Message as a result of the config operation
        /// </summary>
        public string Message;
        /// <summary>
        /// Result of the config operation
        /// </summary>
        public bool Success;

        /// <summary>
        /// Returns the string representation of a TokenData object with the MaskedTrackData contained in it.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Only the masked track data is printed, so logging a TokenData does not write the
            // token or card ID.
            return MaskedTrackData;
        }
    }
    /// <summary>
    /// Enumeration of financial operation modes
    /// </summary>
    public enum OperationMode
    {
        /// <summary>
        /// No financial action set
        /// </summary>
        IDLE = 0,
        /// <summary>
        /// Replenish mode set
        /// </summary>
        REPLENISH,
        /// <summary>
        /// Card information request mode
        /// </summary>
        INFO,
        /// <summary>
        /// Batch request mode
        /// </summary>
        BATCH,
        /// <summary>
        /// Authorization request mode
        /// </summary>
        AUTHORIZE,
        /// <summary>
        /// Set when no financial requests are being requested. Forces a reset of current financial state.
        /// </summary>
        RESET_STATE,
        /// <summary>
        /// Replenish the account with some cash
        /// </summary>
        REPLENISH_CASH,
        /// <summary>
        /// Request a token for a credit card swipe
        /// </summary>
        REGISTER_TOKEN,
        /// <summary>
        /// Replenish set to wait for cash inserting
        /// </summary>
        REPLENISH_WAIT,

    }
    /// <summary>
    /// Enumeration of replenish types
    /// </summary>
    public enum ReplenishType
    {
        /// <summary>
        /// Credit card replenish operation
        /// </summary>
        CREDIT,
        /// <summary>
        /// Cash replenish operation
        /// </summary>
        CASH
    }
    /// <summary>
    /// Enumeration of results of a payment operation
    /// </summary>
    public enum FinancialResult
    {
        //no action or sent credentials not authorized/not set
        RES_FAILED = 0,
        //funds removed from account successfully but the message was not dispensed
        RES_OK = 1,
        //card info request successful or all requested funds successfully removed from account and message was dispensed
        RES_APPROVED = 2,
        //sent credentials are of low privilege so cannot remove funds from account(card declined)
        RES_DECLINED = 3,
        //only some of the requested funds were removed from account
        RES_PARTIALLY_APPROVED = 4,
        //no action was taken: no funds were removed from account, no messages were dispensed
        RES_OK_NO_UPDATE = 5,
        /// <summary>
        /// Card data result values, left with no description of their own.
        /// </summary>
        RES_OK_UPLOAD_FILE = 6,
        /// <summary>
        /// Restricted debit card type
        /// </summary>
        RES_RESTRICTED_DEBIT_CARD_TYPE = 7,
        /// <summary>
        /// Restricted payment method
        /// </summary>
        RES_RESTRICTED_PAYMENT_METHOD = 8,
        /// <summary>
        /// Card failed cvv verification.
        /// </summary>
        RES_CVV_MISMATCH = 9,
        /// <summary>
        /// AVS mismatch results have no description of their own; 11 means both CVV and AVS failed.
        /// </summary>
        RES_AVS_MISMATCH = 10,
        RES_CVV_AND_AVS_MISMATCH = 11,
        /// <summary>
        /// Transaction skipped since EFT funds are locked for the card
        /// </summary>
        RES_SKIPPED_INSUFFICIENT_FUNDS = 56,
        /// <summary>
        /// Decline Transaction since the card and the server limits have been reached
        /// </summary>
        RES_DECLINED_OVER_MAX_ONLINE = 57,
        /// <summary>
        /// Card number did not pass LUHN Check
        /// </summary>
        RES_INVALID_CARD = 99,

    }
    /// <summary>
    /// Enumeration of possible errors during payment processing
    /// </summary>
    public enum PaymentProcessingError
    {
        /// <summary>
        /// A network failure occurred
        /// </summary>
		NETWORK_FAILURE = 0,
        /// <summary>
        /// A exception with the network occurred:
        /// socket connections timed out
        /// bad certification
        /// messaging errors
        /// </summary>
        REMOTE_EXCEPTION,
        /// <summary>
        /// Bad card data occurred, likely will result in failed operation
        /// </summary>
        BAD_CARD_DATA,
        /// <summary>
        /// Bad configuration for the card reader, no mag reader is connected
        /// </summary>
        READER_MISCONFIGURED
    }
    /// <summary>
    /// Explicit values, so the numbers stay fixed if members are reordered.
    /// </summary>
    public enum TransactionType
    {
        Cash = 0,
        Credit = 1,
        Coin = 2,
        Token = 3,
    }


    /// <summary>
    /// Kiosk payment front end covering card reads, the bill validator, sales, refills and offline
    /// authorizations.
    /// </summary>
    public interface iFinancialManager : iOfflineOperation
    {
        event EventHandler<CardScannedEventArgs> ExpectedCardScanned;

        event EventHandler<EventArgs> CardScanned;

        event EventHandler<CardScannedEventArgs> UnexpectedCardScanned;

        event EventHandler<CardDataEventArgs> CardInfoAcquired;

        event EventHandler<FinancialTransactionEventArgs> SaleCompleted;

        event EventHandler<FinancialTransactionEventArgs> RefillCompleted;

        event EventHandler<FinancialTransactionEventArgs> CardAuthorizationComplete;

        event EventHandler<BillValidatorEventArgs> BillInserted;

        event EventHandler<ReplenishReadyEventArgs> ReplenishReady;

        event EventHandler<BillValidatorEventArgs> BillEscrowed;

        event EventHandler<ValidatorStateEventArgs> ValidatorStateChanged;

        event EventHandler<PaymentProccessingErrorEventArgs> PaymentProcessingError;

        event EventHandler<EventArgs> PaymentNetworkRequestStarted;

        event EventHandler<OfflineAuthEventArgs> OfflineAuth;

        event EventHandler<EventArgs> RegisterTokenReady;

        event EventHandler<EventArgs> ImproperTokenPaymentMethod;

        /// <summary>
        /// Setting the mode selects how the next card swipe or bill is handled; RESET_STATE clears
        /// the current financial state.
        /// </summary>
        OperationMode Mode { get; set; }

        bool EnableValidator();

        bool DisableValidator();

        /// <summary>
        /// Amount to authorize on the next card authorization.
        /// </summary>
        int AuthAmount { get; set; }

        int AuthFee { get; set; }
        /// <summary>
        /// Returns the current amount of money present in the escrow of the bill acceptor.
        /// </summary>
        int EscrowAmount { get; }

        /// <summary>
        /// Adds the given amount to the customer's credit.
        /// </summary>
        void AddCredit(int Amount);

        bool setCachedData(CardSwipeData data);

        /// <summary>
        /// Charges the cached card for the sale items plus the additional charges.
        /// </summary>
        bool creditFinalizePayment(SalesTransaction items, double additionalCharges);

        /// <summary>
        /// Accepts or rejects the bill now held in escrow; EscrowAmount reports its value.
        /// </summary>
        bool AcceptBill();

        bool RejectBill();

        /// <summary>
        /// Credits inserted cash against the sale items and returns the payment result.
        /// </summary>
        FinancialResult AddCreditCash(int cash, SalesTransaction items);

        /// <summary>
        /// Attach loyalty card to payment method
        /// </summary>
        /// <param name="card">Loyalty card swipe</param>
        void setLoyaltyCard(LoyaltyCard card);

        /// <summary>
        /// Updates the stored password used for token payments.
        /// </summary>
        void UpdateTokenPassword();
    }
}
