/*
 * Confirms a chosen loyalty top-up of 5, 10, 20 or 50 before payment, using the main window's
 * current balance, selected amount and card name. updateUI runs at construction and shows only the
 * button that matches the selection. Pay Now moves to the card swipe screen and Go Back to the
 * refill screen, both through changeScreen, while Home raises EndSession.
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
    /// Interaction logic for LoyaltyPayment.xaml
    /// </summary>
    public partial class LoyaltyPayment : Window
    {
        public event EventHandler<WindowOperationArgs> changeScreen;
        public event EventHandler<System.EventArgs> EndSession;

        public MainWindow winMain;

        public LoyaltyPayment(MainWindow win)
        {
            InitializeComponent();
            winMain = win;

            updateUI();
        }

        public void updateUI()
        {
            tbLoyaltyTotal.Text = CurrencyUtilities.FormatAmount(winMain.CurrentLoyaltyAmount);

            // Every amount button starts hidden, so at most one is visible after the checks below.
            btnAdd5.Visibility = btnAdd10.Visibility = btnAdd20.Visibility = btnAdd50.Visibility = Visibility.Hidden;

            // Only an exact match shows a button and sets the details text. For any other amount,
            // such as 15, all four buttons stay hidden and the details text keeps whatever it held
            // before.
            if (winMain.LabelLoyaltySelected == decimal.Parse("5"))
            {
                btnAdd5.Visibility = Visibility.Visible;
                // LoyaltyCardName fills the placeholder, e.g. a card name of Rewards gives "You
                // are adding $5 to your Rewards card".
                tbAddLoyaltyCashDetails.Text = string.Format("You are adding $5 to your {0} card", winMain.LoyaltyCardName);
            }
            else if (winMain.LabelLoyaltySelected == decimal.Parse("10"))
            {
                btnAdd10.Visibility = Visibility.Visible;
                tbAddLoyaltyCashDetails.Text = string.Format("You are adding $10 to your {0} card", winMain.LoyaltyCardName);
            }
            else if (winMain.LabelLoyaltySelected == decimal.Parse("20"))
            {
                btnAdd20.Visibility = Visibility.Visible;
                tbAddLoyaltyCashDetails.Text = string.Format("You are adding $20 to your {0} card", winMain.LoyaltyCardName);
            }
            else if (winMain.LabelLoyaltySelected == decimal.Parse("50"))
            {
                btnAdd50.Visibility = Visibility.Visible;
                tbAddLoyaltyCashDetails.Text = string.Format("You are adding $50 to your {0} card", winMain.LoyaltyCardName);
            }

            // Clearing first forces the shared camera element to be re-assigned even if this
            // control already holds it.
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

        private void btnPayNow_Click(object sender, RoutedEventArgs e)
        {
            // Payment is collected on the card swipe screen, with swipe detection set to credit.
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.CARD_SWIPE_ANIMATION, CardSwipeDetectionType.CREDIT));
        }

        private void btnGoBack_Click(object sender, RoutedEventArgs e)
        {
            // Go Back leads to the loyalty refill screen.
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_REFILL));
        }
        #endregion
    }
}
