/*
 * A waiting view for a fingerprint card scan that reports its outcome only through
 * FingerPrintEvent. The cancel button raises CANCEL, and EnableTimeout raises TIMEOUT sixty
 * seconds after it is called.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace KioskUI.Views
{
    /// <summary>
    /// Interaction logic for FingerprintCardScanWait.xaml
    /// </summary>
    public partial class FingerprintCardScanWait : UserControl
    {
        public event EventHandler<FingerPrintEventArgs> FingerPrintEvent;

        public FingerprintCardScanWait()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The delay is not cancelled by a cancel click. If the control unloads first, its handlers
        /// are already removed and the timeout raises nothing.
        /// </summary>
        public async void EnableTimeout()
        {
            await Task.Delay(60000);
            Timeout();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void Cancel()
        {
            if (FingerPrintEvent != null)
                FingerPrintEvent(this, new FingerPrintEventArgs(FingerPrintAction.CANCEL));
        }

        private void Timeout()
        {
            if (FingerPrintEvent != null)
                FingerPrintEvent(this, new FingerPrintEventArgs(FingerPrintAction.TIMEOUT));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Detaches every subscriber so that a later timeout cannot reach them.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (FingerPrintEvent != null)
            {
                foreach (var d in FingerPrintEvent.GetInvocationList())
                {
                    FingerPrintEvent -= (EventHandler<FingerPrintEventArgs>)d;
                }
            }
        }
    }
}
