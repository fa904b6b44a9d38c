/*
 * Shows one planogram product as a row: its name, the area id as given, and price and tax as
 * dollar amounts with two decimals, so 2.5 shows as $2.50.
 */
using System.Windows.Controls;

namespace SearchResultControl
{
    /// <summary>
    /// Interaction logic for PlanogramProduct.xaml
    /// </summary>
    public partial class PlanogramProduct : UserControl
    {
        public string ProductName { get; private set; }

        public PlanogramProduct(string name, string areaId, double price, double tax)
        {
            InitializeComponent();

            ProductName = name;

            tbProductName.Text = ProductName;
            tbAreaID.Text = areaId;
            tbPrice.Text = "$" + price.ToString("0.00");
            tbTax.Text = "$" + tax.ToString("0.00");
        }
    }
}
