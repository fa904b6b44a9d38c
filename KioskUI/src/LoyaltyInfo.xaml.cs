/*
 * Shows the loyalty card balance and offers navigation to the cart, product search or adding
 * funds. The constructor only stores the main window. The camera, logo and balance appear only
 * after updateUI is called, so the owner must call it before showing the screen. Navigation and
 * Home are reported through changeScreen and EndSession for the subscriber to act on.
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
    /// Interaction logic for LoyaltyInfo.xaml
    /// </summary>
    public partial class LoyaltyInfo : Window
    {
        public event EventHandler<WindowOperationArgs> changeScreen;
        public event EventHandler<System.EventArgs> EndSession;

        public MainWindow winMain;

        public LoyaltyInfo(MainWindow win)
        {
            InitializeComponent();
            winMain = win;
        }

        /// <summary>
        /// currentAmount is displayed as given, so the caller formats it. When Online is false the
        /// amount is ignored and a two-line unavailable message is shown instead.
        /// </summary>
        public void updateUI(string currentAmount, bool Online)
        {
            // Clearing first forces the shared camera element to be re-assigned even if this
            // control already holds it.
            ctCamera.Content = null;
            ctCamera.Content = winMain.camKioskCamera;
            rectLogo.Fill = winMain.logo;
            if (Online)
            {
                tbLoyaltyBalance.Text = currentAmount;
            }
            else
            {
                tbLoyaltyBalance.Text = "Balance Unavailable" + Environment.NewLine + "Continue Shopping"; 
            }
            this.UpdateLayout();
        }
        private void gotoScreen(WindowOperationArgs args)
        {
            if (changeScreen != null)
                changeScreen(this, args);
        }

        

        #region Button Handlers

        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            if (EndSession != null)
                EndSession(this, EventArgs.Empty);
        }

        private void btnLoyalty_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnCartCheckout_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.SHOPPING_CART));
        }

        private void btnProductSearch_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.PRODUCT_SEARCH));
        }

        private void btnAddFunds_Click(object sender, RoutedEventArgs e)
        {
            // Adding funds opens payment selection in the mode that allows both card and cash.
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.PAYMENT_SELECT, PaymentMode.CARD_AND_CASH));
        }

        #endregion
    }
}
