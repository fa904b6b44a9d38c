namespace SeltaDor
{
    /// <summary>
    /// Bill Validator State Event
    /// </summary>
    public class ValidatorStateEventArgs
    {
        /// <summary>
        /// Current State
        /// </summary>
        public ValidatorState State
        {
            // State is set only by the constructor.
            get;
            private set;
        }
        /// <summary>
        /// ctor for bill validator state event
        /// </summary>
        /// <param name="state"></param>
        public ValidatorStateEventArgs(byte state)
        {
            // The byte is cast without range checking; a value past AcceptorFailure (8) yields an
            // unnamed ValidatorState.
            State = (ValidatorState)state;
        }
    }
    /// <summary>
    /// Enumeration of possible bill validator states
    /// </summary>
    public enum ValidatorState : byte
    {
        /// <summary>
        /// Bill validator is offline (cable disconnected, etc).
        /// </summary>
        Offline,
        /// <summary>
        /// Bill validator is on and idling
        /// </summary>
        Idling,
        /// <summary>
        /// Bill validator is enabled to accept bills and has detected bill insertion
        /// </summary>
        Accepting,
        /// <summary>
        /// Bill validator is holding a bill to accept/reject
        /// </summary>
        Escrowed,
        /// <summary>
        /// Bills accepted and being stacked
        /// </summary>
        Stacking,
        /// <summary>
        /// Bill being returned to user
        /// </summary>
        Returning,
        /// <summary>
        /// Bill inside the bill validator is jammed
        /// </summary>
        BillJammed,
        /// <summary>
        /// The bill stacker is full; no more bills can be accepted
        /// </summary>
        StackerFull,
        /// <summary>
        /// The bill validator failed to read a bill (presumably bad read) and exited, refusing to accept more
        /// </summary>
        AcceptorFailure
    }
}
