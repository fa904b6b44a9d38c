namespace SeltaDor
{
    /// <summary>
    /// Bill validator error event
    /// </summary>
    public class BillValidatorErrorEventArgs
    {
        /// <summary>
        /// error fromm the bill validator
        /// </summary>
        public string ErrorMessage
        {
            // The message is set only by the constructor and may be null if the caller passes
            // null.
            get;
            private set;
        }
        /// <summary>
        /// no default ctor
        /// </summary>
        private BillValidatorErrorEventArgs()
            : base()
        {

        }
        /// <summary>
        /// default ctor
        /// </summary>
        /// <param name="msg"></param>
        public BillValidatorErrorEventArgs(string msg)
            : base()
        {
            // The message is stored as given, with no trimming or null replacement.
            ErrorMessage = msg;
        }
    }
}
