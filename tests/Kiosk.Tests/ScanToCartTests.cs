using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DBDataLayerV2;
using KioskUI;
using KioskUI.Types;
using Xunit;
using MiddlewareProduct = KioskMiddleware.Database.Product;
using MiddlewareBarcode = KioskMiddleware.Database.ProductBarcode;

namespace KioskTests
{
    /// <summary>
    /// The library steps of the kiosk's scan to cart: products pulled from the middleware are
    /// what the kiosk loads (KioskProductPlanogramHelper, run by TimerDone), a barcode is looked up
    /// among them, and the sensor board reports the shut-down areas that
    /// MainWindow.Scanner_BarcodeScanned refuses products from.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class ScanToCartTests
    {
        public ScanToCartTests()
        {
            TestDatabase.Fresh();
        }

        private static MiddlewareProduct Product(string name, decimal price, decimal tax, string area, string barcode)
        {
            return new MiddlewareProduct() { Name = name, Selection = "A1", Price = price, Tax = tax, TaxRate = 0.08M, Area = area, Barcodes = new List<MiddlewareBarcode>() { new MiddlewareBarcode() { Barcode = barcode } } };
        }

        [Fact]
        public void ScannedBarcodeFindsItsProductUnlessItsAreaIsShutDown()
        {
            KioskMiddlewareWorker.ImportProducts(new List<MiddlewareProduct>() { Product("Ice Cream", 2.50M, 0.20M, "Freezer", "111"), Product("Chips", 1.00M, 0.08M, "Shelf", "222") }, false);
            using (var db = new EvtaVanDBContextV2())
            {
                int freezer = db.Areas.Single(a => a.Name == "Freezer").Id;
                db.tblTemperatures.Add(new tblTemperature_Temperature { TempSensorID = 5, AreaId = freezer, ShutdownTemperature = 45, TemperatureControlEnabled = true, MachineShutdown = true });
                db.SaveChanges();
            }
            new DatabaseDataAccessV2().UpdateOrAddHardwareInfo("TemperatureSensorBoard", "VEI", "USB", "", "VE1015234", "", "", "");

            List<KioskPlanogramProduct> products = KioskProductPlanogramHelper.GetAllKioskPlanogramProducts();
            KioskPlanogramProduct iceCream = products.Single(p => p.Product.Barcodes.Contains("111"));
            KioskPlanogramProduct chips = products.Single(p => p.Product.Barcodes.Contains("222"));

            using (var pty = new BarcodeScannerTests.PtyPair())
            {
                var monitor = new SensorBoardMonitor(pty.Device);
                // Written until read: a line sent before the board opens its port is lost.
                for (int i = 0; i < 50 && !monitor.GetTemperatures().Any(); i++)
                {
                    pty.WriteLine("T5=40");
                    Thread.Sleep(200);
                }
                monitor.UpdateTemperatureSettings();

                // The readings Scanner_BarcodeScanned checks by the product's area.
                Assert.True(monitor.GetTemperatures().Single(x => x.AreaId == iceCream.AreaId).IsShutdown);
                Assert.DoesNotContain(monitor.GetTemperatures(), x => x.AreaId == chips.AreaId);
            }

            // The cart line carries the price and per-unit tax the cart totals are built from.
            var line = new ShoppingListItem(1, chips);
            Assert.Equal("Chips", line.CartItem.Product.Name);
            Assert.Equal(1.00, line.CartItem.Price);
            Assert.Equal(0.08, line.CartItem.TaxAmount);
        }
    }
}
