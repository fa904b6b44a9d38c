/*
 * Runs DatabaseDataAccessV2 against a SQLite database file that TestDatabase.Fresh empties before
 * each test. Tests seed rows through the V2 methods or directly through EvtaVanDBContextV2, then
 * read them back through DatabaseDataAccessV2. They check product joins, pending offline-payment
 * lists, fingerprint deletes, log paging and deletion, and reopening the file. The Collection
 * attribute puts the class in TestDatabase's xUnit collection, so it does not run in parallel with
 * other classes of that collection.
 */
using System;
using System.Linq;
using DBDataLayerV2;
using SeltaDor;
using Xunit;

namespace KioskTests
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

        /// <summary>
        /// Inserts a log row with a chosen Timestamp. Message is the level plus the hour, so ERROR
        /// at 02:00 gives ERROR2.
        /// </summary>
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
                // The area is saved first so that area.Id holds its generated value before the
                // product refers to it.
                Area area = ctx.Areas.Add(new Area() { Name = "Cooler" });
                ctx.SaveChanges();
                tblProduct_Product p = new tblProduct_Product() { Name = "Cola", AreaId = area.Id, Price = 1.5, Tax = 0.1, TaxRate = 0.07 };
                p.Barcodes.Add(new tblProductBarcodes_ProductBarcode() { Barcode = "0123" });
                p.Barcodes.Add(new tblProductBarcodes_ProductBarcode() { Barcode = "0456" });
                ctx.tblProducts.Add(p);
                // AreaId 99 names no area. GetAllProducts must still return this product, with an
                // empty AreaID.
                ctx.tblProducts.Add(new tblProduct_Product() { Name = "Chips", AreaId = 99, Price = 2 });
                ctx.SaveChanges();
            }

            DBDataLayerV2.Product[] products = db.GetAllProducts();

            DBDataLayerV2.Product cola = products.Single(x => x.Name == "Cola");
            // AreaID carries the area's name, not its id.
            Assert.Equal("Cooler", cola.AreaID);
            Assert.Equal(new[] { "0123", "0456" }, cola.ProductBarcodes.Select(b => b.Barcode).OrderBy(b => b));
            // Every barcode must carry its product's ProductID.
            Assert.All(cola.ProductBarcodes, b => Assert.Equal(cola.ProductID, b.ProductID));
            Assert.Equal(string.Empty, products.Single(x => x.Name == "Chips").AreaID);
        }

        [Fact]
        public void OfflineAuthsAndTokensAreListedUntilCompleted()
        {
            // There are two card auths of different types and one token auth, all on the same
            // masked card number.
            db.AddOfflineAuth(250, "enc", 3, "ksn", OfflineTransactionTypes.Sale, "411111**1111", 42);
            db.AddOfflineAuth(500, "enc", 3, "ksn", OfflineTransactionTypes.LoyaltyRefill, "411111**1111", 43);
            db.AddOfflineTokenAuth(125, "tok", "card-1", OfflineTransactionTypes.Sale, "411111**1111");

            PendingAuth auth = db.GetPendingAuths(OfflineTransactionTypes.Sale).Single();
            PendingToken token = db.GetPendingTokenAuths(OfflineTransactionTypes.Sale).Single();
            Assert.Equal(250, auth.Amount);
            // Outstanding Sale value on the card adds the card auth and the token auth, 250 + 125
            // = 375. The 500 LoyaltyRefill is left out.
            Assert.Equal(375, db.getOutstandingTransactionsValue("411111**1111", OfflineTransactionTypes.Sale.ToString()));
            Assert.True(db.TokenCardHasPendingTransactions("card-1"));

            db.CompleteOfflineAuth(auth.RECORD_ID);
            db.CompleteOfflineTokenAuth(token.ID);

            Assert.Empty(db.GetPendingAuths(OfflineTransactionTypes.Sale));
            Assert.Empty(db.GetPendingTokenAuths(OfflineTransactionTypes.Sale));
            // Completing only the Sale auth leaves the LoyaltyRefill auth pending.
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
            // The offline sale alone makes up the card's outstanding Sale value, 420.
            Assert.Equal(420, db.getOutstandingTransactionsValue("411111**1111", OfflineTransactionTypes.Sale.ToString()));

            // Completion is keyed by the transaction ID, 77.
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

            // Both tokens added under the fingerprint appear as its payment methods.
            Assert.Equal(2, db.GetFingerprint(fp).PaymentMethods.Length);
            Assert.Equal("tok-1", db.GetTokens(fp).Single(t => t.CardID == "card-1").Token);

            db.DeleteFingerprint(fp);

            Assert.Null(db.GetFingerprint(fp));
            // After DeleteFingerprint, the fingerprint is gone and card-1 has no tokens left.
            Assert.Equal(0, db.GetTokenCount("card-1"));
        }

        [Fact]
        public void LogsArePagedAndDeletedByDateAndAll()
        {
            DateTime day = new DateTime(2024, 5, 1);
            AddLog("INFO", day.AddHours(1));
            AddLog("ERROR", day.AddHours(2));
            AddLog("WARN", day.AddHours(3));

            // Page 1 of size 1 over three rows is the middle row, ERROR, whichever way they are
            // ordered by time. TotalRecords still counts all three.
            LogList page = db.GetAllLogs(1, 1, false, false, false, false, true);
            Assert.Equal(3, page.TotalRecords);
            Assert.Equal("ERROR", page.Logs.Single().LogLevel);
            Assert.Equal("ERROR", db.GetAllLogs(0, 1, true, false, false, false, false).Logs.Single().LogLevel);
            // With all flags false, page 0 holds INFO, the 01:00 row.
            Assert.Equal("INFO", db.GetAllLogs(0, 1, false, false, false, false, false).Logs.Single().LogLevel);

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

            // Reopening with TestDatabase.Open and reading through a new DatabaseDataAccessV2 must
            // still find the option, so Open keeps the file's data.
            Assert.Equal("K-1", new DatabaseDataAccessV2().GetOption("DeviceID").OptionValue);
        }
    }
}
