/*
 * Wraps an MPOST Acceptor bill validator behind the iBillValidator interface. The constructor
 * hooks handlers to the acceptor's events and stores the escrow mode and COM port. Start then
 * opens the port, but only when a port is set and the device is not already connected. On every
 * connect, and on HandleColdStart, AutoStack is re-applied and acceptance is switched off, so
 * callers must call EnableAll before any bill is taken. An escrowed bill records EscrowValue and
 * raises BillEscrowed, and the caller answers with AcceptBill or RejectBill. A stacked bill raises
 * BillInserted with its value; most other device events are only logged.
 */
using System;
using System.Linq;
using System.IO.Ports;
using MPOST;
using NLog;
using SeltaDor;


namespace Talmemex.FinancialManagement
{
    public class MeiAE2812U5MValidator : SeltaDor.iBillValidator
    {
        #region Main Class Methods
        /// <summary>
        /// Escrow mode and auto-stack are set as opposites. With escrowMode true, AutoStack is off,
        /// so each bill stops in escrow until AcceptBill or RejectBill. With it false, the device
        /// stacks bills on its own. All handlers are attached here, before Start calls Open, so the
        /// first connect event reaches Validator_OnConnected.
        /// </summary>
        public MeiAE2812U5MValidator(bool escrowMode, string port)
        {
            validator = new MPOST.Acceptor();
            validator.OnEscrow += new MPOST.EscrowEventHandler(Validator_OnEscrow);
            validator.OnStackedWithDocInfo += new MPOST.StackedWithDocInfoEventHandler(Validator_OnStackedWithDocInfo);
            validator.OnReturned += new MPOST.ReturnedEventHandler(Validator_OnReturned);
            validator.OnConnected += new MPOST.ConnectedEventHandler(Validator_OnConnected);
            validator.OnDisconnected += new MPOST.DisconnectedEventHandler(Validator_OnDisconnected);
            validator.OnCashBoxRemoved += new MPOST.CashBoxRemovedEventHandler(Validator_OnCashBoxRemoved);
            validator.OnCashBoxAttached += new MPOST.CashBoxAttachedEventHandler(Validator_OnCashBoxAttached);
            validator.OnCashBoxCleanlinessDetected += new MPOST.CashBoxCleanlinessEventHandler(Validator_OnCashBoxCleanlinessDetected);
            validator.OnFailureDetected += new MPOST.FailureDetectedEventHandler(Validator_OnFailureDetected);
            validator.OnFailureCleared += new MPOST.FailureClearedEventHandler(Validator_OnFailureCleared);
            validator.OnCheated += new MPOST.CheatedEventHandler(Validator_OnCheated);
            validator.OnJamDetected += new MPOST.JamDetectedEventHandler(Validator_OnJamDetected);
            validator.OnJamCleared += new MPOST.JamClearedEventHandler(Validator_OnJamCleared);
            validator.OnStackerFull += new MPOST.StackerFullEventHandler(Validator_OnStackerFull);
            validator.OnStackerFullCleared += new MPOST.StackerFullClearedEventHandler(Validator_OnStackerFullCleared);
            validator.OnRejected += new MPOST.RejectedEventHandler(Validator_OnRejected);
            
            // These two flags are only written here and always hold opposite values.
            // autoStackEnabled is read on each connect, and escrowEnabled by RejectBill.
            escrowEnabled = escrowMode;
            autoStackEnabled = !escrowMode;
            comPort = port;
        }
        #endregion
        #region iBillValidator
        public event EventHandler<BillValidatorEventArgs> BillEscrowed;
        public event EventHandler<BillValidatorEventArgs> BillInserted;
        public event EventHandler<ValidatorStateEventArgs> ValidatorStateChanged;
        public event EventHandler<BillValidatorErrorEventArgs> ReadError;
        public event EventHandler<System.EventArgs> BillReturned;
        /// <summary>
        /// Holds the value of the most recent escrowed bill. Nothing here resets it after the bill
        /// is accepted or returned, so it keeps the last value.
        /// </summary>
        public int EscrowValue { get; private set; }
        #endregion
        #region Event Notification Methods
        /// <summary>
        /// Casts sender to Acceptor, which holds for device events and for HandleColdStart, which
        /// passes the validator itself. AutoStack is applied first, then DisableAll, so after any
        /// reconnect the device is idle until EnableAll runs.
        /// </summary>
        private void Validator_OnConnected(object sender, EventArgs e)
        {
            // Re-Apply the auto stack setting after a reconnection.
            ((MPOST.Acceptor)sender).AutoStack = autoStackEnabled;
            logger.Info(string.Format("{0} (SN#: {1}) connected, setting AutoStack to {2}", deviceName, ((MPOST.Acceptor)sender).DeviceSerialNumber, autoStackEnabled));

            // Verify that bill acceptance is disabled after resets.
            DisableAll();
        }

