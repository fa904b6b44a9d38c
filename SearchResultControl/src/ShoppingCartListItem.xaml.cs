using System;
using System.Windows;
using System.Windows.Controls;

namespace SearchResultControl
{
    /// <summary>
    /// Product id and the row's new count, sent as the argument of ItemAmountChanged.
    /// </summary>
    public class ShoppingCartItemEventArgs : EventArgs
    {
        public string ItemID
        {
            get; private set;
        }
        public int ItemCount
        {
            get; private set;
        }

        public ShoppingCartItemEventArgs(string ID, int count)
        {
            ItemID = ID;
            ItemCount = count;
        }
    }
    /// <summary>
    /// Interaction logic for ShoppingCartListItem.xaml
    /// </summary>
    public partial class ShoppingCartListItem : UserControl
    {
        /// <summary>
        /// Raised after every +/- press with the new count. A count of 0 asks for the row to go.
        /// </summary>
        public event EventHandler<ShoppingCartItemEventArgs> ItemAmountChanged;

        private string ItemID;
        private int ItemCount;
        private double Price;

        public ShoppingCartListItem(string name, int quantity, double price, string id)
        {
            InitializeComponent();

            ItemID = id;
            ItemCount = quantity;
            Price = price;

            tbProductName.Text = name;
            UpdateUI();
        }

        /// <summary>
        /// The price shown is the line total, count times the unit price.
        /// </summary>
        private void UpdateUI()
        {
            tbQuantity.Text = ItemCount.ToString();
            tbPrice.Text = "$" + (ItemCount * Price).ToString("0.00");
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            ItemCount++;
            UpdateUI();

            if (ItemAmountChanged != null)
                ItemAmountChanged(this, new ShoppingCartItemEventArgs(ItemID, ItemCount));
        }

        private void btnSubtract_Click(object sender, RoutedEventArgs e)
        {
            if (ItemCount > 0)
                ItemCount--;
            UpdateUI();

            if (ItemAmountChanged != null)
                ItemAmountChanged(this, new ShoppingCartItemEventArgs(ItemID, ItemCount));
        }
    }
}
