/*
 * Shows a declined-credit message and reports the customer's choice through Canceled or AddCash.
 * ShowAddFunds decides whether the add-cash button is offered.
 */
using System;
using System.Windows;

namespace KioskUI
{
    public partial class CreditDeclined : Window
    {
        public event EventHandler Canceled;
        public event EventHandler AddCash;

        public CreditDeclined()
        {
            InitializeComponent();
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Canceled != null)
                Canceled(this, EventArgs.Empty);
        }
        /// <summary>
        /// The title goes to tbInstructions and the message goes to tbQuestion.
        /// </summary>
        public void SetText(string title, string message)
        {
            tbInstructions.Text = title;
            tbQuestion.Text = message;
        }
        public void ShowAddFunds(bool show)
        {
            if (show)
            {
                btnAddCash.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden keeps the button's layout space, unlike Collapsed.
                btnAddCash.Visibility = Visibility.Hidden;
            }
        }
        private void btnAddCash_Click(object sender, RoutedEventArgs e)
        {
            if (AddCash != null)
                AddCash(this, EventArgs.Empty);
        }
    }
}
