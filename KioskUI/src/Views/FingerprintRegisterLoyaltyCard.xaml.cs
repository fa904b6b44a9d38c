/*
 * Collects a five-digit zip code, typed or entered through the on-screen keypad, and raises NEXT
 * with it or CANCEL. Every key release cleans the field to at most five digits, and Next is
 * enabled only while five digits are present.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;

namespace KioskUI.Views
{
    /// <summary>
    /// Interaction logic for FingerprintRegisterLoyaltyCard.xaml
    /// </summary>
    public partial class FingerprintRegisterLoyaltyCard : UserControl
    {
        public event EventHandler<FingerPrintEventArgs> FingerPrintEvent;

        /// <summary>
        /// Holds only digits, at most five after tbZipcode_KeyUp; this is the value NEXT sends.
        /// </summary>
        string zipcode = string.Empty;

        public FingerprintRegisterLoyaltyCard()
        {
            this.InitializeComponent();
            // Next stays disabled until tbZipcode_KeyUp sees five digits.
            this.btnNext.IsEnabled = false;
        }

        /// <summary>
        /// Puts focus back on the zip box after each keypad entry so that further input lands
        /// there.
        /// </summary>
        private void keypad_KeypadResponse(object sender, WpfKb.Controls.KeypadReturn e)
        {
            this.tbZipcode.Focus();
        }

        /// <summary>
        /// Delete clears the field; otherwise non-digits are stripped, Next is enabled at five or
        /// more digits, the value is trimmed to five and written back with the caret at the end.
        /// Example: "9021a04" becomes "902104", which enables Next and is trimmed to "90210".
        /// </summary>
        private void tbZipcode_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Delete)
            {
                this.tbZipcode.Text = string.Empty;
            }
            this.zipcode = new string(this.tbZipcode.Text.Where(x => char.IsDigit(x)).ToArray());
            if (this.zipcode.Length < 5)
            {
                this.btnNext.IsEnabled = false;
            }
            else
            {
                this.btnNext.IsEnabled = true;
            }

            if (this.zipcode.Length > 5)
            {
                this.zipcode = this.zipcode.Substring(0, 5);
            }

            this.tbZipcode.Text = this.zipcode;
            this.tbZipcode.SelectionStart = this.tbZipcode.Text.Length;
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if(this.FingerPrintEvent != null)
            {
                this.FingerPrintEvent(this, new FingerPrintEventArgs(this.zipcode, FingerPrintAction.NEXT));
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (this.FingerPrintEvent != null)
            {
                this.FingerPrintEvent(this, new FingerPrintEventArgs(FingerPrintAction.CANCEL));
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbZipcode.Focus();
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
