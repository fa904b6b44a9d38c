using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using DBDataLayerV2;
using DBLayerV2Utilities;
using DBLayerV2Utilities.Utilities;
using KioskUI;
using KioskUI.Types;
using KioskUI.USATMoreCardAPI;
using SeltaDor;
using Talmemex.Devices.Readers.MagStripeReader;
using Talmemex.FinancialManagement;
using Xunit;

namespace KioskTests
{
    /// <summary>
    /// The kiosk's own non-screen classes (KioskUI, linked in) and the first commit's workers
    /// that use them, on a new database file per test, against the stand-in services: offline
    /// payments (also those left from before a restart), receipts, the middleware worker and cash
    /// collection, loyalty sign-up and a second card.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class KioskClassesTests : IDisposable
    {
        private readonly MiddlewareClientTests.StandIn services = new MiddlewareClientTests.StandIn();
        /// <summary>
        /// Field initialisers run before the constructor body, so this object exists before
        /// TestDatabase.Fresh runs. The tests use it only after the reset.
        /// </summary>
        private readonly DatabaseDataAccessV2 db = new DatabaseDataAccessV2();

        public KioskClassesTests()
        {
            TestDatabase.Fresh();
        }

        public void Dispose()
        {
            services.Dispose();
        }

        /// <summary>
        /// The workers keep one static token each: cancelling it ends their loops, and a new one
        /// lets the next test start them again.
        /// </summary>
        private static void StopWorker(Type worker)
        {
            // Reflection on a private static field named "cts". Renaming that field in a worker
            // breaks this helper.
            FieldInfo cts = worker.GetField("cts", BindingFlags.NonPublic | BindingFlags.Static);
            ((CancellationTokenSource)cts.GetValue(null)).Cancel();
            Thread.Sleep(500); // the worker's loops see the cancel before the new token is in
            // A fresh token replaces the cancelled one; otherwise the next Start would begin
            // already cancelled.
            cts.SetValue(null, new CancellationTokenSource());
        }

        private static void WaitFor(Func<bool> done)
        {
            // At most 150 polls of 200 ms, about 30 seconds. The final assertion re-checks, so a
            // timeout fails the test.
            for (int i = 0; i < 150 && !done(); i++) Thread.Sleep(200);
            Assert.True(done());
        }

        /// <summary>A card payment of 250 stored offline, as the handler stores one, with the Financial_Login row.</summary>
        private DBDataLayerV2Wrapper StoredOfflinePayment()
        {
            var wrapper = new DBDataLayerV2Wrapper();
            wrapper.AddServiceCredential("Financial_Login", "kiosk", "kiosk-pass", "", services.Url("ec2"));
            string track = ";4111111111111111=25121010000000000000?";
            // The track is stored as hex, two characters per ASCII byte, alongside its character
            // length and masked form.
            wrapper.StoreOfflineAuth(250, Convert.ToHexString(Encoding.ASCII.GetBytes(track)), track.Length, "KSN", OfflineTransactionTypes.Sale, ";411111******1111", 1);
            return wrapper;
        }

        [Fact]
        public void OfflineWorkerSendsStoredPaymentOnceTheServiceAnswers()
        {
            DBDataLayerV2Wrapper wrapper = StoredOfflinePayment();
            // With the services down, the first attempt must fail and leave the payment pending.
            services.Stop();
            var handler = new USATCreditHandler(new MagTekMagnePrintScanner() { DeviceSerial = "K3MT0001" }, null, wrapper, null, wrapper);
            var monitor = new NetworkConnectionManager();
            monitor.AddSubscriber(handler);

            // A direct, synchronous attempt, made before any worker runs.
            monitor.RunOfflineTransactions();
            Assert.False(monitor.OfflineTransactionsComplete);
            Assert.Single(wrapper.GetPendingAuths(OfflineTransactionTypes.Sale));

            services.Start();
            try
            {
                // The worker loops on its own thread, and WaitFor polls until the monitor reports
                // completion.
                new RunOfflineTransactionsWorker(handler, monitor).Start();
                WaitFor(() => monitor.OfflineTransactionsComplete);
            }
            finally
            {
                StopWorker(typeof(RunOfflineTransactionsWorker));
            }
            Assert.Empty(wrapper.GetPendingAuths(OfflineTransactionTypes.Sale));
            JsonElement card = services.State.GetProperty("Cards").EnumerateArray().First(c => c.GetProperty("Number").GetString() == "4111111111111111");
            // The card's balance drops by exactly 250 from its starting 100000, so the payment was
            // charged once.
            Assert.Equal(100000 - 250, card.GetProperty("Balance").GetInt64());
        }

        [Fact]
        public void PaymentStoredBeforeARestartIsSentByTheNewWorker()
        {
            // Here the services stay up throughout; only the new worker has to find and send the
            // stored payment.
            DBDataLayerV2Wrapper wrapper = StoredOfflinePayment();
            // As MainWindow starts: a new handler and monitor that have sent nothing yet.
            var handler = new USATCreditHandler(new MagTekMagnePrintScanner() { DeviceSerial = "K3MT0001" }, null, wrapper, null, wrapper);
            var monitor = new NetworkConnectionManager();
            monitor.AddSubscriber(handler);
            try
            {
                new RunOfflineTransactionsWorker(handler, monitor).Start();
                // Up to 100 polls of 200 ms. Absence of pending auths is asserted after the worker
                // stops.
                for (int i = 0; i < 100 && wrapper.GetPendingAuths(OfflineTransactionTypes.Sale).Any(); i++) Thread.Sleep(200);
            }
            finally
            {
                while (handler.OfflineTransactionsInProgress) Thread.Sleep(100);
                // The wait above ends only once OfflineTransactionsInProgress is false, so the
                // token is not cancelled while a payment is being sent.
                StopWorker(typeof(RunOfflineTransactionsWorker));
            }
            Assert.Empty(wrapper.GetPendingAuths(OfflineTransactionTypes.Sale));
        }

        [Fact]
        public void ReceiptEmailReachesTheServiceWithRecipientAndBody()
        {
            db.InsertOrUpdateServiceCredential("Email_service", "kioskmail", "mail-pass", services.Url("email/messages"), string.Empty);
            var message = new EmailMessage() { From = "kioskreceipt@mg.example", To = "buyer@example.com", Subject = "Kiosk Receipt", Body = "<table>Cola</table>" };

            var response = Emailer.SendEmail(message);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            JsonElement kept = services.State.GetProperty("Email").GetProperty("Messages")[0];
            Assert.Equal("buyer@example.com", kept.GetProperty("To").GetString());
            Assert.Equal("<table>Cola</table>", kept.GetProperty("Body").GetString());
        }

        [Fact]
        public void MiddlewareWorkerImportsProductsAndPostsPendingSales()
        {
            // Sales are posted under the KIOSK_NAME value (KIOSK1 below), and the heartbeat
            // carries the DeviceID value as its SerialNumber.
            db.InsertOrUpdateServiceCredential("Kiosk_Middleware", "kiosk@example.com", "kiosk-pass", services.Url("middleware/"), string.Empty);
            db.AddOption((int)Options.KIOSK_NAME, "KIOSK_NAME", "KIOSK1");
            db.AddOption((int)OptionTableIDs.OptionID.DeviceID, "DeviceID", "K-1");
            // A cola pulled earlier is sold, and the products are pulled again before the sale is posted.
            var pulled = new List<KioskMiddleware.Database.Product>() { new KioskMiddleware.Database.Product() { Name = "Cola 12oz", Selection = "A1", Price = 1.25M, Area = "Cooler" } };
            KioskMiddlewareWorker.ImportProducts(pulled, true);
            using (var ctx = new EvtaVanDBContextV2())
            {
                // A pending sale refers to the imported cola by its ProductID.
                ctx.tblSales.Add(new tblSales_Sale() { ProductID = ctx.tblProducts.Single().ProductID.ToString(), Selection = "A1", AmountPaid = 125, TimeOfSale = DateTime.Now, SaleTypeID = 1, isPending = true, TransactionID = 77, VirtualMachineID = "1" });
                ctx.SaveChanges();
            }
            // Importing again before posting must keep the sale resolvable: the posted item still
            // names the cola and its price.
            KioskMiddlewareWorker.ImportProducts(pulled, true);

            try
            {
                KioskMiddlewareWorker.Start();
                WaitFor(() =>
                {
                    using (var ctx = new EvtaVanDBContextV2())
                        return ctx.tblProducts.Count() == 2 && !ctx.tblSales.Any(s => s.isPending);
                });
            }
            finally
            {
                StopWorker(typeof(KioskMiddlewareWorker));
            }
            JsonElement posted = services.State.GetProperty("Middleware").GetProperty("Sales").GetProperty("KIOSK1")[0];
            Assert.Equal("77", posted.GetProperty("TransactionId").GetString());
            Assert.Equal("Cola 12oz", posted.GetProperty("SaleItems")[0].GetProperty("ProductName").GetString());
            Assert.Equal(1.25M, posted.GetProperty("SaleItems")[0].GetProperty("Price").GetDecimal());
            Assert.Equal("K-1", services.State.GetProperty("Middleware").GetProperty("Heartbeats")[0].GetProperty("SerialNumber").GetString());
            using (var ctx = new EvtaVanDBContextV2())
            {
                tblProduct_Product cola = ctx.tblProducts.Include("Barcodes").Single(p => p.Name == "Cola 12oz");
                Assert.Equal(new[] { "049000000443" }, cola.Barcodes.Select(b => b.Barcode));
                Assert.Equal("Cooler", ctx.Areas.Single(a => a.Id == cola.AreaId).Name);
            }

            var replacement = new KioskMiddleware.Database.Product() { Name = "Water", Selection = "D1", Price = 0.99M, Area = "Cooler", Barcodes = new List<KioskMiddleware.Database.ProductBarcode>() { new KioskMiddleware.Database.ProductBarcode() { Barcode = "012345" } } };
            // This import replaces every product and barcode with Water and its one barcode. Areas
            // are kept, so Shelf, which only the worker's pull added, is still there.
            KioskMiddlewareWorker.ImportProducts(new List<KioskMiddleware.Database.Product>() { replacement }, true);

            using (var ctx = new EvtaVanDBContextV2())
            {
                Assert.Equal("Water", ctx.tblProducts.Single().Name);
                Assert.Equal(new[] { "012345" }, ctx.tblProductBarcodes.Select(b => b.Barcode));
                Assert.Equal(new[] { "Cooler", "Shelf" }, ctx.Areas.Select(a => a.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void LoyaltyUserIsCreatedWithMobileAndThenFound()
        {
            using (var client = new psPortTypeClient("psHttpSoap11Endpoint", services.Url("ps")))
            {
                // 1 is the success code; an unknown user gets any other code.
                Assert.NotEqual(1, client.getUser("new@example.com", "pw1").returnCode);

                var settings = new[] { new PSConsumerSetting() { settingId = "1", editor = "0" } };
                PSTokenResponse created = client.createUserWithMobile("6396210000000002", "456", 1, "new@example.com", "", 0, "Ann", "Lee", "Your Address", "Your City", "OH", "00000", "US", "pw1", "pw1", settings);
                Assert.Equal(1, created.returnCode);

                PSUser found = client.getUser("new@example.com", "pw1");
                Assert.Equal(1, found.returnCode);
                Assert.Equal("User found", found.returnMessage);
            }
        }

        [Fact]
        public void ExistingLoyaltyUserRegistersAnotherCard()
        {
            // LookupLoyaltyUser and the confirmation's Submit both reach the service through Loyalty_Login.
            db.InsertOrUpdateServiceCredential("Loyalty_Login", "", "", services.Url("ps"), "");
            // The endpoint is read back from the Loyalty_Login row, the same way the kiosk reaches
            // the service.
            using (var client = new psPortTypeClient("psHttpSoap11Endpoint", db.GetServiceCredential("Loyalty_Login").EndpointURL))
            {
                Assert.Equal(1, client.getUser("dana@example.com", "secret").returnCode);
                // With "999" the service refuses the card, and with "456" it accepts it.
                Assert.NotEqual(1, client.registerAnotherCard("dana@example.com", "secret", "6396210000000002", "999").returnCode);
                Assert.Equal(1, client.registerAnotherCard("dana@example.com", "secret", "6396210000000002", "456").returnCode);
            }
            JsonElement card = services.State.GetProperty("Cards").EnumerateArray().First(c => c.GetProperty("Number").GetString() == "6396210000000002");
            Assert.Equal(501, card.GetProperty("ConsumerId").GetInt32());
        }

        [Fact]
        public void CashCollectionSendsBillsSinceTheLastCollection()
        {
            db.InsertOrUpdateServiceCredential("Kiosk_Middleware", "kiosk@example.com", "kiosk-pass", services.Url("middleware/"), string.Empty);
            db.AddOption((int)Options.KIOSK_NAME, "KIOSK_NAME", "KIOSK1");
            // Three bill events dated two seconds back: two of one kind and one of another.
            db.AddDexEvent("-1", "DEX_BILL_ADDED_5", DateTime.Now.AddSeconds(-2));
            db.AddDexEvent("-1", "DEX_BILL_ADDED_5", DateTime.Now.AddSeconds(-2));
            db.AddDexEvent("-1", "DEX_BILL_ADDED_1", DateTime.Now.AddSeconds(-2));

            Assert.True(KioskMiddlewareWorker.PostCashCollection());
            // The second collection finds no bills newer than the first, yet still succeeds.
            Assert.True(KioskMiddlewareWorker.PostCashCollection());

            JsonElement[] sent = services.State.GetProperty("Middleware").GetProperty("Cash").GetProperty("KIOSK1").EnumerateArray().ToArray();
            Assert.Equal(3, sent.Length);
            // The first post sends two entries, 5 × 2 + 1 × 1 = 11. The second post's single entry
            // has quantity 0.
            Assert.Equal(11m, sent.Take(2).Sum(c => c.GetProperty("Denomination").GetDecimal() * c.GetProperty("Quantity").GetInt32()));
            Assert.Equal(0, sent[2].GetProperty("Quantity").GetInt32());
        }
    }
}
