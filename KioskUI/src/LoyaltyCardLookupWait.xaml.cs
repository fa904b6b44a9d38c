/*
 * A waiting screen. Its constructor starts a one-second DispatcherTimer, and the first tick calls
 * LookupLoyaltyUser on the main window and then stops the timer. The lookup therefore runs once,
 * on the UI dispatcher, about a second after the screen is created.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for LoyaltyCardLookupWait.xaml
    /// </summary>
    public partial class LoyaltyCardLookupWait : Window
    {
        private MainWindow winMain;
        private System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();

        public LoyaltyCardLookupWait(MainWindow win)
        {
            InitializeComponent();
            this.winMain = win;
            this.timer.Interval = new TimeSpan(0, 0, 1);
            this.timer.Tick += new EventHandler(this.TimerDone);
            this.timer.Start();
        }

        private void TimerDone(object sender, EventArgs e)
        {
            this.winMain.LookupLoyaltyUser();
            this.timer.Stop();
        }
    }
}
