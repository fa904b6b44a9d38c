using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DBDataLayerV2;
using DBLayerV2Utilities.Utilities;
using FinancialManagement;
using SeltaDor;
using Talmemex.Devices.Readers.MagStripeReader;
using Talmemex.FinancialManagement;
using Xunit;

namespace Kiosk.Tests
{
    /// <summary>
    /// Jobs 9 and 10 through USATCreditHandler as the kiosk joins it (the steps PaymentJobsTests
    /// leaves out): the cash refill with the bill validator behind the handler, and the fingerprint
    /// token registered, paid with, looked up and refilled, stored through DBDataLayerV2Wrapper.
    /// Token calls read USAT.config from the working directory, written here with the project's
    /// own SaveToFile.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class ReviewPayJobsTests : IDisposable
    {
        private const string Credit = ";4111111111111111=25121010000000000000?";
        private const string Loyalty = ";6396210000000001=25121010000000000000?";
        private const string ReaderSerial = "K3MTB42A0C1";

        private readonly BarcodeScannerTests.PtyPair pty = new BarcodeScannerTests.PtyPair();
        private readonly BarcodeScannerTests.PtyPair bills = new BarcodeScannerTests.PtyPair();
        private readonly BlockingCollection<FinancialTransactionEventArgs> auths = new BlockingCollection<FinancialTransactionEventArgs>();
        private readonly BlockingCollection<FinancialTransactionEventArgs> sales = new BlockingCollection<FinancialTransactionEventArgs>();
        private readonly BlockingCollection<FinancialTransactionEventArgs> refills = new BlockingCollection<FinancialTransactionEventArgs>();
        private readonly BlockingCollection<CardInfo> infos = new BlockingCollection<CardInfo>();
        private MiddlewareClientTests.StandIn services;
        private DBDataLayerV2Wrapper db;
        private USATCreditHandler handler;

        public void Dispose()
        {
            File.Delete("USAT.config");
            services?.Dispose();
            pty.Dispose();
            bills.Dispose();
        }

        private void Start(iBillValidator validator = null)
        {
            services = new MiddlewareClientTests.StandIn();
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
            handler = new USATCreditHandler(reader, validator, db, new VEJobList(), db);
            handler.CardAuthorizationComplete += (s, e) => auths.Add(e);
            handler.SaleCompleted += (s, e) => sales.Add(e);
            handler.RefillCompleted += (s, e) => refills.Add(e);
            handler.CardInfoAcquired += (s, e) => infos.Add(e.Info);
        }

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

        private long Balance(string track)
        {
            return services.State.GetProperty("Cards").EnumerateArray()
                .First(c => track.StartsWith(";" + c.GetProperty("Number").GetString())).GetProperty("Balance").GetInt64();
        }

        [Fact]
        public void CashRefillTakesBillsThroughTheHandlerAndCreditsTheLoyaltyCard()
        {
            var validator = new MeiAE2812U5MValidator(false, bills.Device);
            validator.Start();
            Start(validator);
            var inserted = new BlockingCollection<int>();
            handler.BillInserted += (s, e) => inserted.Add(e.Amount);

            // LoyaltyRequest swipe, then PaymentSelect Cash: loyalty card set, validator enabled.
            handler.Mode = OperationMode.REPLENISH;
            Swipe(Loyalty);
            CardInfo card = Take(infos);
            handler.setLoyaltyCard(new LoyaltyCard(card.ConsumerID, card.CardID));
            Assert.True(handler.EnableValidator());
            bills.WriteLine("5");
            bills.WriteLine("1");
            Assert.Equal(5, Take(inserted));
            Assert.Equal(1, Take(inserted));
            Assert.Equal(6, handler.ValidatorAmount);

            Assert.Equal(FinancialResult.RES_APPROVED, handler.AddCreditCash(6 * 100, new SalesTransaction()));
            Assert.Equal(TransactionType.Cash, Take(refills).Type);
            Assert.Equal(2500 + 600, Balance(Loyalty));
            Assert.Equal(0, handler.ValidatorAmount);
        }

        [Fact]
        public void FingerprintTokenIsRegisteredThenPaysShowsTheBalanceAndIsRefilled()
        {
            Start();
            new USATCredentials { Serial = ReaderSerial, Username = "kiosk", Password = "kiosk-pass" }.SaveToFile();
            var ready = new ManualResetEventSlim();
            var improper = new ManualResetEventSlim();
            var replenish = new ManualResetEventSlim();
            handler.RegisterTokenReady += (s, e) => ready.Set();
            handler.ReplenishReady += (s, e) => replenish.Set();
            handler.ImproperTokenPaymentMethod += (s, e) => improper.Set();

            // Register: only a loyalty card is taken for a token (ScanFingerPrint NEXT -> swipe).
            handler.Mode = OperationMode.REGISTER_TOKEN;
            Swipe(Credit);
            Assert.True(improper.Wait(15000));
            Swipe(Loyalty);
            Assert.True(ready.Wait(15000));
            Take(infos);
            string cardId = handler.GetCachedCardID();
            Assert.Equal(0, db.GetTokenCount(cardId));
            TokenData made = handler.GenerateToken("12345");
            handler.Mode = OperationMode.IDLE;
            Assert.True(made.Success);
            Assert.Equal(cardId, made.CardID);
            db.AddFingerPrint("fmd", "5551234");
            long fp = db.GetFingerPrints("5551234").Single().ID;
            db.AddOrUpdateToken(made.CardID, made.Token, made.MaskedTrackData, fp, made.ConsumerID);
            PaymentTokenRecord stored = db.GetFingerPrints("5551234").Single().PaymentMethods[0];
            var token = new TokenData { CardID = stored.CardID, ConsumerID = stored.ConsumerID, MaskedTrackData = stored.MaskedTrackData, Token = stored.Token };

            // Pay by fingerprint (authPlain), settled as a card sale.
            handler.Mode = OperationMode.AUTHORIZE;
            handler.AuthToken(token, 300);
            FinancialTransactionEventArgs auth = Take(auths);
            Assert.Equal(FinancialResult.RES_APPROVED, auth.ReturnCode);
            var basket = new SalesTransaction();
            basket.addToList(new SalesItem(1, 3.00, 0, 0, "A1", "Sandwich", "1"));
            handler.creditFinalizePayment(basket, 0);
            Assert.Equal(FinancialResult.RES_OK, Take(sales).ReturnCode);
            Assert.Equal(2200, Balance(Loyalty));

            // Balance by fingerprint.
            handler.Mode = OperationMode.INFO;
            Assert.Equal(2200, handler.GetTokenBalance(token));
            Assert.Equal(2200, Take(infos).Balance);

            // Refill by fingerprint: a paying card swiped, the token's card credited, its sale row written.
            DateTime since = DateTime.Now.AddMinutes(-1);
            handler.Mode = OperationMode.REPLENISH;
            handler.setLoyaltyCard(new LoyaltyCard(long.Parse(token.ConsumerID), long.Parse(token.CardID)));
            Swipe(Credit);
            Assert.True(replenish.Wait(15000));
            Assert.Equal(FinancialResult.RES_APPROVED, handler.AddCreditToken(token, 1000));
            FinancialTransactionEventArgs refill = Take(refills);
            db.AddSaleData(refill.TransactionID, refill.Amount, refill.PurchasedItems ?? new SalesTransaction((int)refill.TransactionID, DateTime.Now), DatabaseDataAccessV2.ESalesType.Cashless);
            Assert.Equal(3200, Balance(Loyalty));
            Assert.Equal(1000, db.getTotalSalesValue("0", since));
        }
    }
}
