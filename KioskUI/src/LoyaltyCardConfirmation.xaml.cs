/*
 * Shows the entered loyalty card details from the main window so the user can check them before
 * submitting. The constructor calls UpdateUI in mobile mode, so LoyaltyCardNumber and
 * LoyaltyCardCell must be non-null before construction or ToCharArray throws. The number, CSV and
 * password are covered by separate mask text blocks. Each view button hides its mask while it
 * holds mouse capture and restores it when capture is lost. Submit disables itself and raises
 * Submit, and the button is only re-enabled by the next UpdateUI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for LoyaltyCardConfirmation.xaml
    /// </summary>
    public partial class LoyaltyCardConfirmation : Window
    {
        public event EventHandler<EventArgs> GoBack;
        public event EventHandler<EventArgs> Submit;

        private MainWindow winMain;

        public LoyaltyCardConfirmation(MainWindow win)
        {
            InitializeComponent();
            this.winMain = win;
            UpdateUI(false);
        }

        public void UpdateUI(bool UseEmail)
        {
            // Masks are restored on every refresh, so details revealed earlier start hidden again.
            this.tbCardNumberHidden.Visibility = Visibility.Visible;
            this.tbCardCSVHidden.Visibility = Visibility.Visible;
            this.tbCardPasswordHidden.Visibility = Visibility.Visible;

            // Both number fields are built by appending below, so they must start empty.
            this.tbCardNumber.Text = string.Empty;
            this.tbCardNumberHidden.Text = string.Empty;
            this.tbCardCarrier.Text = string.Empty;
            this.tbCardCarrier.Visibility = Visibility.Hidden;
            this.tbCardCarrierLabel.Visibility = Visibility.Hidden;

            char[] chars = this.winMain.LoyaltyCardNumber.ToCharArray();
            for (int i = 0; i < this.winMain.LoyaltyCardNumber.Length; i++)
            {
                // A dash goes before every fourth character: "1234567890123456" becomes
                // "1234-5678-9012-3456".
                if (i > 0 && i % 4 == 0)
                {
                    this.tbCardNumber.Text += "-";
                    this.tbCardNumberHidden.Text += "-";
                }

                this.tbCardNumber.Text += chars[i].ToString();
   
                // Indices 0 to 12 are masked and later ones shown, so a 16-digit number appears as
                // "••••-••••-••••-•456".
                if (i > 12)
                    this.tbCardNumberHidden.Text += chars[i].ToString();
                else
                    this.tbCardNumberHidden.Text += "•";
            }

            // The CSV is shown unformatted, and its mask text is not rewritten here.
            this.tbCardCSV.Text = this.winMain.LoyaltyCardCSV;

            if (UseEmail)
            {
                this.tbCardUsernameLabel.Text = "Email Address:";
                this.tbCardUsername.Text = this.winMain.LoyaltyCardEmail;
            }
            else
            {
                this.tbCardUsernameLabel.Text = "Mobile Number:";

                this.tbCardUsername.Text = string.Empty;
                // At index 3 the first three digits are wrapped in parentheses, and at index 6 a
                // dash is added: "5551234567" becomes "(555)123-4567". An input of three digits or
                // fewer gets no parentheses.
                chars = this.winMain.LoyaltyCardCell.ToCharArray();
                for (int i = 0; i < this.winMain.LoyaltyCardCell.Length; i++)
                {
                    switch (i)
                    {
                        case 3:
                            this.tbCardUsername.Text = this.tbCardUsername.Text.Insert(0, "(");
                            this.tbCardUsername.Text = this.tbCardUsername.Text + ")";
                            break;
                        case 6:
                            this.tbCardUsername.Text += "-";
                            break;
                    }

                    this.tbCardUsername.Text += chars[i].ToString();
                }
                // The carrier row is shown only for mobile contact, and left blank if no carrier
                // was chosen.
                this.tbCardCarrierLabel.Visibility = Visibility.Visible;
                this.tbCardCarrier.Visibility = Visibility.Visible;

                if (this.winMain.LoyaltyCardCarrier != null)
                    this.tbCardCarrier.Text = this.winMain.LoyaltyCardCarrier.CarrierName;
                else
                    this.tbCardCarrier.Text = string.Empty;
            }

            this.tbCardPassword.Text = this.winMain.LoyaltyCardPassword;
            // Re-enables Submit after a click disabled it.
            this.btnSubmit.IsEnabled = true;
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Disabling before raising the event keeps further taps from submitting again while
            // the handler runs.
            this.btnSubmit.IsEnabled = false;
            if (this.Submit != null)
                this.Submit(this, EventArgs.Empty);
        }

        private void btnGoBack_Click(object sender, RoutedEventArgs e)
        {
            if (this.GoBack != null)
                this.GoBack(this, EventArgs.Empty);
        }

        /// <summary>
        /// Mouse capture is held while the button is pressed, so the number is visible only for as
        /// long as the press lasts.
        /// </summary>
        private void btnViewCardNumber_GotMouseCapture(object sender, MouseEventArgs e)
        {
            tbCardNumberHidden.Visibility = Visibility.Hidden;
        }

        private void btnViewCardNumber_LostMouseCapture(object sender, MouseEventArgs e)
        {
            tbCardNumberHidden.Visibility = Visibility.Visible;
        }
        
        private void btnViewCSV_GotMouseCapture(object sender, MouseEventArgs e)
        {
            tbCardCSVHidden.Visibility = Visibility.Hidden;
        }
        
        private void btnViewCSV_LostMouseCapture(object sender, MouseEventArgs e)
        {
            tbCardCSVHidden.Visibility = Visibility.Visible;
        }
        
        private void btnViewPassword_GotMouseCapture(object sender, MouseEventArgs e)
        {
            tbCardPasswordHidden.Visibility = Visibility.Hidden;
        }
        
        private void btnViewPassword_LostMouseCapture(object sender, MouseEventArgs e)
        {
            tbCardPasswordHidden.Visibility = Visibility.Visible;
        }
    }
}
