/*
 * Shows the screen for a canceled transaction and reports the user's choice through events.
 * UpdateUI reads the main window's CashRefillMode to set the statement text and to decide whether
 * Start Over raises StartOver or GoToLoyalty.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace KioskUI
{
    public partial class TransactionCanceled : Window
    {
        public event EventHandler StartOver;
        public event EventHandler ContinueShopping;
        public event EventHandler GoToLoyalty;

        public MainWindow winMain;
        private Boolean LoyaltyMode;

        public TransactionCanceled(MainWindow win)
        {
            this.InitializeComponent();
            this.winMain = win;
            this.UpdateUI();
        }

        public void UpdateUI()
        {
            // In cash refill mode the card statement is blanked, and Start Over is sent to the
            // loyalty flow instead.
            if (winMain.CashRefillMode)
            {
                this.tbStatement1.Text = "";
                this.LoyaltyMode = true;
            }
            else
            {
                this.tbStatement1.Text = "Your card will not be charged";
                this.LoyaltyMode = false;
            }
        }

        private void btnStartOver_Click(object sender, RoutedEventArgs e)
        {
            // This uses the mode captured at the last UpdateUI, not the current CashRefillMode, so
            // UpdateUI must run again after the mode changes.
            if (LoyaltyMode == false)
            {
                // Each event is raised only when it has a subscriber.
                if (StartOver != null)
                    StartOver(this, EventArgs.Empty);
            }
            else
            {
                if (GoToLoyalty != null)
                    GoToLoyalty(this, EventArgs.Empty);
            }
        }

        private void btnContinueShopping_Click(object sender, RoutedEventArgs e)
        {
            if (ContinueShopping != null)
                ContinueShopping(this, EventArgs.Empty);
        }
    }
}