        private void Validator_OnDisconnected(object sender, EventArgs e)
        {
            logger.Warn(string.Format("{0} has been disconnected", deviceName));
        }

        private void Validator_OnCashBoxRemoved(object sender, EventArgs e)
        {
            logger.Info(string.Format("{0} has had its Cash Box Removed", deviceName));
        }

        private void Validator_OnCashBoxAttached(object sender, EventArgs e)
        {
            logger.Info(string.Format("{0} has had its Cash Box Attached", deviceName));
        }

        private void Validator_OnCashBoxCleanlinessDetected(object sender, CashBoxCleanlinessEventArgs e)
        {
            logger.Info(string.Format("{0} has detected a Cash Box Cleanliness issue", deviceName));
        }

        private void Validator_OnFailureDetected(object sender, EventArgs e)
        {
            logger.Error(string.Format("{0} has detected a failure", deviceName));
        }

        private void Validator_OnFailureCleared(object sender, EventArgs e)
        {
            logger.Error(string.Format("{0} has cleared a detected failure", deviceName));
        }

        private void Validator_OnCheated(object sender, EventArgs e)
        {
            logger.Error(string.Format("{0} has detected a Cheated event", deviceName));
        }

        private void Validator_OnJamDetected(object sender, EventArgs e)
        {
            logger.Error(string.Format("{0} has detected a Jammed Bill", deviceName));
        }

        private void Validator_OnJamCleared(object sender, EventArgs e)
        {
            logger.Error(string.Format("{0} has detected a Jammed Bill", deviceName));
        }

        private void Validator_OnStackerFull(object sender, EventArgs e)
        {
            logger.Error(string.Format("{0} has detected the Bill Stacker is full", deviceName));
        }

        private void Validator_OnStackerFullCleared(object sender, EventArgs e)
        {
            logger.Error(string.Format("{0} has cleared the Bill Stacker full event", deviceName));
        }

        private void Validator_OnRejected(object sender, EventArgs e)
        {
            logger.Warn(string.Format("{0} rejected a bill", deviceName));
        }

        /// <summary>
        /// Forwards the device's own EventArgs unchanged to BillReturned subscribers, then logs the
        /// return.
        /// </summary>
        private void Validator_OnReturned(object sender, EventArgs e)
        {
            if(BillReturned != null)
            {
                BillReturned(this, e);
            }

            logger.Warn(string.Format("{0} returned a bill", deviceName));
        }
        #endregion

        #region NCASH CALLBACK METHODS
        /// <summary>
        /// A null or empty port means no validator is set up. Start and Stop then return without
        /// touching the device.
        /// </summary>
        private string comPort { get; set; }

        private void Validator_OnStackedWithDocInfo(object sender, MPOST.StackedEventArgs e)
        {
            // The value is read from the acceptor's current Bill when the stacked event fires and
            // cast to int, which drops any fraction. For example, a value of 20.0 yields 20.
            int amount = (int)validator.Bill.Value;
            OnBillInserted(new BillValidatorEventArgs(amount));
        }

        protected virtual void OnBillInserted(BillValidatorEventArgs e)
        {
            if (BillInserted != null)
                BillInserted(this, e);
        }

        private void Validator_OnEscrow(object sender, EventArgs e)
        {
            // EscrowValue is set before the event is raised, so BillEscrowed handlers that read
            // EscrowValue see the new bill.
            int value = (int)validator.Bill.Value;
            EscrowValue = value;
            OnEscrow(this, value);
        }
        /// <summary>
        /// Nothing is logged when BillEscrowed has no subscribers, because the log call sits inside
        /// the subscriber check.
        /// </summary>
        private void OnEscrow(object sender, int amount)
        {
            if (BillEscrowed != null)
            {
                logger.Info("FIRE ESCROW_EVENT amount={0}", amount);
                BillValidatorEventArgs e = new BillValidatorEventArgs(amount);
                BillEscrowed(this, e);
            }
        }
        #endregion NCASH CALLBACK METHODS

        #region iBillValidator implementation


        /// <summary>
        /// Method to take the current bill held in escrow and move it to the stacker
        /// </summary>
        public bool AcceptBill()
        {
            // Stacks whatever is in escrow and reports true without checking escrow mode or the
            // device's response.
            validator.EscrowStack();
            return true;
        }

