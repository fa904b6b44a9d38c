/*
 * Builds an in-memory list of planogram entries from every product row in the database. Each row's
 * name, id and barcodes go into a KioskProduct, which is paired with the row's price, tax rate,
 * tax and area. Failures are logged, never thrown, so callers always get a list back.
 */
using DBDataLayerV2;
using KioskUI.Types;
using NLog;
using System.Collections.Generic;
using System.Linq;
namespace KioskUI
{
    public  class KioskProductPlanogramHelper
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        ///     Creates a KioskPlanogramProduct for each product in the DB
        ///     This should avoid having null products in the GetPlanogram polling
        /// </summary>
        public static List<KioskPlanogramProduct> GetAllKioskPlanogramProducts()
        {
            var kioskPlanogramProducts = new List<KioskPlanogramProduct>();
            try
            {
                using (var db = new EvtaVanDBContextV2())
                {
                    var products = db.tblProducts.Select(p => p).ToList();
                    if (products.Any())
                    {
                        foreach (var product in products)
                        {
                            var kioskProduct = new KioskProduct();
                            // Barcodes are read through the product's collection inside the using
                            // block, while the context is still open.
                            kioskProduct.setData(product.Name, product.ProductID.ToString(), product.Name, string.Empty, product.Barcodes.Select(x => x.Barcode).ToArray());

                            var kioskPlanogramProduct = new KioskPlanogramProduct(kioskProduct, product.Price, product.TaxRate, product.Tax, product.AreaId);

                            kioskPlanogramProducts.Add(kioskPlanogramProduct);
                        }
                    }
                    else
                    {
                        logger.Warn("No products located in the database");
                    }
                }
            }
            catch(System.Exception ex)
            {
                // A failure partway through returns the products already added, so a caller can
                // receive a partial list.
                logger.Error(ex, "An unhandled exception has occurred");
            }
          
            // An empty table or an early exception yields an empty list, never null.
            return kioskPlanogramProducts;
        }
    }
}
