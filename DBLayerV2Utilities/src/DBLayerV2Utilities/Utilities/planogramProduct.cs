/*
 * Plain data holder for one planogram product: prices with and without tax, tax amount,
 * identifiers, barcodes, selection and category numbers.
 */
using System.Collections.Generic;

namespace DBLayerV2Utilities.Utilities
{
    public class planogramProduct
    {
        public double Price;
        public double PriceWTax;
        public double TaxAmount;
        public string ID;
        public string Name;
		public List<string> Barcodes;
		public string Selection;
		public int []Categories;
    }
}
