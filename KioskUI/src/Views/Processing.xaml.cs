/*
 * Shows a waiting screen whose only output is a TIMEOUT event raised one minute after
 * EnableTimeout is called, provided handlers are still attached. Unloading removes every
 * subscriber, so a timer that ends after unload raises nothing.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace KioskUI.Views
{
    /// <summary>
    /// Interaction logic for Processing.xaml
    /// </summary>
    public partial class Processing : UserControl
    {
        public event EventHandler<FingerPrintEventArgs> FingerPrintEvent;

        public Processing()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// async void with a fixed 60000 ms delay that cannot be cancelled; each call starts its
        /// own timer, so calling it twice raises TIMEOUT twice.
        /// </summary>
        public async void EnableTimeout()
        {
            await Task.Delay(60000);
            Timeout();
        }

        private void Timeout()
        {
            if (FingerPrintEvent != null)
            {
                FingerPrintEvent(this, new FingerPrintEventArgs(FingerPrintAction.TIMEOUT));
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (FingerPrintEvent != null)
            {
                foreach (EventHandler<FingerPrintEventArgs> del in FingerPrintEvent.GetInvocationList())
                {
                    this.FingerPrintEvent -= del;
                }
            }
        }
    }
}
