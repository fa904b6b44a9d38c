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
        /// tblProductBarcodes, adding each area not yet in Areas. A product is matched to the local
        /// one by Selection and updated in place, so it keeps its ProductID (pending sales refer to
        /// it) and gets the new barcodes; the others are added. With replaceExisting the products
        /// no longer offered are removed with their barcodes. Areas are kept, because temperature
        /// settings refer to their ids.
        /// </summary>
        public static void ImportProducts(List<KioskMiddleware.Database.Product> products, bool replaceExisting)
        {
            using (var db = new EvtaVanDBContextV2())
            {
                var existing = db.tblProducts.Include(p => p.Barcodes).ToList();
                if (replaceExisting)
                {
                    db.tblProducts.RemoveRange(existing.Where(e => !products.Any(p => p.Selection == e.Selection)));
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

                    var localProduct = existing.FirstOrDefault(e => e.Selection == product.Selection);
                    if (localProduct == null)
                    {
                        localProduct = db.tblProducts.Add(new tblProduct_Product());
                    }
                    existing.Remove(localProduct);
                    db.tblProductBarcodes.RemoveRange(localProduct.Barcodes.ToList());

                    localProduct.Name = product.Name;
                    localProduct.Selection = product.Selection;
                    localProduct.Price = (double)product.Price;
                    localProduct.Tax = (double)product.Tax;
                    localProduct.TaxRate = (double)product.TaxRate;
                    localProduct.Fee = (double)product.Fee;
                    localProduct.AreaId = area == null ? 0 : area.Id;

                    foreach (var barcode in product.Barcodes ?? new List<KioskMiddleware.Database.ProductBarcode>())
                    {
                        localProduct.Barcodes.Add(new tblProductBarcodes_ProductBarcode() { Barcode = barcode.Barcode });
                    }
                }

                db.SaveChanges();

                logger.Info("Imported {0} products from Kiosk Middleware", products.Count);
            }
        }
    }
}
