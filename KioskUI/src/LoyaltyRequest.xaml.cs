/*
 * A loyalty-card prompt screen: updateUI fills it from the shared MainWindow with the camera view,
 * logo, loyalty card name and fingerprint setting, and its buttons either raise changeScreen with
 * a target operation, raise EndSession, or ask MainWindow to open the fingerprint manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for LoyaltyRequest.xaml
    /// </summary>
    public partial class LoyaltyRequest : Window
    {
        public MainWindow winMain;
        /// <summary>
        /// Raised through gotoScreen; with no subscriber a navigation button does nothing.
        /// </summary>
        public event EventHandler<WindowOperationArgs> changeScreen;
        public event EventHandler<EventArgs> EndSession;
       
        public LoyaltyRequest(MainWindow win)
        {
            InitializeComponent();
            winMain = win;
            updateUI();
        }
        public void updateUI()
        {
            // Clears the host before assigning the camera control that MainWindow holds and that
            // other screens also display.
            ctCamera.Content = null;
            ctCamera.Content = winMain.camKioskCamera;
            rectLogo.Fill = winMain.logo;
            // The card name sits on its own line; a name such as "Gold" gives "Please swipe",
            // "Gold" and "card to continue" on three lines.
            tbCardType.Text = String.Format(String.Format("Please swipe{0}{1}{2}card to continue", Environment.NewLine, winMain.LoyaltyCardName, Environment.NewLine));
            if (winMain.FingerprintsEnabled)
            {
                btnUseFingerprint.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden, unlike Collapsed, keeps the button's layout space, so the rest of the
                // screen does not shift.
                btnUseFingerprint.Visibility = Visibility.Hidden;
            }
            // Forces an immediate layout pass so the new content and visibility are measured and
            // arranged now.
            UpdateLayout();
        }
        private void gotoScreen(WindowOperationArgs args)
        {
            if (changeScreen != null)
            {
                changeScreen(this, args);
            }
        }
        private void btnProductSearch_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.PRODUCT_SEARCH));
        }
        private void btnCartCheckout_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.SHOPPING_CART));
        }
        private void btnLoyalty_Click(object sender, RoutedEventArgs e)
        {

        }
        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            if (EndSession != null)
            {
                // Home ends the session instead of navigating; whoever handles EndSession decides
                // what follows.
                EndSession(this, new EventArgs());
            }
        }

        private void btnUseFingerprint_Click(object sender, RoutedEventArgs e)
        {
            // Goes straight to MainWindow in REPLENISHMENT mode rather than through changeScreen.
            winMain.ShowfingerprintManager(new FingerprintOperation(FingerprintMode.REPLENISHMENT));
        }
    }
}
