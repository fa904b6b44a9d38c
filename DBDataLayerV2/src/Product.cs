/*
 * Describes a product for one machine: IDs, name, area, and price, tax, tax rate and fee as
 * doubles, plus its barcodes.
 */
namespace DBDataLayerV2
{
    public class Product
    {
        public int ProductID { get; set; }
        public int VirtualMachineID { get; set; }
        public string Name { get; set; }
        public string AreaID { get; set; }
        public double Price { get; set; }
        public double Tax { get; set; }
        public double TaxRate { get; set; }
        public double Fee { get; set; }
        public ProductBarcode[] ProductBarcodes { get; set; }

        /// <summary>
        /// ProductBarcodes starts null rather than empty, so code walking the barcodes must check
        /// for null first.
        /// </summary>
        public Product()
        {
            ProductID = 0;
            VirtualMachineID = 0;
            Name = "";
            AreaID = "";
            Price = 0.0;
            Tax = 0.0;
            TaxRate = 0.0;
            Fee = 0.0;
            ProductBarcodes = null;
        }
    }
}
