/*
 * Links one barcode string to a product by product ID, with its own record number; the
 * parameterless constructor zeroes both numbers and empties the barcode.
 */
namespace DBDataLayerV2
{
    public class ProductBarcode
    {
        public int RecordID { get; set; }
        public int ProductID { get; set; }
        public string Barcode { get; set; }

        public ProductBarcode()
        {
            RecordID = 0;
            ProductID = 0;
            Barcode = "";
        }

        public ProductBarcode(int ID, int productID, string barcode)
        {
            RecordID = ID;
            ProductID = productID;
            Barcode = barcode;
        }
    }
}
