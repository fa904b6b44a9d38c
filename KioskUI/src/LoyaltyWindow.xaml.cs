/*
 * Loyalty top-up screen: updateUI shows the current loyalty balance, formatted as currency, along
 * with the shared camera view and logo. Each preset button stores an amount on MainWindow before
 * asking for the loyalty payment screen. The other buttons raise changeScreen for search or cart,
 * or EndSession for home. The event arguments carry only the operation, so the chosen amount
 * travels through winMain.LoyaltySelected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using KioskMiddleware.Database;
using SeltaDor;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for LoyaltyWindow.xaml
    /// </summary>
    public partial class LoyaltyWindow : Window
    {
        public MainWindow winMain;
        public event EventHandler<WindowOperationArgs> changeScreen;
        public event EventHandler<EventArgs> EndSession;

        public LoyaltyWindow(MainWindow win)
        {
            InitializeComponent();
            winMain = win;
            // updateUI reads winMain, so it must run after the field is set.
            updateUI();
        }
        public void updateUI()
        {
            // The balance is read from MainWindow on every call, so calling updateUI again
            // refreshes the shown total.
            tbLoyaltyTotal.Text = CurrencyUtilities.FormatAmount(winMain.CurrentLoyaltyAmount);
            ctCamera.Content = null;
            // Clears the host before assigning the camera control that MainWindow holds and shares
            // with other screens.
            ctCamera.Content = winMain.camKioskCamera;
            rectLogo.Fill = winMain.logo;
            UpdateLayout();
        }
        private void gotoScreen(WindowOperationArgs args)
        {
            if (changeScreen != null)
            {
                // The window passes itself as sender so the handler knows which screen asked to
                // move.
                changeScreen(this, args);
            }
        }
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
            {
                EndSession(this, new EventArgs());
            }
        }
        private void btnLoyalty_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnAdd5_Click(object sender, RoutedEventArgs e)
        {
            // Set before gotoScreen so the value is already in place when the changeScreen handler
            // runs; tapping this button leaves LoyaltySelected at 5 for the LOYALTY_PAYMENT
            // screen, and the buttons below do the same with 10, 20 and 50.
            winMain.LoyaltySelected = 5;
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_PAYMENT));
        }
        private void btnAdd10_Click(object sender, RoutedEventArgs e)
        {
            winMain.LoyaltySelected = 10;
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_PAYMENT));
        }
        private void btnAdd20_Click(object sender, RoutedEventArgs e)
        {
            winMain.LoyaltySelected = 20;
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_PAYMENT));
        }
        private void btnAdd50_Click(object sender, RoutedEventArgs e)
        {
            winMain.LoyaltySelected = 50;
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_PAYMENT));
        }
    }
}
