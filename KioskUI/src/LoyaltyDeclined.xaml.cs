/*
 * Shows a declined loyalty-card purchase with its amount and the card balance. The customer's
 * choice goes back to the owner through two events, AddFundsToCard or Canceled; each is raised
 * only when something has subscribed, so with no subscriber the click does nothing.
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
using System.ServiceModel;
using WpfKb;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for LoyaltyDeclined.xaml
    /// </summary>
    public partial class LoyaltyDeclined : Window
    {
        public event EventHandler<System.EventArgs> Canceled;
        public event EventHandler<System.EventArgs> AddFundsToCard;

        public LoyaltyDeclined()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both strings are shown as given, so the caller formats them; only the balance line gets
        /// a label prefix.
        /// </summary>
        public void UpdateUI(string purchaseAmount, string cardAmount)
        {
            tbInfoLine2.Text = purchaseAmount;
            tbInfoLine4.Text = "Current card balance: " + cardAmount;
        }

        private void btnAddFundsToCard_Click(object sender, RoutedEventArgs e)
        {
            if (AddFundsToCard != null)
                AddFundsToCard(this, EventArgs.Empty);
        }

        private void btnCancelTransaction_Click(object sender, RoutedEventArgs e)
        {
            if (Canceled != null)
                Canceled(this, EventArgs.Empty);
        }
    }
}
