/*
 * Collects a ten-digit phone number, formats it as typed, and starts a fingerprint scan by raising
 * SCAN with that number. Scan is enabled only once ten digits are present; pressing it turns the
 * button into a prompt and disables Cancel. FingerprintScanStartArgs is a separate holder class
 * with a settable PhoneNumber.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Windows.Media;
using NLog;

namespace KioskUI.Views
{
    /// <summary>
    /// Interaction logic for FingerprintScanStart.xaml
    /// </summary>
    public partial class FingerprintScanStart : UserControl
    {
        public event EventHandler<FingerPrintEventArgs> FingerPrintEvent;

        /// <summary>
        /// After each key release this holds up to ten digits with no formatting; SCAN sends it as
        /// the phone string.
        /// </summary>
        public string PhoneNumber { get; set; }

        public FingerprintScanStart()
        {
            this.InitializeComponent();
            this.btnScanFingerprint.IsEnabled = false;
            this.btnCancel.IsEnabled = true;
        }

        /// <summary>
        /// Cancel is disabled here and nothing in this class enables it again, so leaving this view
        /// after a scan request depends on whatever handles SCAN.
        /// </summary>
        private void btnScanFingerprint_Click(object sender, RoutedEventArgs e)
        {
            this.btnScanFingerprint.Content = "Please apply finger . . .";
            this.btnScanFingerprint.Foreground = Brushes.Black;
            this.btnScanFingerprint.Background = Brushes.Lime;
            this.btnCancel.IsEnabled = false;

            if (this.FingerPrintEvent != null)
            {
                this.FingerPrintEvent(this, new FingerPrintEventArgs(this.PhoneNumber, string.Empty, FingerPrintAction.SCAN));
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (this.FingerPrintEvent != null)
            {
                // Sends empty strings rather than the number typed so far.
                this.FingerPrintEvent(this, new FingerPrintEventArgs(string.Empty, string.Empty, FingerPrintAction.CANCEL));
            }
        }

        private void keypad_KeypadResponse(object sender, WpfKb.Controls.KeypadReturn e)
        {
            this.tbPhoneNumber.Focus();
        }

        /// <summary>
        /// The box shows formatted text, so each key release strips the parentheses, space and dash
        /// again before reformatting, and the formatting never piles up. Delete clears everything.
        /// Digits beyond ten are dropped, e.g. eleven digits "55512345678" keep Scan enabled and
        /// display "(555) 123-4567".
        /// </summary>
        private void tbPhoneNumber_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Delete)
            {
                this.tbPhoneNumber.Text = string.Empty;
            }
            this.PhoneNumber = new string(this.tbPhoneNumber.Text.Where(x => char.IsDigit(x)).ToArray());
            if(this.PhoneNumber.Length < 10)
            {
                this.btnScanFingerprint.IsEnabled = false;
            }
            else
            {
                this.btnScanFingerprint.IsEnabled = true;
            }

            if (this.PhoneNumber.Length > 10)
            {
                this.PhoneNumber = this.PhoneNumber.Substring(0, 10);
            }
            this.tbPhoneNumber.Text = this.processText(this.PhoneNumber);
            this.tbPhoneNumber.SelectionStart = this.tbPhoneNumber.Text.Length;
        }

        /// <summary>
        /// Same formatting as FingerprintFoundMenu: "555123" gives "(555) 123", and "5551234567"
        /// gives "(555) 123-4567".
        /// </summary>
        private string processText(string value)
        {
            string retVal = string.Empty;
            if (value.Length > 0)
            {
                char[] convert = value.ToCharArray();
                for (int i = 0; i < value.Length; i++)
                {
                    switch (i)
                    {
                        case 3:
                            retVal = retVal.Insert(0, "(");
                            retVal = retVal + ") ";
                            break;
                        case 6:
                            retVal = retVal + "-";
                            break;
                    }
                    retVal = retVal + convert[i].ToString();
                }
            }
            return retVal;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbPhoneNumber.Focus();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.tbPhoneNumber.Text = string.Empty;
            if(FingerPrintEvent != null)
            {
                foreach(EventHandler<FingerPrintEventArgs> del in FingerPrintEvent.GetInvocationList())
                {
                    this.FingerPrintEvent -= del;
                }
            }
        }
    }

    /// <summary>
    /// Holds only a settable PhoneNumber; its constructor does nothing.
    /// </summary>
    public class FingerprintScanStartArgs
    {
        public string PhoneNumber { get; set; }

        public FingerprintScanStartArgs()
        {
        }
    }
}
