/*
 * Shows a yes/no confirmation panel and turns each button press into a FingerPrintEvent; the
 * action for Yes depends on the ConfirmationMode passed to the constructor. Callers set the prompt
 * with SetText and may start a one-minute timer with EnableTimeout, which raises TIMEOUT when it
 * ends. Unloading clears the message and removes every subscriber, so a click or timer that
 * finishes afterwards raises nothing unless handlers are attached again.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace KioskUI.Views
{
    /// <summary>
    /// Interaction logic for FingerprintConfirmation.xaml
    /// </summary>
    public partial class FingerprintConfirmation : UserControl
    {
        public event EventHandler<FingerPrintEventArgs> FingerPrintEvent;

        /// <summary>
        /// Fixed at construction; btnYes_Click reads it to choose which action Yes reports.
        /// </summary>
        private ConfirmationMode confirmationType;

        public FingerprintConfirmation(ConfirmationMode mode)
        {
            this.InitializeComponent();
            this.confirmationType = mode;
        }

        public void SetText(string message)
        {
            this.tbMessage.Text = message;
        }

        /// <summary>
        /// async void, so callers cannot await or cancel it: 60000 ms (one minute) after the call
        /// it raises TIMEOUT, even if the user has already answered, unless unloading has removed
        /// the handlers by then.
        /// </summary>
        public async void EnableTimeout()
        {
            await Task.Delay(60000);
            if(FingerPrintEvent != null)
            {
                FingerPrintEvent(this, new FingerPrintEventArgs(FingerPrintAction.TIMEOUT));
            }
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            // Mode to action: ADD_PAYMENT_METHOD gives YES, PURCHASE gives TOKEN_PAYMENT,
            // REMOVE_FINGERPRINT gives UNREGISTER_FINGERPRINT, REMOVE_PAYMENT_METHOD gives
            // UNREGISTER_CARD; any other mode raises nothing.
            switch(this.confirmationType)
            {
                case ConfirmationMode.ADD_PAYMENT_METHOD:
                    if(FingerPrintEvent != null)
                    {
                        FingerPrintEvent(this, new FingerPrintEventArgs(FingerPrintAction.YES));
                    }
                    break;
                case ConfirmationMode.PURCHASE:
                    if(FingerPrintEvent != null)
                    {
                        FingerPrintEvent(this, new FingerPrintEventArgs(FingerPrintAction.TOKEN_PAYMENT));
                    }
                    break;
                case ConfirmationMode.REMOVE_FINGERPRINT:
                    if(FingerPrintEvent != null)
                    {
                        FingerPrintEvent(this, new FingerPrintEventArgs(FingerPrintAction.UNREGISTER_FINGERPRINT));
                    }
                    break;
                case ConfirmationMode.REMOVE_PAYMENT_METHOD:
                    if(FingerPrintEvent != null)
                    {
                        FingerPrintEvent(this, new FingerPrintEventArgs(FingerPrintAction.UNREGISTER_CARD));
                    }
                    break;
            }
        }

        /// <summary>
        /// No reports CANCEL in every mode.
        /// </summary>
        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            if (FingerPrintEvent != null)
            {
                FingerPrintEvent(this, new FingerPrintEventArgs(FingerPrintAction.CANCEL));
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.tbMessage.Text = string.Empty;
            if(FingerPrintEvent != null)
            {
                // GetInvocationList returns an array copy, so removing handlers from the event
                // inside this loop does not disturb the iteration.
                foreach(EventHandler<FingerPrintEventArgs> del in FingerPrintEvent.GetInvocationList())
                {
                    this.FingerPrintEvent -= del;
                }
            }
        }
    }
}
