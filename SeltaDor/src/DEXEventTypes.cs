namespace SeltaDor
{
    /// <summary>
    /// Collection of DEX Event code names; make sure all uses of the strings use these constant values
    /// </summary>
    public class DEXEventTypes
    {
        /// <summary>
        /// Cash Collection event - sets zero point for cash sales accounting
        /// </summary>
        public const string CASH_COLLECTION = "CASH_COLLECTION";
        /// <summary>
        /// DEX Timer restart event
        /// </summary>
        public const string DEX_RESTART = "START";
        /// <summary>
        /// The stocking door has opened
        /// </summary>
        public const string DEX_DOOR_OPEN = "DOOR_OPEN";

        /// <summary>
        /// The stocking door has closed
        /// </summary>
        public const string DEX_DOOR_CLOSE = "DOOR_CLOSE";

        /// <summary>
        /// A DEX reading occurred
        /// </summary>
        public const string DEX_READING = "DEXED";
        /// <summary>
        /// The bill count codes follow the bill denomination in whole dollars.
        /// </summary>
        public const string DEX_BILL_ADDED_1 = "DEX_BILL_ADDED_1";
        public const string DEX_BILL_ADDED_5 = "DEX_BILL_ADDED_5";
        public const string DEX_BILL_ADDED_10 = "DEX_BILL_ADDED_10";
        public const string DEX_BILL_ADDED_20 = "DEX_BILL_ADDED_20";
        public const string DEX_BILL_ADDED_50 = "DEX_BILL_ADDED_50";
        /// <summary>
        /// Returns the five bill count codes, from lowest to highest denomination.
        /// </summary>
        public static string[] getBillCountTypes()
        {
            // A new array is built on each call, so callers can change it without altering the
            // shared codes.
            return new string[] { DEX_BILL_ADDED_1, DEX_BILL_ADDED_5, DEX_BILL_ADDED_10, DEX_BILL_ADDED_20, DEX_BILL_ADDED_50 };
        }
    }
}
