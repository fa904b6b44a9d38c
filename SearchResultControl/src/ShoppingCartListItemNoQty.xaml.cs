using System;
using System.Windows;
using System.Windows.Controls;

namespace SearchResultControl
{
    /// <summary>
    /// Interaction logic for ShoppingCartListItemNoQty.xaml
    /// </summary>
    public partial class ShoppingCartListItemNoQty : UserControl
    {
        /// <summary>
        /// Raised by the X button with the count lowered by one; the cart removes one unit and
        /// this row.
        /// </summary>
        public event EventHandler<ShoppingCartItemEventArgs> ItemAmountChanged;

        private string ItemID;
        private int ItemCount;

        /// <summary>
        /// The row shows no count; the price shown is the unit price.
        /// </summary>
        public ShoppingCartListItemNoQty(string name, int quantity, double price, string id)
        {
            InitializeComponent();

            ItemID = id;
            ItemCount = quantity;

            tbProductName.Text = name;
            tbPrice.Text = "$" + price.ToString("0.00");
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (ItemCount > 0)
                ItemCount--;

            if (ItemAmountChanged != null)
                ItemAmountChanged(this, new ShoppingCartItemEventArgs(ItemID, ItemCount));
        }
    }
}
