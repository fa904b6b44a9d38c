/*
 * Confirms a loyalty-card top-up. The amounts, online flag, shared camera and logo all come from
 * the main window passed to the constructor. updateUI runs once at construction and can be called
 * again to refresh. The navigation buttons raise changeScreen with a target screen and Home raises
 * EndSession, so whoever subscribes does the actual screen switch.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SeltaDor;
using FinancialManagement;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using KioskMiddleware;
using VEDEXEngine;
using WpfKb;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for LoyaltyFundsAdded.xaml
    /// </summary>
    public partial class LoyaltyFundsAdded : Window
    {
        public event EventHandler<WindowOperationArgs> changeScreen;
        public event EventHandler<System.EventArgs> EndSession;

        public MainWindow winMain;

        public LoyaltyFundsAdded(MainWindow win)
        {
            InitializeComponent();
            winMain = win;

            updateUI();
       }

        public void updateUI()
        {
            // The total shown is the current balance plus the selected amount, e.g. a balance of
            // 12.50 with 10 selected shows 22.50; inserted cash is not added into this figure.
            decimal total = (decimal)winMain.CurrentLoyaltyAmount + winMain.LabelLoyaltySelected;

            // Either a selected amount or inserted cash counts as funds added. Offline, the
            // message says the amount will be added rather than that it has been added.
            if (winMain.LabelLoyaltySelected > 0 || winMain.LabelInsertedCashAmount > 0)
            {
                if (winMain.KioskOnline)
                    tbAddLoyaltyCash.Text = "Funds have been added";
                else
                    tbAddLoyaltyCash.Text = "This amount will be added to your current balance";
            }
            else
            {
                tbAddLoyaltyCash.Text = "No funds were added.";
            }

            tbLoyaltyTotalLarge.Text = tbLoyaltyTotalSmall.Text = CurrencyUtilities.FormatAmount(total);
            // Offline, only the large total stays visible; the small total and both balance labels
            // are hidden.
            tbLoyaltyTotalSmall.Visibility = winMain.KioskOnline ? Visibility.Visible : Visibility.Hidden;
            tbCardBalanceLabel.Visibility = winMain.KioskOnline ? Visibility.Visible : Visibility.Hidden;
            tbBalanceText.Visibility = winMain.KioskOnline ? Visibility.Visible : Visibility.Hidden;
            // Clearing first forces the shared camera element to be re-assigned even when it is
            // already this control's content.
            ctCamera.Content = null;
            ctCamera.Content = winMain.camKioskCamera;
            rectLogo.Fill = winMain.logo;
            this.UpdateLayout();
        }
        private void gotoScreen(WindowOperationArgs args)
        {
            if (changeScreen != null)
                changeScreen(this, args);
        }


        #region Button Handlers
        private void btnCartCheckout_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.SHOPPING_CART));
        }

        private void btnProductSearch_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.PRODUCT_SEARCH));
        }

        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            if (EndSession != null)
                EndSession(this, EventArgs.Empty);
        }

        private void btnLoyalty_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnContinueShopping_Click(object sender, RoutedEventArgs e)
        {
            // Continuing goes to the cart when it holds items, otherwise to product search.
            if (winMain.CurrentShoppingCart.Count > 0)
                gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.SHOPPING_CART));
            else
                gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.PRODUCT_SEARCH));
        }

        #endregion
    }
}