        /// <summary>
        /// Method to allow recognition of bills from the stack valves. Disables acceptance.
        /// </summary>
        public bool DisableAll()
        {
            // Does nothing when the device is not connected, but still returns true. Any exception
            // from the acceptor is logged and swallowed, so callers cannot tell success from
            // failure.
            try
            {
                if (Connected)
                {
                    validator.EnableAcceptance = false;
                    logger.Info(string.Format("Disabled Bill Acceptance on {0}", deviceName));
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Error disabling MEI Bill Validator");
            }
            return true;
        }

        /// <summary>
        /// Method to accept bills from the stack valves. Enables acceptance.
        /// </summary>
        public bool EnableAll()
        {
            try
            {
                if (Connected)
                {
                    validator.EnableAcceptance = true;
                    // Enables seven denominations. If the device reports a different number of
                    // bill types, SetBillValueEnables logs the mismatch and changes nothing.
                    // Because EnableAcceptance is already true by then, acceptance stays on with
                    // the device's existing denomination settings.
                    SetBillValueEnables(new bool[] { true, true, true, true, true, true, true });
                    logger.Info(string.Format("Enabled Bill Acceptance on {0}", deviceName));
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Error enabling MEI Bill Validator");
            }
            return true;
        }

        /// <summary>
        /// Returns the bill outside if Escrowmode is on, removes the bill from escrow and physically gives it back to the user
        /// </summary>
        public bool RejectBill()
        {
            // The bill goes back to the user only in escrow mode. In auto-stack mode this call
            // does nothing yet still returns true.
            if (escrowEnabled)
            {
                validator.EscrowReturn();
            }
            return true;
        }
        #region Start and Stop
        /// <summary>
        /// Method to start the MEI Validator and open it for reading
        /// </summary>
        public void Start()
        {
            try
            {
                // Bypassing the the bill validator if it is not installed for some reason.
                if (string.IsNullOrEmpty(comPort))
                {
                    return;
                }

                // Open runs only while disconnected, so repeated Start calls do not reopen the
                // port. A port access failure is logged with the port name, and any other error is
                // logged and swallowed.
                if ( Connected == false )
                {
                    // Start the Bill Validator
                    try
                    {
                        validator.Open(comPort);
                        logger.Info(string.Format("{0} Started Successfully on port: {1}", deviceName, comPort));
                    }
                    catch (System.UnauthorizedAccessException e)
                    {
                        logger.Error(e, string.Format("An error has occurred attempting to open the {0} on port: {1}", deviceName, comPort));
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, string.Format("An unhandled exception has occurred while attempting to start {0}", deviceName));
                    }
                }
            }

            catch (Exception e)
            {
                logger.Error(e, "Error starting MEI bill validator.");
            }
        }
        /// <summary>
        /// Method to disable bill acceptance on the MEI validator.
        /// </summary>
        public void Stop()
        {
            // Bypassing the the bill validator if it is not installed for some reason.
            if (!string.IsNullOrEmpty(comPort))
            {
                // Stop only turns acceptance off. The serial port stays open and the event
                // handlers stay attached.
                DisableAll();
            }
        }
        /// <summary>
        /// After a cold start the device comes back as on connect: AutoStack reapplied, acceptance off.
        /// </summary>
        public void HandleColdStart()
        {
            // Replays the connect handler with the validator as sender, so AutoStack is restored
            // and acceptance ends up off, just as after a real reconnect.
            Validator_OnConnected(validator, EventArgs.Empty);
        }
        #endregion Start and Stop

        #region Property Methods
        /// <summary>
        /// Gets the connection status for the MEI validator object
        /// </summary>
        public bool Connected
        {
            get
            {
                // Reads the live state straight from the acceptor; the state is not cached here.
                return validator.Connected;
            }
        }
        #endregion Property Methods
        /// <summary>
        /// 
        /// This method will enable the acceptance of a specific bill denomination
        /// 
        /// </summary>
        public bool EnableValue(int value)
        {
            return true;
        }


        /// <summary>
        /// 
        ///   This method will allow us to now reject a specific bill
        /// 
        /// </summary>
        public bool DisableValue(int value)
        {

              return true;
        }

        private void SetBillValueEnables(bool[] valueEnables)
        {
            string billValues = "Bill Values: ";
            Bill[] list = validator.BillTypes;
            // The counts must match unless the array is empty. For example, seven device types
            // with a seven-entry array proceeds, while six entries logs an error and returns. An
            // empty array skips this check and the loop, and is still passed to the device.
            if (valueEnables.Any() && list.Count() != valueEnables.Count())
            {
                logger.Error(string.Format("{0} Error setting allowed bill values, array size mismatch", deviceName));
                return;
            }
            for (int i = 0; i < valueEnables.Count();++ i )
            {
                // Builds the log line as "$value:flag" pairs. The null-conditional means a null
                // bill type prints an empty value instead of throwing.
                billValues += $"${list[i]?.Value}:{valueEnables[i]} ";
            }
            

            logger.Info(string.Format("{0} Setting allowed bill values to: {1}", deviceName, billValues));
            // The MPOST call takes the array by ref; the code reads nothing back from it
            // afterwards.
            validator.SetBillValueEnables(ref valueEnables);
        }

        #endregion iBillValidator

        #region Member Variables

        private MPOST.Acceptor validator;

        /// <summary>
        /// The logger is static, so all instances write through the same class logger.
        /// </summary>
        private static Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private const string deviceName = "Mei AE2812U5M Bill Validator";
        private bool escrowEnabled;
        private bool autoStackEnabled;
        #endregion Member Variables
    }
}
