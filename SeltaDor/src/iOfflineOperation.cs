using System;

namespace SeltaDor
{
    /// <summary>
    /// An items that can transact with users during an offline (i.e. no internet) environment
    /// </summary>
    public interface iOfflineOperation
    {
        /// <summary>
        /// The item executed a transaction with a user but cannot complete it due to a networking problem
        /// </summary>
        event EventHandler<EventArgs> NetworkFailure;
        /// <summary>
        /// Networking exists fine again - there's an internet connection
        /// </summary>
        event EventHandler<EventArgs> SuccessfulNetworkComm;
        /// <summary>
        /// Transaction processing is started
        /// </summary>
        event EventHandler<EventArgs> TransactionProcessingStarted;
        /// <summary>
        /// Transaction processing is finished
        /// </summary>
        event EventHandler<EventArgs> TransactionProcessingFinished;
        /// <summary>
        /// The item has a working network connection - internet is on
        /// </summary>
        bool isOnline { get; set; }
        /// <summary>
        /// Transactions are allowed while the item has no working network connection
        /// </summary>
        bool OfflineTransactionsAllowed { get; set; }
        /// <summary>
        /// Attempt to process offline transactions; if an item implements this, it means that
        /// it suffered a failure due to being offline, such as a loyalty transaction, and will caputre this and
        /// retry it when asked based on implementation logic.
        /// </summary>
        bool RunOfflineTransactions();
        /// <summary>
        /// The maximum amount of money that can be spent during an ofline operation
        /// </summary>
        int MaxOfflineSpending { get; set; }
        /// <summary>
        /// True if item has has transactions that need to be processed when online (cached)
        /// </summary>
        bool HasPendingOfflineTransactions { get; set; }
        /// <summary>
        /// True if offline transaction processing is in progress and we should not kill the app.
        /// </summary>
        bool OfflineTransactionsInProgress { get; set; }
    }
}
