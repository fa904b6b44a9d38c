/*
 * Barcode row linked to a product. Setting Product updates ProductID, which is read-only from
 * outside, and null clears it.
 */
namespace DBDataLayerV2
{
    public class tblProductBarcodes_ProductBarcode
    {
        public int RecordID { get; set; }
        private tblProduct_Product _product;
        public int? ProductID { get; private set; }
        public virtual tblProduct_Product Product
        {
            get
            {
                return _product;
            }
            set
            {
                _product = value;
                // A product with ID 7 sets ProductID to 7.
                ProductID = _product == null ? default(int?) : _product.ProductID;
            }
        }
        public string Barcode { get; set; }
    }
}
