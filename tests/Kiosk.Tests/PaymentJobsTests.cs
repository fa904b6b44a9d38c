using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DBLayerV2Utilities.Utilities;
using FinancialManagement;
using SeltaDor;
using Talmemex.Devices.Readers.MagStripeReader;
using Talmemex.FinancialManagement;
using Xunit;

namespace Kiosk.Tests
{
    /// <summary>
    /// The payment jobs through USATCreditHandler as the kiosk joins it: DBDataLayerV2Wrapper as
    /// service manager and offline store, MagTekMagnePrintScanner on the card-reader stand-in (a
    /// socat pseudo-terminal), and the card-payment stand-in (stubs/KioskServices) reached through
    /// the Financial_Login row, written as the setup program writes it.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class PaymentJobsTests : IDisposable
    {
        private const string Credit = ";4111111111111111=25121010000000000000?";
        private const string Declined = ";4000000000000002=25121010000000000000?";
        private const string Loyalty = ";6396210000000001=25121010000000000000?";
        private const string ReaderSerial = "K3MTB42A0C1";

        private readonly BarcodeScannerTests.PtyPair pty = new BarcodeScannerTests.PtyPair();
        private readonly BlockingCollection<FinancialTransactionEventArgs> auths = new BlockingCollection<FinancialTransactionEventArgs>();
        private readonly BlockingCollection<FinancialTransactionEventArgs> sales = new BlockingCollection<FinancialTransactionEventArgs>();
        private readonly BlockingCollection<FinancialTransactionEventArgs> refills = new BlockingCollection<FinancialTransactionEventArgs>();
        private readonly BlockingCollection<CardInfo> infos = new BlockingCollection<CardInfo>();
        private MiddlewareClientTests.StandIn services;
        private DBDataLayerV2Wrapper db;
        private USATCreditHandler handler;

        public void Dispose()
        {
            services?.Dispose();
            pty.Dispose();
        }

        private void Start(Action<KioskServices.State> setup = null)
        {
            services = new MiddlewareClientTests.StandIn(setup);
            TestDatabase.Fresh();
            db = new DBDataLayerV2Wrapper();
            db.InsertOrUpdateServiceCredential("Financial_Login", "kiosk", "kiosk-pass", services.Url("ec2"), string.Empty);
            Environment.SetEnvironmentVariable("MTSCRA_PORT", pty.Device);
            Task.Run(() =>
            {
                using (var host = new StreamReader(new FileStream(pty.Host, FileMode.Open, FileAccess.Read), Encoding.ASCII))
                {
                    if (host.ReadLine() == "SN?") pty.WriteLine(ReaderSerial.Substring(4));
                }
            });
            var reader = new MagTekMagnePrintScanner();
            reader.ConfigureDevice(null);
            reader.MaskMode = ReaderSettings.ReaderMaskMode.Mask_6_star_4;
            handler = new USATCreditHandler(reader, null, db, new VEJobList(), db);
            handler.CardAuthorizationComplete += (s, e) => auths.Add(e);
            handler.SaleCompleted += (s, e) => sales.Add(e);
            handler.RefillCompleted += (s, e) => refills.Add(e);
            handler.CardInfoAcquired += (s, e) => infos.Add(e.Info);
        }

        /// <summary>Swipes a card; the handler ignores a swipe within a second of the last one.</summary>
        private void Swipe(string track)
        {
            Thread.Sleep(1100);
            pty.WriteLine(track);
        }

        private static T Take<T>(BlockingCollection<T> events)
        {
            Assert.True(events.TryTake(out T e, 15000), "no event");
            return e;
        }

        private FinancialTransactionEventArgs Authorize(string track, int amount)
        {
            handler.Mode = OperationMode.AUTHORIZE;
            handler.AuthAmount = amount;
            Swipe(track);
            return Take(auths);
        }

        private static SalesTransaction Basket(double price)
        {
            var items = new SalesTransaction();
            items.addToList(new SalesItem(1, price, 0, 0, "A1", "Sandwich", "1"));
            return items;
        }

        private long Balance(string track)
        {
            return services.State.GetProperty("Cards").EnumerateArray()
                .First(c => track.StartsWith(";" + c.GetProperty("Number").GetString())).GetProperty("Balance").GetInt64();
        }

        private string Status(long tranId)
        {
            return services.State.GetProperty("Transactions").EnumerateArray()
                .Last(t => t.GetProperty("TranId").GetInt64() == tranId).GetProperty("Status").GetString();
        }

        [Fact]
        public void CardPurchaseIsApprovedAndSettled()
        {
            Start();
            FinancialTransactionEventArgs auth = Authorize(Credit, 450);
            Assert.Equal(FinancialResult.RES_APPROVED, auth.ReturnCode);
            Assert.Equal("held", Status(auth.TransactionID));

            Assert.True(handler.creditFinalizePayment(Basket(4.50), 0));
            FinancialTransactionEventArgs sale = Take(sales);
            Assert.Equal(FinancialResult.RES_OK, sale.ReturnCode);
            Assert.Equal(auth.TransactionID, sale.TransactionID);
            Assert.Equal("settled", Status(auth.TransactionID));
            Assert.Equal(100000 - 450, Balance(Credit));
        }

        [Fact]
        public void CardWithoutFundsIsDeclined()
        {
            Start();
            FinancialTransactionEventArgs auth = Authorize(Declined, 450);
            Assert.Equal(FinancialResult.RES_DECLINED, auth.ReturnCode);
            Assert.Equal("declined", Status(auth.TransactionID));
        }

        [Fact]
        public void LoyaltyCardShowsItsBalanceAndPayingLowersIt()
        {
            Start();
            handler.Mode = OperationMode.INFO;
            Swipe(Loyalty);
            CardInfo info = Take(infos);
            Assert.Equal(CardType.Loyalty, info.Type);
            Assert.Equal(2500, info.Balance);
            Assert.Equal("Dana", info.FirstName);

            FinancialTransactionEventArgs auth = Authorize(Loyalty, 300);
            Assert.Equal(FinancialResult.RES_APPROVED, auth.ReturnCode);
            Assert.Equal(CardType.Loyalty, auth.CardType);
            handler.creditFinalizePayment(Basket(3.00), 0);
            Assert.Equal(FinancialResult.RES_OK, Take(sales).ReturnCode);
            Assert.Equal(2200, Balance(Loyalty));
        }

        [Fact]
        public void LoyaltyRefillsByCardAndByCashRaiseTheBalance()
        {
            Start();
            var ready = new ManualResetEventSlim();
            handler.ReplenishReady += (s, e) => ready.Set();
            handler.Mode = OperationMode.REPLENISH;
            Swipe(Loyalty);
            Take(infos);
            Swipe(Credit);
            Assert.True(ready.Wait(15000));
            Take(infos);
            handler.AddCredit(1000);
            Assert.Equal(FinancialResult.RES_APPROVED, Take(refills).ReturnCode);
            Assert.Equal(3500, Balance(Loyalty));
            Assert.Equal(100000 - 1000, Balance(Credit));

            handler.Mode = OperationMode.REPLENISH_CASH;
            Swipe(Loyalty);
            Take(infos);
            Assert.Equal(FinancialResult.RES_APPROVED, handler.AddCreditCash(500, new SalesTransaction()));
            Assert.Equal(4000, Balance(Loyalty));
        }

        [Fact]
        public void ModeChangeAfterAuthorisationReleasesTheHold()
        {
            Start();
            FinancialTransactionEventArgs auth = Authorize(Credit, 450);
            Assert.Equal(FinancialResult.RES_APPROVED, auth.ReturnCode);
            handler.Mode = OperationMode.IDLE;
            for (int i = 0; i < 100 && Status(auth.TransactionID) == "held"; i++) Thread.Sleep(100);
            Assert.Equal("cancelled", Status(auth.TransactionID));
            Assert.Equal(100000, Balance(Credit));
        }

        [Fact]
        public void OfflineLoyaltySaleIsStoredAndReplayedWhenTheServiceAnswers()
        {
            Start();
            handler.OfflineTransactionsAllowed = true;
            services.Stop();

            FinancialTransactionEventArgs auth = Authorize(Loyalty, 300);
            Assert.Equal(FinancialResult.RES_APPROVED, auth.ReturnCode);
            Assert.False(auth.TransactionWasOnline);
            handler.creditFinalizePayment(Basket(3.00), 0);
            FinancialTransactionEventArgs sale = Take(sales);
            Assert.Equal(FinancialResult.RES_OK, sale.ReturnCode);
            Assert.False(sale.TransactionWasOnline);
            Assert.Single(db.GetPendingAuths(OfflineTransactionTypes.Sale));

            Assert.Equal(FinancialResult.RES_DECLINED, Authorize(Credit, 450).ReturnCode);

            services.Start();
            Assert.True(handler.RunOfflineTransactions());
            Assert.Empty(db.GetPendingAuths(OfflineTransactionTypes.Sale));
            Assert.Equal(2200, Balance(Loyalty));
        }

        [Fact]
        public void RefusedTransactionIdIsRetriedPastTheProvidersLast()
        {
            long last = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1000;
            Start(s => s.LastTranIds[ReaderSerial] = last);
            FinancialTransactionEventArgs auth = Authorize(Credit, 450);
            Assert.Equal(FinancialResult.RES_APPROVED, auth.ReturnCode);
            Assert.Equal(last + 1, auth.TransactionID);
        }

        [Fact]
        public void PendingCredentialChangeIsSavedAsTheFinancialLogin()
        {
            Start(s => s.Accounts[0].NewPassword = "rotated-pass");
            Assert.Equal("rotated-pass", db.getFinancialService().Password);
            Assert.Equal("rotated-pass", services.State.GetProperty("Accounts")[0].GetProperty("Password").GetString());
        }
    }
}
