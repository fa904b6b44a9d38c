/*
 * Lets the user pick a mobile carrier from the list held by the main window. UpdateUI and
 * SelectCarrier both rebuild the stack panel with one CellCarrierItem per carrier. UpdateUI leaves
 * Next disabled, while SelectCarrier marks the item with the given ID as active, enables Next and
 * scrolls toward it. Clicking an item stores the matching carrier on MainWindow.LoyaltyCardCarrier
 * and rebuilds through SelectCarrier, so the highlight follows the choice. Next and Go back only
 * raise their events.
 */
using SearchResultControl;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for LoyaltyCardCarrier.xaml
    /// </summary>
    public partial class LoyaltyCardCarrier : Window
    {
        public event EventHandler<EventArgs> Continue;
        public event EventHandler<EventArgs> GoBack;

        private MainWindow winMain;



        public LoyaltyCardCarrier(MainWindow win)
        {
            this.InitializeComponent();
            this.winMain = win;
            this.UpdateUI();
        }

        public void SelectCarrier(int ID)
        {
            // Handlers are detached before the old items are cleared, so discarded items no longer
            // call back into this window. Every child is cast to CellCarrierItem.
            foreach (CellCarrierItem item in this.spProviders.Children)
                item.CarrierSelected -= Item_CarrierSelected;
            spProviders.Children.Clear();

            foreach (CellPhoneCarrier carrier in this.winMain.Carriers)
            {
                CellCarrierItem item = new CellCarrierItem(carrier.CarrierID, carrier.CarrierName);
                item.CarrierSelected += Item_CarrierSelected;

                if (item.CarrierInfo.CarrierID == ID)
                {
                    item.SetActive();
                    // Next is only enabled here when some carrier's ID matches. Otherwise it keeps
                    // its previous state.
                    this.btnNext.IsEnabled = true;
                }

                spProviders.Children.Add(item);
            }

            
            // IDs up to 7 need no scrolling. ID 10 scrolls by (10 - 7) * 45 = 135 units.
            if(ID > 7)
            {
                this.svProviders.ScrollToVerticalOffset((ID - 7) * 45);
            }
        }

        public void UpdateUI()
        {
            spProviders.Children.Clear();

            foreach (CellPhoneCarrier carrier in this.winMain.Carriers)
            {
                CellCarrierItem item = new CellCarrierItem(carrier.CarrierID, carrier.CarrierName);
                item.CarrierSelected += Item_CarrierSelected;
                
                spProviders.Children.Add(item);
            }

            // Next stays disabled until a carrier is picked.
            this.btnNext.IsEnabled = false;
        }

        private void Item_CarrierSelected(object sender, SelectedCarrierInfo e)
        {
            this.btnNext.IsEnabled = true;

            // FirstOrDefault stores null when no carrier has that ID.
            this.winMain.LoyaltyCardCarrier = this.winMain.Carriers.Where(x => x.CarrierID == e.CarrierID).FirstOrDefault();
            SelectCarrier(e.CarrierID);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (this.Continue != null)
                this.Continue(this, EventArgs.Empty);
        }

        private void btnGoBack_Click(object sender, RoutedEventArgs e)
        {
            if (this.GoBack != null)
                this.GoBack(this, EventArgs.Empty);
        }
    }
}
