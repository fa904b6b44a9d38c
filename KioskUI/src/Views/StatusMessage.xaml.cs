/*
 * Shows a status message and leaves it by raising ERROR, GOBACK or CANCEL. SetText stores the
 * message and two flags, and those flags decide both where OK leads and what the five-second timer
 * raises, so SetText should run before EnableTimeout. Both flags start false, which makes CANCEL
 * the default.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace KioskUI.Views
{
    /// <summary>
    /// Interaction logic for StatusMessage.xaml
    /// </summary>
    public partial class StatusMessage : UserControl
    {
        public event EventHandler<FingerPrintEventArgs> FingerPrintEvent;

        private bool ProcessFault = false;
        private bool ReturnToFPView = false;
        public StatusMessage()
        {
            InitializeComponent();
        }

        public void SetText(string message, bool IsFault, bool IsReturn)
        {
            this.tbMessage.Text = message;
            this.ProcessFault = IsFault;
            this.ReturnToFPView = IsReturn;
        }

        /// <summary>
        /// After 5000 ms the fault flag wins over the return flag: fault raises ERROR, otherwise
        /// return raises GOBACK, otherwise CANCEL.
        /// </summary>
        public async void EnableTimeout()
        {
            await Task.Delay(5000);
            if (this.ProcessFault)
            {
                Error();
            }
            else if (this.ReturnToFPView)
            {
                GoBack();
            }
            else
            {
                Cancel();
            }
        }

        /// <summary>
        /// OK ignores the fault flag, so dismissing a fault message by hand raises GOBACK or
        /// CANCEL, never ERROR.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if(this.ReturnToFPView)
            {
                GoBack();
            }
            else
            {
                this.Cancel();
            }
        }

        private void Cancel()
        {
            if (FingerPrintEvent != null)
            {
                FingerPrintEvent(this, new FingerPrintEventArgs(FingerPrintAction.CANCEL));
            }
        }

        private void Error()
        {
            if (FingerPrintEvent != null)
            {
                FingerPrintEvent(this, new FingerPrintEventArgs(FingerPrintAction.ERROR));
            }
        }

        private void GoBack()
        {
            if (FingerPrintEvent != null)
            {
                FingerPrintEvent(this, new FingerPrintEventArgs(FingerPrintAction.GOBACK));
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Clearing subscribers here means a timer still running after unload finds no handlers and
        /// raises nothing.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.tbMessage.Text = string.Empty;
            if(FingerPrintEvent != null)
            {
                foreach(EventHandler<FingerPrintEventArgs> del in FingerPrintEvent.GetInvocationList())
                {
                    this.FingerPrintEvent -= del;
                }
            }
        }
    }
}
