using System;

namespace SeltaDor
{
    /// <summary>
    /// An electronic device that can validate/accept dollar bills.
    /// </summary>
    public interface iBillValidator
    {
        /// <summary>
        /// Occurs when a bill is accepted	
        /// </summary>
        event EventHandler<BillValidatorEventArgs> BillInserted;
        /// <summary>
        /// Occurs when a bill is inserted and is being held 
        /// </summary>
        event EventHandler<BillValidatorEventArgs> BillEscrowed;
        /// <summary>
        /// Occurs when Bill Validator state changes
        /// </summary>
        event EventHandler<ValidatorStateEventArgs> ValidatorStateChanged;
        /// <summary>
        /// Starts up the validator
        /// </summary>
        void Start();
        /// <summary>
        /// Shuts down the validator.
        /// </summary>
        void Stop();
        /// <summary>
        /// handles a "cold start"
        /// </summary>
        void HandleColdStart();
        /// <summary>
        /// Enables all the bills and allows it's use
        /// </summary>
        bool EnableAll();
        /// <summary>
        /// Disables all the bills that were enabled in EnableAll
        /// </summary>
        bool DisableAll();
        /// <summary>
        /// Occurs when there is a read error
        /// </summary>
        event EventHandler<BillValidatorErrorEventArgs> ReadError;
        /// <summary>
        /// Enables bills based on values.
        /// </summary>
        /// <param name="value"></param>
        bool EnableValue(int value);
        /// <summary>
        /// Disble values based on $
        /// </summary>
        /// <param name="value"></param>
        bool DisableValue(int value);
        /// <summary>
        /// Accepts the bill currently being escrowed
        /// </summary>
        /// <returns></returns>
        bool AcceptBill();
        /// <summary>
        /// Rejects the bill currently being escrowed
        /// </summary>
        /// <returns></returns>
        bool RejectBill();
        /// <summary>
        /// The amount currentrly being escrowed. 0 if none.
        /// </summary>
        int EscrowValue { get; }
        /// <summary>
        /// Occurs when a bill is returned	
        /// </summary>
        event EventHandler<EventArgs> BillReturned;
        /// <summary>
        /// True while the validator is connected
        /// </summary>
        bool Connected { get; }
    }
}
