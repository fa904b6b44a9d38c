/*
 * A screen that offers email or mobile as the contact method, plus back and cancel buttons. Each
 * of its four buttons raises the matching event with empty arguments. The screen keeps no state,
 * so the subscriber decides which screen comes next.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for LoyaltyCardCommSelect.xaml
    /// </summary>
    public partial class LoyaltyCardCommSelect : Window
    {
        public event EventHandler<EventArgs> EmailSelected;
        public event EventHandler<EventArgs> MobileSelected;
        public event EventHandler<EventArgs> GoBack;
        public event EventHandler<EventArgs> Cancel;

        public LoyaltyCardCommSelect()
        {
            InitializeComponent();
        }

        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click does nothing, because of the null check.
            if (this.EmailSelected != null)
                this.EmailSelected(this, EventArgs.Empty);
        }

        private void btnMobile_Click(object sender, RoutedEventArgs e)
        {
            if (this.MobileSelected != null)
                this.MobileSelected(this, EventArgs.Empty);
        }

        private void btnGoBack_Click(object sender, RoutedEventArgs e)
        {
            if (this.GoBack != null)
                this.GoBack(this, EventArgs.Empty);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (this.Cancel != null)
                this.Cancel(this, EventArgs.Empty);
        }
    }
}
