using System;
using System.Windows;
using System.Windows.Controls;

namespace SearchResultControl
{
    /// <summary>
    /// Interaction logic for SearchResultPopup.xaml
    /// </summary>
    public partial class SearchResultPopup : UserControl
    {
        /// <summary>
        /// Raised by the Add to Cart button. The count is read from ProductCount by the handler.
        /// </summary>
        public event RoutedEventHandler SearchProductSelected_Clicked;

        public string ProductID { get; private set; }
        public int ProductCount { get; private set; }

        /// <summary>
        /// A result that is not selectable shows no count or select buttons, so its count stays 0.
        /// </summary>
        public SearchResultPopup(string name, string id, string[] barcodes, double price, bool selectable)
        {
            InitializeComponent();

            ProductID = id;
            ProductCount = 0;

            tbProductName.Text = name;
            if (barcodes != null)
                tbBarcodes.Text = String.Join(", ", barcodes);
            tbPrice.Text = "$" + price.ToString("0.00");
            tbCount.Text = ProductCount.ToString();

            if (!selectable)
            {
                btnAdd.Visibility = Visibility.Hidden;
                btnSubtract.Visibility = Visibility.Hidden;
                tbCount.Visibility = Visibility.Hidden;
                btnSelect.Visibility = Visibility.Hidden;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            ProductCount++;
            tbCount.Text = ProductCount.ToString();
        }

        private void btnSubtract_Click(object sender, RoutedEventArgs e)
        {
            if (ProductCount > 0)
                ProductCount--;
            tbCount.Text = ProductCount.ToString();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            if (SearchProductSelected_Clicked != null)
                SearchProductSelected_Clicked(this, e);
        }
    }
}
