using System;
using Talmemex.Devices.Readers;
using SeltaDor;
using NLog;
 
using MagstripeReader = Talmemex.Devices.Readers.MagStripeReader;

namespace Talmemex.FinancialManagement
{
    /// <summary>
    /// Object to represent a users loyalty card and consumer ID
    /// </summary>
    public class LoyaltyCard
    {
        /// <summary>
        /// Get the Consumer ID associated with the card
        /// </summary>
        public long ConsumerID { get; private set; }
        /// <summary>
        /// Get the raw Card ID from the magstripe
        /// </summary>
        public long CardID { get; private set; }
        /// <summary>
        /// Constructor, sets the fields based on parameters
        /// </summary>
        /// <param name="consumer">Consumer ID</param>
        /// <param name="card">Card ID</param>
        public LoyaltyCard(long consumer, long card)
        {
            // The consumer and card IDs are set once here and cannot change afterwards.
            ConsumerID = consumer;
            CardID = card;
        }
    }
}
