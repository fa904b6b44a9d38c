/*
 * Offers the choice to register a fingerprint or cancel after a scan finds no match, raising a
 * FingerPrintEvent with empty phone and card strings because no record supplies them. Unloading
 * removes every subscriber.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace KioskUI.Views
{
    /// <summary>
    /// Interaction logic for FingerprintNotFoundMenu.xaml
    /// </summary>
    public partial class FingerprintNotFoundMenu : UserControl
    {
        public event EventHandler<FingerPrintEventArgs> FingerPrintEvent;

        public FingerprintNotFoundMenu()
        {
            InitializeComponent();
        }

        private void btnRegisterFingerprint_Click(object sender, RoutedEventArgs e)
        {
            if(FingerPrintEvent != null)
            {
                FingerPrintEvent(this, new FingerPrintEventArgs(string.Empty, string.Empty, FingerPrintAction.REGISTER_FINGERPRINT));
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (FingerPrintEvent != null)
            {
                FingerPrintEvent(this, new FingerPrintEventArgs(string.Empty, string.Empty, FingerPrintAction.CANCEL));
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Removes all handlers through a copied invocation list, so no subscriber is called once
        /// the view has been unloaded.
        /// </summary>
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
