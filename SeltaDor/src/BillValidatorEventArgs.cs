namespace SeltaDor
{
    /// <summary>
    /// Bill validator bill event
    /// </summary>
    public class BillValidatorEventArgs
    {
        /// <summary>
        /// value of the bill
        /// </summary>
        public int Amount
        {
            get;
            private set;
        }
        /// <summary>
        /// default ctor
        /// </summary>
        /// <param name="amount"></param>
        public BillValidatorEventArgs(int amount)
        {
            Amount = amount;
        }
    }
}
