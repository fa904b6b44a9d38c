/*
 * Declares the storage contract for payments held while offline. Store calls record sales, auths
 * and token charges with their amounts and masked card data. Query calls report outstanding totals
 * and pending lists. Complete calls settle each stored entry by its transaction ID or Guid.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using SeltaDor;
using System.ServiceModel;
using FinancialManagement.ePortConnect;
using System.Runtime.InteropServices;
using Talmemex.Devices;
using Talmemex.Devices.Readers.MagStripeReader;
using NLog;

namespace FinancialManagement
{
    public interface iFinancialTransactionStorage
    {
        void StoreOfflineSale(long transactionID, int amount, string maskedData);
        /// <summary>
        /// Unlike StoreOfflineToken, this call carries raw card data with its length and ksn, plus
        /// a temporary transaction ID.
        /// </summary>
        void StoreOfflineAuth(int amount, string cardData, int dataLen, string ksn, SeltaDor.OfflineTransactionTypes type, string maskedData, long tmpTransactionID);
        void StoreOfflineToken(int amount, string token, string cardID, SeltaDor.OfflineTransactionTypes type, string maskedData);
        int getOutstandingDebt(string maskedData);
        int getOutstandingIncome(string maskedData);
        List<PendingSale> GetPendingSales();
        bool TokenCardHasPendingTransactions(string cardID);
        List<PendingAuth> GetPendingAuths(SeltaDor.OfflineTransactionTypes type);
        List<PendingToken> GetPendingTokens(SeltaDor.OfflineTransactionTypes type);
        void CompleteOfflineSale(long transactionID);
        void CompleteOfflineTokenAuth(Guid ID);
        void CompleteOfflineAuth(Guid ID);
    }
}
