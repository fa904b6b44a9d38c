/*
 * Payment choice window with a credit card button, a second button whose label and action depend
 * on the payment mode, and an optional fingerprint panel. It reports the customer's choice by
 * raising one of its events for the owner to handle. updateUI reads kiosk settings from the main
 * window each time it runs. SetPaymentMode only stores the mode, so updateUI must be called again
 * after it for the screen to change.
 */
using DBDataLayerV2;
using FinancialManagement;
using System;
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for PaymentSelect.xaml
    /// </summary>
    public partial class PaymentSelect : Window
    {
        private MainWindow winMain = null;

        /// <summary>
        /// The mode defaults to cards only until the constructor assigns the requested mode.
        /// </summary>
        private PaymentMode _payMode = PaymentMode.CARDS_ONLY;

        public event EventHandler CreditCardSelected = null;
        public event EventHandler MoreCardSelected = null;
        public event EventHandler CashSelected = null;
        public event EventHandler Canceled = null;
        public event EventHandler FingerprintSelected = null;


        public PaymentSelect(MainWindow win, PaymentMode mode)
        {
            InitializeComponent();
            winMain = win;
            PayMode = mode;
            this.updateUI();
        }
        public void updateUI()
        {
            // In cards-only mode the second button offers the loyalty card named by the main
            // window, and in card-and-cash mode it offers cash. Any other mode leaves the label
            // and enabled state as they were.
            if (PayMode == PaymentMode.CARDS_ONLY)
            {
                tbBtnMoreCard.Text = String.Format("{0} Card", winMain.LoyaltyCardName);
                btnMoreCard.IsEnabled = true;
            }
            else if (PayMode == PaymentMode.CARD_AND_CASH)
            {
                tbBtnMoreCard.Text = "Cash";
                btnMoreCard.IsEnabled = true;
            }

            // The fingerprint panel shows only when fingerprints are enabled and cash is not
            // offered. The background then grows to 650 and the controls sit at the top; otherwise
            // it is 400 high and the controls are pushed down 250.
            if(winMain.FingerprintsEnabled && PayMode != PaymentMode.CARD_AND_CASH)
            {
                rectBackground.Height = 650;
                spMainControls.Margin = new Thickness(0, 0, 0, 0);
                dpFingerprintControls.Visibility = Visibility.Visible;
                
            }
            else
            {
                rectBackground.Height = 400;
                spMainControls.Margin = new Thickness(0, 250, 0, 0);
                dpFingerprintControls.Visibility = Visibility.Hidden;
            }

            // The credit card button is disabled while the kiosk is offline.
            btnCreditCard.IsEnabled = winMain.KioskOnline;
                
            this.UpdateLayout();
        }

        /// <summary>
        /// The setter is private, so outside code changes the mode through SetPaymentMode.
        /// </summary>
        public PaymentMode PayMode
        {
            get
            {
                return _payMode;
            }
            private set
            {
                _payMode = value;
            }
        }

        public void SetPaymentMode(PaymentMode mode)
        {
            PayMode = mode;

        }

        private void btnCreditCard_Click(object sender, RoutedEventArgs e)
        {
            if (this.CreditCardSelected != null)
            {
                this.CreditCardSelected(this, EventArgs.Empty);//emit signal
            }
        }
               
        /// <summary>
        /// In card-and-cash mode, CashSelected is raised only when the bill validator is connected.
        /// Otherwise this window hides and the main window shows a retry message instead.
        /// </summary>
        private void btnMoreCard_Click(object sender, RoutedEventArgs e)
        {
            if (PayMode == PaymentMode.CARDS_ONLY)
            {
                if (this.MoreCardSelected != null)
                {
                    this.MoreCardSelected(this, EventArgs.Empty);//emit signal
                }
            }
            else if (PayMode == PaymentMode.CARD_AND_CASH)
            {
                if (winMain.BillValidator.Connected)
                {

                    if (this.CashSelected != null)
                    {
                        this.CashSelected(this, EventArgs.Empty);//emit signal
                    }
                }
                else
                {
                    this.Hide();
                    winMain.ShowMessage("Momentarily unable to process cash transactions, please try again later");
                }

            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (this.Canceled != null)
            {
                this.Canceled(this, EventArgs.Empty);//emit signal
            }
        }


        /// <summary>
        /// Unlike the other buttons, this one hides the window itself after raising its event.
        /// </summary>
        private void btnFingerprint_Click(object sender, RoutedEventArgs e)
        {
            if(FingerprintSelected != null)
            {
                FingerprintSelected(this, EventArgs.Empty);
            }

            this.Hide();

        }
    }
}
