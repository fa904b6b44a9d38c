using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using DBDataLayerV2;

namespace KioskUI
{
    public partial class KioskMiddlewareWorker
    {
        /// <summary>
        /// Writes the Kiosk Middleware products with their barcodes into tblProducts and
        /// tblProductBarcodes, adding each area not yet in Areas. With replaceExisting the old
        /// products and their barcodes are removed first. Areas are kept, because temperature
        /// settings refer to their ids.
        /// </summary>
        public static void ImportProducts(List<KioskMiddleware.Database.Product> products, bool replaceExisting)
        {
            using (var db = new EvtaVanDBContextV2())
            {
                if (replaceExisting)
                {
                    db.tblProducts.RemoveRange(db.tblProducts.Include(p => p.Barcodes));
                }

                // New areas are saved first, so their ids exist for the products below
                foreach (var areaName in products.Select(p => p.Area).Where(a => !string.IsNullOrEmpty(a)).Distinct())
                {
                    if (!db.Areas.Any(a => a.Name == areaName))
                    {
                        db.Areas.Add(new Area() { Name = areaName });
                    }
                }

                db.SaveChanges();

                var areas = db.Areas.ToList();

                foreach (var product in products)
                {
                    var area = areas.FirstOrDefault(a => a.Name == product.Area);

                    var newProduct = new tblProduct_Product()
                    {
                        Name = product.Name,
                        Selection = product.Selection,
                        Price = (double)product.Price,
                        Tax = (double)product.Tax,
                        TaxRate = (double)product.TaxRate,
                        Fee = (double)product.Fee,
                        AreaId = area == null ? 0 : area.Id
                    };

                    foreach (var barcode in product.Barcodes ?? new List<KioskMiddleware.Database.ProductBarcode>())
                    {
                        newProduct.Barcodes.Add(new tblProductBarcodes_ProductBarcode() { Barcode = barcode.Barcode });
                    }

                    db.tblProducts.Add(newProduct);
                }

                db.SaveChanges();

                logger.Info("Imported {0} products from Kiosk Middleware", products.Count);
            }
        }
    }
}
