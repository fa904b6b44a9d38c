using System;
using System.Linq;
using DBDataLayerV2;
using SeltaDor;
using Xunit;

namespace Kiosk.Tests
{
    /// <summary>
    /// DatabaseDataAccessV2 on a new SQLite database file per test (the stand-in for SQL Server).
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class DatabaseTests
    {
        private readonly DatabaseDataAccessV2 db;

        public DatabaseTests()
        {
            TestDatabase.Fresh();
            db = new DatabaseDataAccessV2();
        }

        private static void AddLog(string level, DateTime time)
        {
            using (EvtaVanDBContextV2 ctx = new EvtaVanDBContextV2())
            {
                ctx.tblLogs.Add(new tblLogs_Log() { LogLevel = level, LogType = "Kiosk", EventLevel = "INFO", Timestamp = time, Message = level + time.Hour, Note = "" });
                ctx.SaveChanges();
            }
        }

        [Fact]
        public void GetAllProductsJoinsBarcodesAndAreaNames()
        {
            using (EvtaVanDBContextV2 ctx = new EvtaVanDBContextV2())
            {
                Area area = ctx.Areas.Add(new Area() { Name = "Cooler" });
                ctx.SaveChanges();
                tblProduct_Product p = new tblProduct_Product() { Name = "Cola", AreaId = area.Id, Price = 1.5, Tax = 0.1, TaxRate = 0.07 };
                p.Barcodes.Add(new tblProductBarcodes_ProductBarcode() { Barcode = "0123" });
                p.Barcodes.Add(new tblProductBarcodes_ProductBarcode() { Barcode = "0456" });
                ctx.tblProducts.Add(p);
                ctx.tblProducts.Add(new tblProduct_Product() { Name = "Chips", AreaId = 99, Price = 2 });
                ctx.SaveChanges();
            }

            DBDataLayerV2.Product[] products = db.GetAllProducts();

            DBDataLayerV2.Product cola = products.Single(x => x.Name == "Cola");
            Assert.Equal("Cooler", cola.AreaID);
            Assert.Equal(new[] { "0123", "0456" }, cola.ProductBarcodes.Select(b => b.Barcode).OrderBy(b => b));
            Assert.All(cola.ProductBarcodes, b => Assert.Equal(cola.ProductID, b.ProductID));
            Assert.Equal(string.Empty, products.Single(x => x.Name == "Chips").AreaID);
        }

        [Fact]
        public void HardwareInfoIsFoundByTypeNameAndUpdatedInPlace()
        {
            db.UpdateOrAddHardwareInfo("BillValidator", "MEI", "Serial", "S-1", "AE2812U5M", "USB Serial Port", "VID_0403", "");
            db.UpdateOrAddHardwareInfo("BillValidator", "MEI", "Serial", "S-2", "AE2812U5M", "USB Serial Port", "VID_0403", "");

            HardwareInfo info = db.GetHardwareInfo("BillValidator");

            Assert.Equal("S-2", info.SerialNumber);
            Assert.Equal("MEI", info.MFG.MFGName);
            Assert.Equal("Serial", info.ConnType.TypeName);
            Assert.Equal("USB Serial Port\nVID_0403\n", info.DeviceSearchString);
            Assert.Null(db.GetHardwareInfo("MagStripeReader"));
        }

        [Fact]
        public void ServiceCredentialIsStoredOncePerServiceName()
        {
            db.InsertOrUpdateServiceCredential("Financial_Login", "user", "old", "http://127.0.0.1:5000/ec2", "");
            db.InsertOrUpdateServiceCredential("Financial_Login", "user", "new", "http://127.0.0.1:5000/ec2", "");

            ServiceCredential cred = db.GetServiceCredential("Financial_Login");

            Assert.Equal("new", cred.Password);
            Assert.Equal("http://127.0.0.1:5000/ec2", cred.EndpointURL);
            Assert.Single(db.GetAllServiceCredentials());
            Assert.Equal(cred.NameOfService.RecordID, db.GetServiceCredential(db.GetServiceID("Financial_Login")).NameOfService.RecordID);
            Assert.Equal(string.Empty, db.GetServiceCredential("Loyalty_Login").NameOfService.Name);
        }

        [Fact]
        public void OptionsAreReadByIdAndNameAndDeleted()
        {
            db.AddOption(100, "DeviceID", "K-1");
            db.UpdateOrAddOption("DeviceID", "K-2", 100);
            db.UpdateOrAddOption("VMS", "1", 101);

            Assert.Equal("K-2", db.GetOption(100).OptionValue);
            Assert.Equal(101, db.GetOption("VMS").OptionID);

            db.DeleteOption(100);
            Assert.Null(db.GetOption(100));
            Assert.Single(db.GetAllOptions());
        }

        [Fact]
        public void SalesAreTotalledByTypeMachineAndSelection()
        {
            DateTime since = DateTime.Now.AddMinutes(-1);
            db.AddSale(0, "0", "Total", 300, 0, 0, DateTime.Now, (int)DatabaseDataAccessV2.ESalesType.Total, 7, 0);
            db.AddSale(1, "VM1", "A1", 100, 0.07m, 0.07m, DateTime.Now, (int)DatabaseDataAccessV2.ESalesType.Cashless, 7, 0);
            db.AddSale(1, "VM1", "A1", 200, 0.07m, 0.07m, DateTime.Now, (int)DatabaseDataAccessV2.ESalesType.Cashless, 7, 0);
            db.AddSale(2, "VM1", "B1", 50, 0, 0, DateTime.Now, (int)DatabaseDataAccessV2.ESalesType.Cash, 8, 0);
            db.AddSale(2, "VM1", "B1", 999, 0, 0, since.AddHours(-1), (int)DatabaseDataAccessV2.ESalesType.Cash, 9, 0);

            Assert.Equal(300, db.getSalesValueByType("VM1", DatabaseDataAccessV2.ESalesType.Cashless, since));
            Assert.Equal(2, db.getSalesByType("VM1", DatabaseDataAccessV2.ESalesType.Cashless, since));
            Assert.Equal(50, db.getSalesValueByType(DatabaseDataAccessV2.ESalesType.Cash, since));
            Assert.Equal(300, db.getSalesValueByType("0", DatabaseDataAccessV2.ESalesType.Total, since));
            Assert.Equal(300, db.getSalesValue("A1", "VM1", since));
            Assert.Equal(1, db.getSalesCount("B1", "VM1", since));
        }

        [Fact]
        public void OfflineAuthsAndTokensAreListedUntilCompleted()
        {
            db.AddOfflineAuth(250, "enc", 3, "ksn", OfflineTransactionTypes.Sale, "411111**1111", 42);
            db.AddOfflineAuth(500, "enc", 3, "ksn", OfflineTransactionTypes.LoyaltyRefill, "411111**1111", 43);
            db.AddOfflineTokenAuth(125, "tok", "card-1", OfflineTransactionTypes.Sale, "411111**1111");

            PendingAuth auth = db.GetPendingAuths(OfflineTransactionTypes.Sale).Single();
            PendingToken token = db.GetPendingTokenAuths(OfflineTransactionTypes.Sale).Single();
            Assert.Equal(250, auth.Amount);
            Assert.Equal(375, db.getOutstandingTransactionsValue("411111**1111", OfflineTransactionTypes.Sale.ToString()));
            Assert.True(db.TokenCardHasPendingTransactions("card-1"));

            db.CompleteOfflineAuth(auth.RECORD_ID);
            db.CompleteOfflineTokenAuth(token.ID);

            Assert.Empty(db.GetPendingAuths(OfflineTransactionTypes.Sale));
            Assert.Empty(db.GetPendingTokenAuths(OfflineTransactionTypes.Sale));
            Assert.Single(db.GetPendingAuths(OfflineTransactionTypes.LoyaltyRefill));
            Assert.False(db.TokenCardHasPendingTransactions("card-1"));
        }

        [Fact]
        public void OfflineSaleKeepsItsAmountUntilCompleted()
        {
            db.AddOfflineSale(77, 420, "411111**1111");

            PendingCancellation sale = db.GetPendingCancellations().Single();
            Assert.Equal(77, sale.TransactionID);
            Assert.Equal(420, sale.Amount);
            Assert.Equal(420, db.getOutstandingTransactionsValue("411111**1111", OfflineTransactionTypes.Sale.ToString()));

            db.CompleteOfflineCancellation(77);
            Assert.Empty(db.GetPendingCancellations());
        }

        [Fact]
        public void DeletingAFingerprintDeletesItsTokens()
        {
            db.AddFingerPrint("fmd", "5551234");
            long fp = db.GetFingerPrintIDs("5551234").Single();
            db.AddOrUpdateToken("card-1", "tok-1", "4111**1111", fp, "c1");
            db.AddOrUpdateToken("card-2", "tok-2", "5500**0004", fp, "c1");

            Assert.Equal(2, db.GetFingerprint(fp).PaymentMethods.Length);
            Assert.Equal("tok-1", db.GetTokens(fp).Single(t => t.CardID == "card-1").Token);

            db.DeleteFingerprint(fp);

            Assert.Null(db.GetFingerprint(fp));
            Assert.Equal(0, db.GetTokenCount("card-1"));
        }

        [Fact]
        public void DexEventsAreStored()
        {
            DateTime time = new DateTime(2024, 5, 1, 12, 0, 0);
            db.AddDexEvent("7", "DoorOpen", time);

            DexEvent evt = db.GetAllDexEvents().Single();
            Assert.Equal("DoorOpen", evt.EventType);
            Assert.Equal(time, evt.TimeStamp);
        }

        [Fact]
        public void LogsArePagedAndDeletedByDateAndAll()
        {
            DateTime day = new DateTime(2024, 5, 1);
            AddLog("INFO", day.AddHours(1));
            AddLog("ERROR", day.AddHours(2));
            AddLog("WARN", day.AddHours(3));

            LogList page = db.GetAllLogs(1, 1, false, false, false, false, true);
            Assert.Equal(3, page.TotalRecords);
            Assert.Equal("ERROR", page.Logs.Single().LogLevel);
            Assert.Equal("ERROR", db.GetAllLogs(0, 1, true, false, false, false, false).Logs.Single().LogLevel);

            db.DeleteLogsFromDate(day.AddHours(2));
            Assert.Equal(2, db.GetAllLogs().Length);

            db.DeleteAllLogs();
            Assert.Empty(db.GetAllLogs());
        }

        [Fact]
        public void SecondOpenOfTheSameFileKeepsTheData()
        {
            db.AddOption(100, "DeviceID", "K-1");

            TestDatabase.Open();

            Assert.Equal("K-1", new DatabaseDataAccessV2().GetOption("DeviceID").OptionValue);
        }
    }
}
