/*
 * Confirmation dialog for saving temperature settings, which reports the user's choice through the
 * Accepted or Canceled event and does nothing else.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for SaveTempsConfirmation.xaml
    /// </summary>
    public partial class SaveTempsConfirmation : Window
    {
        public event EventHandler<EventArgs> Accepted;
        public event EventHandler<EventArgs> Canceled;

        public SaveTempsConfirmation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raises Accepted if anything is subscribed. The dialog does not close itself, so that is
        /// left to the listener.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (Accepted != null)
            {
                Accepted(this, EventArgs.Empty);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (Canceled != null)
            {
                Canceled(this, EventArgs.Empty);
            }
        }
    }
}
