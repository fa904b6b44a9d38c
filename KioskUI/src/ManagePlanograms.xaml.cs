/*
 * Operator screen that lists the kiosk's products from the local database and can pull updated
 * product data from the middleware. UpdateUI rebuilds the list from DatabaseDataAccessV2 as a
 * header row followed by product rows sorted by name, then resets the refresh button. The refresh
 * button switches to a busy style, clears the list and runs GetPlanograms on a background task.
 * That task fetches products for this kiosk, imports any it receives, then returns to the UI
 * thread to rebuild the list, and a failure on the task also ends in UpdateUI. The remaining
 * buttons only raise changeScreen with an operator operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Drawing;
using DBDataLayerV2;
using SearchResultControl;
using KioskMiddleware.Database;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for ManagePlanograms.xaml
    /// </summary>
    public partial class ManagePlanograms : Window
    {
        public event EventHandler<WindowOperationArgs> changeScreen;
        private MainWindow winMain;
        /// <summary>
        /// Busy style: black text on a white background while a refresh runs.
        /// </summary>
        System.Windows.Media.SolidColorBrush textActive = System.Windows.Media.Brushes.Black;
        System.Windows.Media.SolidColorBrush textNormal = System.Windows.Media.Brushes.White;
        System.Windows.Media.SolidColorBrush buttonActive = System.Windows.Media.Brushes.White;
        /// <summary>
        /// Normal style: white text on an opaque custom colour, restored by UpdateUI and
        /// GetPlanograms.
        /// </summary>
        System.Windows.Media.SolidColorBrush buttonNormal = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)255, (byte)0, (byte)188, (byte)212));         
        public ManagePlanograms(MainWindow win)
        {
            InitializeComponent();
            // UpdateUI touches only the database and this window's controls, not winMain, so it
            // can run before winMain is assigned.
            UpdateUI();
            winMain = win;
        }
        public void UpdateUI()
        {
            // The data access object is disposed at the end of this block, after all rows have
            // been built from its results.
            using (DatabaseDataAccessV2 dataAccess = new DatabaseDataAccessV2())
            {
                DBDataLayerV2.Product[] products = dataAccess.GetAllProducts();
                // Cleared before rebuilding so repeated calls do not append duplicate rows.
                spPlanogramProducts.Children.Clear();

                List<PlanogramProduct> plans = new List<PlanogramProduct>();
                foreach (DBDataLayerV2.Product product in products)
                {
                    // Each row is built from the product's name, area, price and tax only.
                    PlanogramProduct prod = new PlanogramProduct(product.Name, product.AreaID, product.Price, product.Tax);
                    plans.Add(prod);
                }
                // Sorting uses culture-sensitive CompareTo on the name, so a product with
                // a null name would throw here.
                plans.Sort(delegate (PlanogramProduct a, PlanogramProduct b)
                {
                    return (a.ProductName.CompareTo(b.ProductName));
                });
                //insert the header in.
                spPlanogramProducts.Children.Add(new PlanogramProductHeader());
                // Rows follow the header in sorted order, so the header is always the first child.
                foreach (PlanogramProduct plan in plans)
                {
                    spPlanogramProducts.Children.Add(plan);
                }
            }            
            // Scrolls back to the top because the list content was just replaced.
            svPlanogramProducts.ScrollToHome();
            btnGetUpdatedPlanograms.Content = "Get All Updated Planograms";
            btnGetUpdatedPlanograms.Foreground = textNormal;
            btnGetUpdatedPlanograms.Background = buttonNormal;
        }
        private void btnGetUpdatedPlanograms_Click(object sender, RoutedEventArgs e)
        {
            btnGetUpdatedPlanograms.Content = "Processing Request Please Wait . . .";
            btnGetUpdatedPlanograms.Foreground = textActive;
            btnGetUpdatedPlanograms.Background = buttonActive;
            // Clears the list at once so stale rows are not shown while the fetch runs.
            spPlanogramProducts.Children.Clear();
            // do in a seperate thread
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Runs off the UI thread, so GetPlanograms must not touch controls directly.
                    GetPlanograms();
                }
                catch (Exception)
                {
                    // Restore the button and reload the local list so the screen is usable again.
                    Dispatcher.Invoke(new Action(() => UpdateUI()));
                }
            });            
        }
        private void GetPlanograms()
        {
            var client = KioskMiddlewareWorker.GetClient();
            var kiosk = KioskMiddlewareWorker.GetKioskInformation();
            List<KioskMiddleware.Database.Product> products = client.GetProducts(kiosk.Name);
            // An empty result skips the import, but the list is still reloaded from the local
            // database below. A null result would throw here and be handled by the catch in the
            // click handler.
            if (products.Any())
            {
                KioskMiddlewareWorker.ImportProducts(products, true);
            }
            // Control updates are marshalled back to the UI thread, and Invoke blocks the worker
            // until they finish.
            Dispatcher.Invoke(new Action(() =>
            {
                btnGetUpdatedPlanograms.Content = "Get All Updated Planograms";
                btnGetUpdatedPlanograms.Foreground = textNormal;
                btnGetUpdatedPlanograms.Background = buttonNormal;
                // Rebuilds from the local database, so the list shows whatever the import wrote.
                UpdateUI();
            }));
        }
        private void gotoScreen(WindowOperationArgs args)
        {
            if (changeScreen != null)
            {
                // The window passes itself as sender along with the requested operator operation.
                changeScreen(this, args);
            }
        }
        private void btnDex_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.DEX_VIRTUAL_MACHINES));
        }
        private void btnManagePlanogram_Click(object sender, RoutedEventArgs e)
        {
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
    }
}
