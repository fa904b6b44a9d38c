/*
 * A result screen for the signup. UpdateUI chooses the heading from the pass or fail flag and
 * shows the given message. OK only raises OKPressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for LoyaltyCardCompleted.xaml
    /// </summary>
    public partial class LoyaltyCardCompleted : Window
    {
        public event EventHandler<EventArgs> OKPressed;

        public LoyaltyCardCompleted()
        {
            InitializeComponent();
        }

        public void UpdateUI(bool passed, string message)
        {
            // Only the heading depends on the flag. The caller supplies the message text for
            // either outcome.
            if (passed)
                this.tbCongratulations.Text = "Congratulations!";
            else
                this.tbCongratulations.Text = "Sorry, there was a problem!";

            this.tbMessage.Text = message;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (this.OKPressed != null)
                this.OKPressed(this, EventArgs.Empty);
        }
    }
}
