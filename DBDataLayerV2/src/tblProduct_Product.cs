/*
 * Stored product with area, name, selection, price, tax, tax rate and fee; the constructor starts
 * Barcodes empty rather than null, so barcodes can be added straight away.
 */
using System.Collections.Generic;

namespace DBDataLayerV2
{
    public class tblProduct_Product
    {
        public int ProductID { get; set; }
        public int AreaId { get; set; }
        public string Name { get; set; }
        public string Selection { get; set; }
        public double Price { get; set; }
        public double Tax { get; set; }
        public double TaxRate { get; set; }
        public double Fee { get; set; }
        public virtual ICollection<tblProductBarcodes_ProductBarcode> Barcodes { get; set; }

        public tblProduct_Product()
        {
            Barcodes = new List<tblProductBarcodes_ProductBarcode>();
        }
    }
}
