/*
 * Shows the end-of-sale receipt screen from the main window's current cart and settings, and
 * reports the close, print and email buttons to the main window through three events. updateUI is
 * the entry point: it starts an inactivity timer, rebuilds the item list and totals through
 * listCartProducts, stamps the date and transaction ID, and shows or hides buttons. The timer and
 * the main window reference are shared by every handler. When the timer fires while the main
 * window is still in receipt mode, control goes back to the main window's global timeout.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SeltaDor;
using System.Windows.Threading;
using SearchResultControl;
using KioskUI.Types;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for ReceiptView.xaml
    /// </summary>
    public partial class ReceiptView : Window
    {
        public event EventHandler Canceled;
        public event EventHandler PrintReceiptSelected;
        public event EventHandler EmailReceiptSelected;
        /// <summary>
        /// Reused panel that holds one ReceiptListItem per cart line; it is cleared and refilled on
        /// each listCartProducts call.
        /// </summary>
        StackPanel cartPanel = new StackPanel();
        public MainWindow winMain;
        /// <summary>
        /// Receipt inactivity timer. Its interval is reset from the main window's ReceiptTimeout,
        /// in seconds, each time updateUI runs.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();

        public ReceiptView(MainWindow win)
        {
            InitializeComponent();
            winMain = win;
            timer.Tick += new EventHandler(ReceiptTimerDone);
        }

        /// <summary>
        /// Runs once per start, since it stops the timer first, and only acts if the main window is
        /// still showing the receipt, so a tick after the user has moved on does nothing.
        /// </summary>
        private void ReceiptTimerDone(object sender, EventArgs e)
        {
            timer.Stop();
            if (winMain.CurrentDisplayMode == DisplayMode.RECEIPT)
            {
                winMain.GlobalTimerComplete();
            }
        }

        public void updateUI()
        {
            timer.Interval =  new TimeSpan(0, 0, winMain.ReceiptTimeout);
            timer.Start();

            listCartProducts();

            // The timestamp is kept on the main window as well as shown here, so other code there
            // can read the same value.
            winMain.LastReceiptTimestamp = System.DateTime.Now.ToLongDateString() + " " + System.DateTime.Now.ToShortTimeString();
            tbDateTime.Text = winMain.LastReceiptTimestamp;

            tbTransactionID.Text = "Transaction ID: " + winMain.LastTransactionID.ToString();

            // Moves the email button to a different right margin depending on whether the print
            // button is visible.
            if (winMain.PrinterButtonEnable)
            {
                btnPrintReciept.Visibility = Visibility.Visible;
                btnEmailReceipt.Margin = new Thickness(0, 898, 196, 0);
            }
            else
            {
                btnPrintReciept.Visibility = Visibility.Hidden;
                btnEmailReceipt.Margin = new Thickness(0, 898, 472, 0);
            }

            btnEmailReceipt.Visibility = winMain.KioskOnline ? Visibility.Visible : Visibility.Hidden;

            rectLogo.Fill = winMain.logo;

            this.UpdateLayout();
        }

        /// <summary>
        /// Recomputes the subtotal, tax and grand total in dollars from the cart lines plus the
        /// kiosk fee. KioskFee is in cents, so it is divided by 100. Each line adds Quantity ×
        /// Price to the subtotal and Quantity × TaxAmount to the tax.
        /// </summary>
        public void listCartProducts()
        {
            // Will recalculate the subtotal and total amount
            winMain.RunningTotal = 0.0;
            winMain.KioskFeeTax = 0;
            double subtotal = 0.0;
            double taxTotal = 0.0;
            int itemCount = 0;
            string kioskFeeString = winMain.KioskFee.ToString();
            string kioskFeeStringWithLeadingDollar = "";

            cartPanel.Children.Clear();
            foreach (ShoppingListItem item in winMain.CurrentShoppingCart)
            {
                var productTile = new ReceiptListItem(item.CartItem.Product.Name,
                                                           item.Quantity,
                                                           item.CartItem.Price,
                                                           item.CartItem.Product.ID);
                cartPanel.Children.Add(productTile);
                subtotal = subtotal + (item.Quantity * item.CartItem.Price);
                itemCount += item.Quantity;
                taxTotal += item.Quantity * item.CartItem.TaxAmount;
            }

            // The fee is taxed at the highest TaxRate in the cart, or at 0 when the cart is empty,
            // because FirstOrDefault returns 0 for doubles.
            double taxRate = winMain.CurrentShoppingCart.Select(x => x.CartItem.TaxRate).OrderByDescending(x => x).Select(x => x).FirstOrDefault();
            double localRunningTotal;
            double kioskFeeAmount;

            kioskFeeAmount = winMain.KioskFeeApplied ? (double)winMain.KioskFee / 100 : 0;

            // Example: a 150-cent fee at a rate of 0.08 gives 1.50 × 0.08 = 0.12 after rounding to
            // two places. The stored KioskFeeTax is divided by 100.0 before it joins the dollar
            // tax total.
            winMain.KioskFeeTax = System.Math.Round(kioskFeeAmount * taxRate, 2, MidpointRounding.AwayFromZero).DollarsToCents();
            taxTotal += winMain.KioskFeeTax / 100.0;

            #region This displays the fee discounted if necessary

            // Builds a dollar string from the cent fee. For example, 150 becomes "$1.50", 25
            // becomes "$0.25" and 5 becomes "$0.05".
            if (itemCount > 0)
            {
                if (winMain.KioskFee > 99)
                {
                    kioskFeeStringWithLeadingDollar = "$" + kioskFeeString.Substring(0, kioskFeeString.Length - 2) + "." + kioskFeeString.Substring(kioskFeeString.Length - 2);
                }
                else if (winMain.KioskFee > 9)
                {
                    kioskFeeStringWithLeadingDollar = "$0." + kioskFeeString;
                }
                else
                {
                    kioskFeeStringWithLeadingDollar = "$0.0" + kioskFeeString;
                }
                // With the fee applied, the first amount field shows what was paid. Without it,
                // the fee is shown in gray as a discount, and the second field shows the total.
                if (winMain.KioskFeeApplied)
                {
                    tbPHTextText1.Foreground = Brushes.Black;
                    tbPHText1.Foreground = Brushes.Black;
                    tbPHTextText1.Text = "You Paid";
                    tbPHTextText2.Visibility = Visibility.Hidden;
                    tbPHText2.Visibility = Visibility.Hidden;
                }
                else
                {
                    tbPHTextText1.Foreground = Brushes.Gray;
                    tbPHTextText1.Text = "Discount";
                    tbPHText1.Foreground = Brushes.Gray;
                    tbPHTextText2.Visibility = Visibility.Visible;
                    tbPHText2.Visibility = Visibility.Visible;
                    tbPHText1.Text = kioskFeeStringWithLeadingDollar;
                }
            }
            else
            {
                kioskFeeStringWithLeadingDollar = "$0.00";
                kioskFeeAmount = 0;
                tbPHTextText1.Foreground = Brushes.Black;
                tbPHText1.Foreground = Brushes.Black;
                tbPHTextText1.Text = "You Paid";
                tbPHTextText2.Visibility = Visibility.Hidden;
                tbPHText2.Visibility = Visibility.Hidden;
            }

            tbKioskFee.Text = kioskFeeStringWithLeadingDollar;

            #endregion

            svSelectedProducts.Content = cartPanel;

            #region This combines our subtotal, tax, and kiosk fee to display the grand total

            tbSubtotal.Text = CurrencyUtilities.FormatAmount(subtotal);

            tbTax.Text = CurrencyUtilities.FormatAmount(taxTotal);
            // The fee amount is 0 here whenever the fee was not applied or no items were counted,
            // so it only raises the total when it was charged.
            localRunningTotal = subtotal + taxTotal + kioskFeeAmount;

            if (winMain.KioskFeeApplied)
            {
                tbPHText1.Text = CurrencyUtilities.FormatAmount(localRunningTotal);
            }
            else
            {
                tbPHText1.Text = kioskFeeStringWithLeadingDollar;
                tbPHText2.Text = CurrencyUtilities.FormatAmount(localRunningTotal);
            }

            #endregion
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Canceled != null)
            {
                Canceled(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The timer is paused while print handlers run and restarted afterward, which gives a full
        /// timeout again after printing.
        /// </summary>
        private void btnPrintReciept_Click(object sender, RoutedEventArgs e)
        {
            timer.Stop();
            if (PrintReceiptSelected != null)
            {
                PrintReceiptSelected(this, EventArgs.Empty);
            }

            timer.Start();
        }
        /// <summary>
        /// The timer is not restarted here; updateUI is the place that starts it again.
        /// </summary>
        private void btnEmailReceipt_Click(object sender, RoutedEventArgs e)
        {
            timer.Stop(); //stop timer until user is done w/email screen
            if (EmailReceiptSelected != null)
            {
                EmailReceiptSelected(this, EventArgs.Empty);
            }
        }
    }
}
