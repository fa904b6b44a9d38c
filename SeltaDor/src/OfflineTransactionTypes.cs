namespace SeltaDor
{
    /// <summary>
    /// The different types of offline tranasctions
    /// </summary>
    public enum OfflineTransactionTypes
    {
        /// <summary>
        /// A Loyalty Refill - a loyalty account is granted funds
        /// </summary>
        LoyaltyRefill,
        /// <summary>
        /// A Sale
        /// </summary>
        Sale
    }
}
