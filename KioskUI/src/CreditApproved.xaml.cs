/*
 * Shows an approved credit amount with instructions that depend on the payment mode, and reports
 * the customer's choice through UserApproved or UserCanceled. The constructor fills the window
 * with the card name Loyalty, and SetApprovedAmount can refill it later with another amount and
 * card name.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace KioskUI
{
    public partial class CreditApproved : Window
    {
        private double _approvedAmount;
        private string _loyaltyCardName;

        public event EventHandler<EventArgs> UserCanceled;
        public event EventHandler<EventArgs> UserApproved;

        public double ApprovedAmount
        {
            get
            {
                return _approvedAmount;
            }
            private set
            {
                _approvedAmount = value;
            }
        }
        public string CardName
        {
            get
            {
                return _loyaltyCardName;
            }
            private set
            {
                _loyaltyCardName = value;
            }
        }
        /// <summary>
        /// Formats the amount with CurrencyUtilities and keeps the raw value in ApprovedAmount. A
        /// mode other than CARDS_ONLY or CARD_AND_CASH leaves the previous instructions unchanged.
        /// </summary>
        public void SetApprovedAmount(double approvedAmount, PaymentMode mode, string newCardName)
        {
            CardName = newCardName;
            tbApprovedAmount.Text = "$0.00";
            string amount = SeltaDor.CurrencyUtilities.FormatAmount(approvedAmount);
            ApprovedAmount = approvedAmount;
            tbApprovedAmount.Text = amount;
            switch (mode)
            {
                case PaymentMode.CARDS_ONLY:
                    tbInstructions.Text = string.Format("Your card has been{0}authorized for this amount", Environment.NewLine);
                    break;
                case PaymentMode.CARD_AND_CASH:
                    // CardName is set first, so this message uses the name just passed in.
                    tbInstructions.Text = string.Format("This amount will be added to the{0}{1} card", Environment.NewLine, CardName);
                    break;
            }
        }
        public CreditApproved(double approvedAmount, PaymentMode mode)
        {
            InitializeComponent();
            SetApprovedAmount(approvedAmount, mode, "Loyalty");
        }

        /// <summary>
        /// Shows $0.00 but leaves ApprovedAmount as it was.
        /// </summary>
        public void ResetText()
        {
            tbApprovedAmount.Text = "$0.00";
        }
        /// <summary>
        /// Raises nothing when no handler is subscribed, and the cancel handler behaves the same
        /// way.
        /// </summary>
        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            if (UserApproved != null)
                UserApproved(this, EventArgs.Empty);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (UserCanceled != null)
                UserCanceled(this, EventArgs.Empty);
        }
    }
}
