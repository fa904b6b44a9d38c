using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using DBDataLayerV2;
using DBLayerV2Utilities.Utilities;
using KioskUI;
using KioskUI.USATMoreCardAPI;
using SeltaDor;
using Talmemex.Devices.Readers.MagStripeReader;
using Talmemex.FinancialManagement;
using Xunit;

namespace Kiosk.Tests
{
    /// <summary>
    /// Loyalty sign-up of a second card, cash collection and offline payments left from before a
    /// restart, through the kiosk's own classes as its screens call them, against the stand-in services.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class ReviewServicesJobsTests : IDisposable
    {
        private readonly MiddlewareClientTests.StandIn services = new MiddlewareClientTests.StandIn();
        private readonly DatabaseDataAccessV2 db = new DatabaseDataAccessV2();

        public ReviewServicesJobsTests()
        {
            TestDatabase.Fresh();
        }

        public void Dispose()
        {
            services.Dispose();
        }

        [Fact]
        public void PaymentStoredBeforeARestartIsSentByTheNewWorker()
        {
            var wrapper = new DBDataLayerV2Wrapper();
            wrapper.AddServiceCredential("Financial_Login", "kiosk", "kiosk-pass", "", services.Url("ec2"));
            string track = ";4111111111111111=25121010000000000000?";
            wrapper.StoreOfflineAuth(250, Convert.ToHexString(Encoding.ASCII.GetBytes(track)), track.Length, "KSN", OfflineTransactionTypes.Sale, ";411111******1111", 1);
            // As MainWindow starts: a new handler and monitor that have sent nothing yet.
            var handler = new USATCreditHandler(new MagTekMagnePrintScanner() { DeviceSerial = "K3MT0001" }, null, wrapper, null, wrapper);
            var monitor = new NetworkConnectionManager();
            monitor.AddSubscriber(handler);
            // The worker's token is static: this run gets its own and puts the other one back.
            FieldInfo cts = typeof(RunOfflineTransactionsWorker).GetField("cts", BindingFlags.NonPublic | BindingFlags.Static);
            object shared = cts.GetValue(null);
            cts.SetValue(null, new CancellationTokenSource());
            try
            {
                new RunOfflineTransactionsWorker(handler, monitor).Start();
                for (int i = 0; i < 100 && wrapper.GetPendingAuths(OfflineTransactionTypes.Sale).Any(); i++) Thread.Sleep(200);
            }
            finally
            {
                while (handler.OfflineTransactionsInProgress) Thread.Sleep(100);
                ((CancellationTokenSource)cts.GetValue(null)).Cancel();
                Thread.Sleep(500); // the worker's loops see the cancel before the shared token is back
                cts.SetValue(null, shared);
            }
            Assert.Empty(wrapper.GetPendingAuths(OfflineTransactionTypes.Sale));
        }

        [Fact]
        public void ExistingLoyaltyUserRegistersAnotherCard()
        {
            // LookupLoyaltyUser and the confirmation's Submit both reach the service through Loyalty_Login.
            db.InsertOrUpdateServiceCredential("Loyalty_Login", "", "", services.Url("ps"), "");
            using (var client = new psPortTypeClient("psHttpSoap11Endpoint", db.GetServiceCredential("Loyalty_Login").EndpointURL))
            {
                Assert.Equal(1, client.getUser("dana@example.com", "secret").returnCode);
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
            db.AddDexEvent("-1", "DEX_BILL_ADDED_5", DateTime.Now.AddSeconds(-2));
            db.AddDexEvent("-1", "DEX_BILL_ADDED_5", DateTime.Now.AddSeconds(-2));
            db.AddDexEvent("-1", "DEX_BILL_ADDED_1", DateTime.Now.AddSeconds(-2));

            Assert.True(KioskMiddlewareWorker.PostCashCollection());
            Assert.True(KioskMiddlewareWorker.PostCashCollection());

            JsonElement[] sent = services.State.GetProperty("Middleware").GetProperty("Cash").GetProperty("KIOSK1").EnumerateArray().ToArray();
            Assert.Equal(3, sent.Length);
            Assert.Equal(11m, sent.Take(2).Sum(c => c.GetProperty("Denomination").GetDecimal() * c.GetProperty("Quantity").GetInt32()));
            Assert.Equal(0, sent[2].GetProperty("Quantity").GetInt32());
        }
    }
}
