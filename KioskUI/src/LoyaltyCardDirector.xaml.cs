/*
 * An entry screen that points to the loyalty website, with buttons to start signup or cancel, each
 * of which only raises its event. The constructor does not fill in the website, so UpdateUI must
 * be called before the screen is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for LoyaltyCardDirector.xaml
    /// </summary>
    public partial class LoyaltyCardDirector : Window
    {
        public event EventHandler<EventArgs> StartSignup;
        public event EventHandler<EventArgs> UserCanceled;

        public MainWindow winMain;

        public LoyaltyCardDirector(MainWindow win)
        {
            InitializeComponent();
            this.winMain = win;
        }

        public void UpdateUI()
        {
            // The website text is read fresh from the main window on each call.
            this.tbLoyaltyWebsite.Text = this.winMain.LoyaltyCardWebsite;
        }

        private void btnHere_Click(object sender, RoutedEventArgs e)
        {
            if (this.StartSignup != null)
                this.StartSignup(this, EventArgs.Empty);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (this.UserCanceled != null)
                this.UserCanceled(this, EventArgs.Empty);
        }
    }
}
