/*
 * Operator menu screen that offers a machine restart. Each navigation button raises changeScreen
 * with a WindowOperationArgs naming the target screen, so the listener decides which window to
 * show. The Yes button restarts Windows at once, and Cancel returns to the operator dashboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using KioskUI.Types;
using System.Diagnostics;
using KioskMiddleware.Webservice.Client;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for RestartKiosk.xaml
    /// </summary>
    public partial class RestartKiosk : Window
    {
        /// <summary>
        /// Single channel through which this window asks to switch screens. The subscriber acts on
        /// the operation carried in the args.
        /// </summary>
        public event EventHandler<WindowOperationArgs> changeScreen;

        public RestartKiosk()
        {
            InitializeComponent();
            UpdateUI();
        }

        public void UpdateUI()
        {
           
        }

        /// <summary>
        /// Raises changeScreen only when something has subscribed. With no subscriber, the button
        /// press does nothing.
        /// </summary>
        private void gotoScreen(WindowOperationArgs args)
        {
            if (changeScreen != null)
            {
                changeScreen(this, args);
            }
        }
      
        private void btnDex_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.DEX_VIRTUAL_MACHINES));
        }

        private void btnManagePlanogram_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.MANAGE_PLANOGRAMS));
        }
        private void btnTempAlerts_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.TEMPERATURE_ALERTS));
        }

        private void btnConfigureKiosk_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.CONFIGURE_KIOSK));
        }

        private void btnRestartKiosk_Click(object sender, RoutedEventArgs e)
        {
          
        }

        private void btnDashboard_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.OPERATOR_DASHBOARD));
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            // This restarts the machine at once, with no delay and no further prompt (-r).
            Process.Start("shutdown.exe", "-r -t 0");
        }

        /// <summary>
        /// Cancelling the restart goes back to the operator dashboard, the same target as the
        /// dashboard button.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.OPERATOR_DASHBOARD));
        }
    }
}
