using System.Windows.Controls;

namespace SearchResultControl
{
    /// <summary>
    /// Interaction logic for ReceiptListItem.xaml
    /// </summary>
    public partial class ReceiptListItem : UserControl
    {
        /// <summary>
        /// The price shown is the line total, quantity times the unit price.
        /// </summary>
        public ReceiptListItem(string name, int quantity, double price, string id)
        {
            InitializeComponent();

            tbQuantity.Text = quantity.ToString();
            tbProductName.Text = name;
            tbPrice.Text = "$" + (quantity * price).ToString("0.00");
        }
    }
}
