/*
 * Shows the phone number and loyalty card found for a matched fingerprint and reports the user's
 * choice as a FingerPrintEvent carrying the stored phone and card strings. UpdateUI must run
 * before any button is used: it stores the values that the click handlers send and sets the button
 * labels, including whether the loyalty button registers or unregisters a card. Unloading removes
 * every subscriber.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace KioskUI.Views
{
    /// <summary>
    /// Interaction logic for FingerprintFoundMenu.xaml
    /// </summary>
    public partial class FingerprintFoundMenu : UserControl
    {
        public event EventHandler<FingerPrintEventArgs> FingerPrintEvent;

        /// <summary>
        /// Both start empty; an empty CardNumber is what makes the loyalty button request
        /// REGISTER_CARD instead of UNREGISTER_CARD.
        /// </summary>
        private string PhoneNumber = string.Empty;
        private string CardNumber = string.Empty;

        public FingerprintFoundMenu()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The checks compare against string.Empty, so a null phone or card is not treated as empty
        /// and goes down the non-empty branch.
        /// </summary>
        public void UpdateUI(string phone, string card)
        {
            this.PhoneNumber = phone;
            this.CardNumber = card;

            if (phone != string.Empty)
            {
                // Keeps only digits and cuts to ten, e.g. "+1 555-123-4567" becomes "15551234567",
                // then "1555123456"; events later send this cleaned value, not the raw phone.
                this.PhoneNumber = new string(phone.Where(x => char.IsDigit(x)).ToArray());
                if (this.PhoneNumber.Length > 10)
                {
                    this.PhoneNumber = this.PhoneNumber.Substring(0, 10);
                }
                this.tbPhoneInfo.Text = this.processText(this.PhoneNumber);
            }
            else
            {
                this.tbPhoneInfo.Text = "Unknown";
            }

            if(card != string.Empty)
            {
                // For a card of 20 or more characters, the display drops the first character and
                // everything after the twentieth (indexes 1 to 19), and Cancel reads "Done";
                // shorter cards show whole with "Exit". CardNumber keeps the full string either
                // way.
                if (card.Length >= 20)
                {
                    this.tbCardInfo.Text = card.Substring(1, 19); 
                    btnCancel.Content = "Done";
                }
                else
                {
                    this.tbCardInfo.Text = card; 
                    btnCancel.Content = "Exit";
                }
                this.btnManageLoyaltyCard.Content = "Unregister Loyalty Card";
            }
            else
            {
                this.tbCardInfo.Text = "- NONE -";
                this.btnManageLoyaltyCard.Content = "Register Loyalty Card";
            }
        }

        /// <summary>
        /// Builds a North American style number digit by digit: before index 3 it wraps the first
        /// three digits in "(" and ") ", and before index 6 it adds "-". For example, "5551234567"
        /// gives "(555) 123-4567", "5551" gives "(555) 1", and fewer than four digits come back
        /// unformatted.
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

        /// <summary>
        /// Chooses the same branch UpdateUI used for the button label: a stored card means
        /// unregister, none means register.
        /// </summary>
        private void btnManageLoyaltyCard_Click(object sender, RoutedEventArgs e)
        {
            if(this.CardNumber != string.Empty)
            {
                if(this.FingerPrintEvent != null)
                {
                    this.FingerPrintEvent(this, new FingerPrintEventArgs(this.PhoneNumber, this.CardNumber, FingerPrintAction.UNREGISTER_CARD));
                }
            }
            else
            {
                if(this.FingerPrintEvent != null)
                {
                    this.FingerPrintEvent(this, new FingerPrintEventArgs(this.PhoneNumber, this.CardNumber, FingerPrintAction.REGISTER_CARD));
                }
            }
        }

        private void btnDeregisterFingerprint_Click(object sender, RoutedEventArgs e)
        {
            if(this.FingerPrintEvent != null)
            {
                this.FingerPrintEvent(this, new FingerPrintEventArgs(this.PhoneNumber, this.CardNumber, FingerPrintAction.UNREGISTER_FINGERPRINT));
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (this.FingerPrintEvent != null)
            {
                // Cancel also carries the stored phone and card, unlike the other views, which
                // send empty strings.
                this.FingerPrintEvent(this, new FingerPrintEventArgs(this.PhoneNumber, this.CardNumber, FingerPrintAction.CANCEL));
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
