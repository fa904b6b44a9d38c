/*
 * Operator screen for the kiosk's DEX and vending functions that shows when cash was last
 * collected, lets the operator record a cash collection, logs simulated bill insertions, and asks
 * the host to switch screens. Navigation buttons do not open windows themselves; they raise
 * changeScreen with an operation code, and the subscriber acts on it. Posting a cash collection
 * runs the middleware call on a background task and then returns to the UI thread to restore the
 * button and re-read the last collection time from the database.
 */
using DBDataLayerV2;
using NLog;
using SearchResultControl;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for DexVirtualMachines.xaml
    /// </summary>
    public partial class DexVirtualMachines : Window
    {
        /// <summary>
        /// Main window passed to the constructor; it is stored here and not used elsewhere in this
        /// class.
        /// </summary>
        MainWindow winMain;

        /// <summary>
        /// While a cash collection request is running, the button uses textActive and buttonActive.
        /// It switches back to textNormal and buttonNormal when the request finishes.
        /// </summary>
        private SolidColorBrush textActive = Brushes.Black;
        private SolidColorBrush textNormal = Brushes.White;
        private SolidColorBrush buttonActive = Brushes.White;
        private SolidColorBrush buttonNormal = new SolidColorBrush(Color.FromArgb(255, 0, 188, 212));
         //cashbox
        private DateTime LastCashCollection = DateTime.MinValue;

        private static Logger logger = LogManager.GetCurrentClassLogger();

        public event EventHandler<WindowOperationArgs> changeScreen;

        //constructor
        public DexVirtualMachines(MainWindow win)
        {
            // Controls must exist before UpdateLastCashCollection writes to tbLastCashCollection,
            // so InitializeComponent runs first.
            InitializeComponent();
            winMain = win;
            UpdateLastCashCollection();

            // The stkMockBillValidator panel is collapsed every time the window is built.
            stkMockBillValidator.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Reads the newest CASH_COLLECTION timestamp from tblDexEvents and shows it in the label.
        /// This runs synchronously, so it must be called on the UI thread.
        /// </summary>
        private void UpdateLastCashCollection()
        {
            using (var context = new EvtaVanDBContextV2())
            {
                // With no matching rows, FirstOrDefault returns DateTime.MinValue, and the label
                // below shows "Never".
                LastCashCollection =
                    context.tblDexEvents
                    .Where(x => x.EventType == "CASH_COLLECTION")
                    .OrderByDescending(x => x.TimeStamp)
                    .Select(x => x.TimeStamp)
                    .FirstOrDefault();

                tbLastCashCollection.Text = "Last Cash Collection: " + (LastCashCollection == DateTime.MinValue ? "Never" : LastCashCollection.ToString());
            }
        }

        private void gotoScreen(WindowOperationArgs args)
        {
            // Raises the event only when there is a subscriber; with none, the button does
            // nothing.
            if (changeScreen != null)
            {
                changeScreen(this, args);
            }
        }

        private void btnDex_Click(object sender, RoutedEventArgs e)
        {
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
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.RESTART_KIOSK));
        }

        private void btnDashboard_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.OPERATOR_DASHBOARD));
        }

        private void btnPostCashCollection_Click(object sender, RoutedEventArgs e)
        {
            btnPostCashCollection.Content = "Processing Request Please Wait . . .";
            btnPostCashCollection.Foreground = textActive;
            btnPostCashCollection.Background = buttonActive;

            // The middleware call runs off the UI thread so the "Please Wait" text can render
            // while the request is in progress.
            Task.Factory.StartNew(() =>
            {
                DoPostCashCollection();
            });
        }

        private void DoPostCashCollection()
        {
            // A failed post is only logged. The UI below is restored and the label refreshed in
            // either case.
            if (!KioskMiddlewareWorker.PostCashCollection())
                logger.Error("User selected Cash Collection failure");

            // WPF controls can only be touched on their owning thread, so the background task
            // marshals the reset back through the Dispatcher.
            this.Dispatcher.Invoke(() =>
            {
                UpdateLastCashCollection();
                btnPostCashCollection.Content = "Post Cash Collection";
                btnPostCashCollection.Foreground = textNormal;
                btnPostCashCollection.Background = buttonNormal;
            });
        }

        private void btnInsertCash_Click(object sender, RoutedEventArgs e)
        {
            // Each insert-cash button stores its bill value as a string in Tag, which becomes part
            // of the event type.
            var tagValue = (string)((Button)sender).Tag;

            using (DatabaseDataAccessV2 _DBLayerV2 = new DatabaseDataAccessV2())
            {
                // For example, a Tag of "5" records the event type DEX_BILL_ADDED_5 with the
                // current time.
                _DBLayerV2.AddDexEvent("N/A", "DEX_BILL_ADDED_" + tagValue, DateTime.Now);
            }

            logger.Info("Bill Validator {0:C} inserted", tagValue);
        }

    }
}
