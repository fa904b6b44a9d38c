/*
 * Each test calls Start first to build fresh services, database, reader and handler, then drives
 * the handler by setting Mode and writing track lines to the reader's pseudo-terminal. The
 * handler's events land in blocking queues that Take drains with a timeout, and Balance and Status
 * read the services' saved JSON state to check what actually reached the card provider. Mode and
 * amounts are set before a swipe, because the swipe is what starts the handler's work for that
 * mode.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using DBDataLayerV2;
using DBLayerV2Utilities.Utilities;
using FinancialManagement;
using KioskUI;
using SeltaDor;
using Talmemex.Devices.Readers.MagStripeReader;
using Talmemex.FinancialManagement;
using Xunit;

namespace KioskTests
{
    /// <summary>
    /// The payments through USATCreditHandler as the kiosk joins it: DBDataLayerV2Wrapper as
    /// service manager and offline store, MagTekMagnePrintScanner on the card-reader stand-in (a
    /// socat pseudo-terminal), and the card-payment stand-in (stubs/KioskServices) reached through
    /// the Financial_Login row, written as the setup program writes it. Token calls read USAT.config
    /// from the working directory, written here with the project's own SaveToFile.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class PaymentTests : IDisposable
    {
        /// <summary>
        /// The credit track is the one the tests expect to start with a balance of 100000 in the
        /// services' default state, as the later balance checks assume.
        /// </summary>
        private const string Credit = ";4111111111111111=25121010000000000000?";
        private const string Declined = ";4000000000000002=25121010000000000000?";
        private const string Loyalty = ";6396210000000001=25121010000000000000?";
        private const string ReaderSerial = "K3MTB42A0C1";

        /// <summary>
        /// One pseudo-terminal pair per test: the reader side opens pty.Device and the test writes
        /// swipes and serial answers into the other end.
        /// </summary>
        private readonly BarcodeScannerTests.PtyPair pty = new BarcodeScannerTests.PtyPair();
        /// <summary>
        /// Each handler event has its own queue, so a test can wait for one kind of event without
        /// consuming another; the queues are filled from the handler's threads.
        /// </summary>
        private readonly BlockingCollection<FinancialTransactionEventArgs> auths = new BlockingCollection<FinancialTransactionEventArgs>();
        private readonly BlockingCollection<FinancialTransactionEventArgs> sales = new BlockingCollection<FinancialTransactionEventArgs>();
        private readonly BlockingCollection<FinancialTransactionEventArgs> refills = new BlockingCollection<FinancialTransactionEventArgs>();
        private readonly BlockingCollection<CardInfo> infos = new BlockingCollection<CardInfo>();
        /// <summary>
        /// Created only in Start, so it stays null when a test fails before that point, which
        /// Dispose allows for.
        /// </summary>
        private MiddlewareClientTests.StandIn services;
        private DBDataLayerV2Wrapper db;
        private USATCreditHandler handler;

        public void Dispose()
        {
            // File.Delete does not throw when the file is missing, so tests that never wrote
            // USAT.config are unaffected.
            File.Delete("USAT.config");
            services?.Dispose();
            pty.Dispose();
        }

        /// <summary>
        /// The services must be running first so their URL can go into the Financial_Login row, and
        /// the database is reset before that row is inserted, or Fresh would wipe it.
        /// </summary>
        private void Start(Action<KioskServices.State> setup = null, iBillValidator validator = null)
        {
            services = new MiddlewareClientTests.StandIn(setup);
            TestDatabase.Fresh();
            db = new DBDataLayerV2Wrapper();
            db.InsertOrUpdateServiceCredential("Financial_Login", "kiosk", "kiosk-pass", services.Url("ec2"), string.Empty);
            // The reader's openDevice reads MTSCRA_PORT, so it is set before the reader is created
            // and configured.
            Environment.SetEnvironmentVariable("MTSCRA_PORT", pty.Device);
            // The reader is answered with ReaderSerial minus its first four characters, "B42A0C1",
            // while LastTranIds and the USAT credentials use the full ReaderSerial.
            pty.AnswerSerial(ReaderSerial.Substring(4));
            var reader = new MagTekMagnePrintScanner();
            reader.ConfigureDevice(null);
            // Masks in the ";411111******1111" shape that getTrack2Masked produces for a valid
            // account number.
            reader.MaskMode = ReaderSettings.ReaderMaskMode.Mask_6_star_4;
            handler = new USATCreditHandler(reader, validator, db, new VEJobList(), db);
            handler.CardAuthorizationComplete += (s, e) => auths.Add(e);
            handler.SaleCompleted += (s, e) => sales.Add(e);
            handler.RefillCompleted += (s, e) => refills.Add(e);
            handler.CardInfoAcquired += (s, e) => infos.Add(e.Info);
        }

        /// <summary>Swipes a card; the handler ignores a swipe within a second of the last one.</summary>
        private void Swipe(string track)
        {
            // 1100 ms leaves a 100 ms margin over the one-second window in which a repeat swipe is
            // ignored.
            Thread.Sleep(1100);
            pty.WriteLine(track);
        }

        private static T Take<T>(BlockingCollection<T> events)
        {
            // Waits up to 15 s; a missing event fails the test with "no event" instead of hanging.
            Assert.True(events.TryTake(out T e, 15000), "no event");
            return e;
        }

        private FinancialTransactionEventArgs Authorize(string track, int amount)
        {
            // Mode and AuthAmount must be set before the swipe, since the swipe triggers the
            // authorisation.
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
            // Picks the first card whose number, prefixed by ";", starts the track, so the track
            // string alone identifies the card.
            return services.State.GetProperty("Cards").EnumerateArray()
                .First(c => track.StartsWith(";" + c.GetProperty("Number").GetString())).GetProperty("Balance").GetInt64();
        }

        private string Status(long tranId)
        {
            // Uses the last record with that TranId, so the most recent status wins when an ID
            // appears more than once.
            return services.State.GetProperty("Transactions").EnumerateArray()
                .Last(t => t.GetProperty("TranId").GetInt64() == tranId).GetProperty("Status").GetString();
        }

        [Fact]
        public void CardPurchaseWithTheKioskFeeIsAuthorisedAndSettledWithIt()
        {
            Start();
            // Kiosk fee 150 + tax 12 in mode BOTH, decided when the card is read, before it is
            // authorised, as MainWindow.DecideKioskFee does on CardInfoAcquired.
            handler.CardInfoAcquired += (s, e) => handler.AuthFee = KioskFeeMode.BOTH.AppliesTo(150, e.Info.Type) ? 162 : 0;
            // The fee handler above runs when the card is read, so AuthFee is 162 by the time the
            // 903 is authorised.
            FinancialTransactionEventArgs auth = Authorize(Credit, 903);
            Assert.Equal(FinancialResult.RES_APPROVED, auth.ReturnCode);
            Assert.Equal("held", Status(auth.TransactionID));

            // Basket 9.03 and fee 1.62 match the 903 authorised plus the 162 fee.
            Assert.True(handler.creditFinalizePayment(Basket(9.03), 1.62));
            FinancialTransactionEventArgs sale = Take(sales);
            Assert.Equal(FinancialResult.RES_OK, sale.ReturnCode);
            Assert.Equal(auth.TransactionID, sale.TransactionID);
            Assert.Equal("settled", Status(auth.TransactionID));
            // 903 + 162 = 1065 taken from the 100000 starting balance, so the fee is settled
            // together with the purchase.
            Assert.Equal(100000 - 1065, Balance(Credit));
        }

        [Fact]
        public void CardWithoutFundsIsDeclined()
        {
            Start();
            // The Declined track is expected to be refused by the services, and the refusal is
            // recorded as "declined".
            FinancialTransactionEventArgs auth = Authorize(Declined, 450);
            Assert.Equal(FinancialResult.RES_DECLINED, auth.ReturnCode);
            Assert.Equal("declined", Status(auth.TransactionID));
        }

        [Fact]
        public void LoyaltyCardShowsItsBalanceAndPayingLowersIt()
        {
            Start();
            // INFO mode reports the card through CardInfoAcquired without authorising anything.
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
            // No AuthFee is set in this test, so only the 300 comes off: 2500 - 300 = 2200.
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
            // A refill the provider cannot be reached for is reported as failed.
            services.Stop();
            // With the services stopped the refill reports RES_FAILED; the same AddCredit is then
            // repeated once they are back.
            handler.AddCredit(1000);
            Assert.Equal(FinancialResult.RES_FAILED, Take(refills).ReturnCode);
            services.Start();
            handler.AddCredit(1000);
            Assert.Equal(FinancialResult.RES_APPROVED, Take(refills).ReturnCode);
            // Only the second, approved refill moved money: loyalty 2500 + 1000 = 3500, credit
            // card 100000 - 1000.
            Assert.Equal(3500, Balance(Loyalty));
            Assert.Equal(100000 - 1000, Balance(Credit));

            handler.Mode = OperationMode.REPLENISH_CASH;
            Swipe(Loyalty);
            Take(infos);
            // A cash refill charges no card and adds 500 to the loyalty balance: 3500 + 500 =
            // 4000.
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
            // Polls up to 100 times at 100 ms, about 10 s, for the hold to leave "held" after the
            // mode change.
            for (int i = 0; i < 100 && Status(auth.TransactionID) == "held"; i++) Thread.Sleep(100);
            Assert.Equal("cancelled", Status(auth.TransactionID));
            Assert.Equal(100000, Balance(Credit));
        }

        [Fact]
        public void OfflineLoyaltySaleIsStoredAndReplayedWhenTheServiceAnswers()
        {
            Start();
            // Must be set before the services stop, or the offline loyalty authorisation below
            // would not be approved.
            handler.OfflineTransactionsAllowed = true;
            services.Stop();

            FinancialTransactionEventArgs auth = Authorize(Loyalty, 300);
            Assert.Equal(FinancialResult.RES_APPROVED, auth.ReturnCode);
            // TransactionWasOnline false shows the approval came from the offline path, not the
            // services.
            Assert.False(auth.TransactionWasOnline);
            handler.creditFinalizePayment(Basket(3.00), 0);
            FinancialTransactionEventArgs sale = Take(sales);
            Assert.Equal(FinancialResult.RES_OK, sale.ReturnCode);
            Assert.False(sale.TransactionWasOnline);
            // The offline sale is kept as one pending auth of type Sale until it is replayed.
            Assert.Single(db.GetPendingAuths(OfflineTransactionTypes.Sale));

            // While offline the credit card is declined, even though the loyalty card above was
            // approved.
            Assert.Equal(FinancialResult.RES_DECLINED, Authorize(Credit, 450).ReturnCode);

            services.Start();
            // Replaying sends the stored auth to the services and clears the pending list, taking
            // 300 from 2500 to leave 2200.
            Assert.True(handler.RunOfflineTransactions());
            Assert.Empty(db.GetPendingAuths(OfflineTransactionTypes.Sale));
            Assert.Equal(2200, Balance(Loyalty));
        }

        [Fact]
        public void RefusedTransactionIdIsRetriedPastTheProvidersLast()
        {
            // The provider's last transaction ID is set 1000 s past the current Unix time.
            long last = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1000;
            Start(s => s.LastTranIds[ReaderSerial] = last);
            handler.AuthFee = 162;
            FinancialTransactionEventArgs auth = Authorize(Credit, 450);
            Assert.Equal(FinancialResult.RES_APPROVED, auth.ReturnCode);
            // The approved ID is one past the provider's last, last + 1.
            Assert.Equal(last + 1, auth.TransactionID);
            // The retried authorisation is settled once with its fee.
            Assert.True(handler.creditFinalizePayment(Basket(4.50), 1.62));
            Assert.Equal(FinancialResult.RES_OK, Take(sales).ReturnCode);
            // 450 + 162 = 612 comes off once, so the retried authorisation is not charged twice.
            Assert.Equal(100000 - 612, Balance(Credit));
        }

        [Fact]
        public void PendingCredentialChangeIsSavedAsTheFinancialLogin()
        {
            // Only Start runs before the checks, so the pending password change is taken up while
            // the handler is built.
            Start(s => s.Accounts[0].NewPassword = "rotated-pass");
            Assert.Equal("rotated-pass", db.getFinancialService().Password);
            Assert.Equal("rotated-pass", services.State.GetProperty("Accounts")[0].GetProperty("Password").GetString());
        }

        [Fact]
        public void CashRefillTakesBillsThroughTheHandlerAndCreditsTheLoyaltyCard()
        {
            using var bills = new BarcodeScannerTests.PtyPair();
            // The bill validator reads its own second pseudo-terminal, separate from the card
            // reader's.
            var validator = new MeiAE2812U5MValidator(false, bills.Device);
            validator.Start();
            Start(validator: validator);
            var inserted = new BlockingCollection<int>();
            handler.BillInserted += (s, e) => inserted.Add(e.Amount);

            // LoyaltyRequest swipe, then PaymentSelect Cash: loyalty card set, validator enabled.
            handler.Mode = OperationMode.REPLENISH;
            Swipe(Loyalty);
            CardInfo card = Take(infos);
            // The loyalty card taken from the swipe's card info is the one the cash refill
            // credits.
            handler.setLoyaltyCard(new LoyaltyCard(card.ConsumerID, card.CardID));
            Assert.True(handler.EnableValidator());
            bills.WriteLine("5");
            bills.WriteLine("1");
            Assert.Equal(5, Take(inserted));
            Assert.Equal(1, Take(inserted));
            Assert.Equal(6, handler.ValidatorAmount);

            // ValidatorAmount counts whole units, 5 + 1 = 6, while AddCreditCash takes that amount
            // times 100, giving 600 to add to 2500.
            Assert.Equal(FinancialResult.RES_APPROVED, handler.AddCreditCash(6 * 100, new SalesTransaction()));
            Assert.Equal(TransactionType.Cash, Take(refills).Type);
            Assert.Equal(2500 + 600, Balance(Loyalty));
            // The validator total goes back to 0 once the refill has used the inserted bills.
            Assert.Equal(0, handler.ValidatorAmount);
        }

        [Fact]
        public void FingerprintTokenIsRegisteredThenPaysShowsTheBalanceAndIsRefilled()
        {
            Start();
            // Token calls read USAT.config from the working directory; Dispose deletes it
            // afterwards.
            new USATCredentials { Serial = ReaderSerial, Username = "kiosk", Password = "kiosk-pass" }.SaveToFile();
            var ready = new ManualResetEventSlim();
            var improper = new ManualResetEventSlim();
            var replenish = new ManualResetEventSlim();
            handler.RegisterTokenReady += (s, e) => ready.Set();
            handler.ReplenishReady += (s, e) => replenish.Set();
            handler.ImproperTokenPaymentMethod += (s, e) => improper.Set();

            // Register: only a loyalty card is taken for a token (ScanFingerPrint NEXT -> swipe).
            handler.Mode = OperationMode.REGISTER_TOKEN;
            // In REGISTER_TOKEN mode a credit card raises ImproperTokenPaymentMethod instead of
            // RegisterTokenReady.
            Swipe(Credit);
            Assert.True(improper.Wait(15000));
            Swipe(Loyalty);
            Assert.True(ready.Wait(15000));
            Take(infos);
            // The card ID cached from the loyalty swipe; it is expected to have no tokens yet and
            // to come back on the generated token.
            string cardId = handler.GetCachedCardID();
            Assert.Equal(0, db.GetTokenCount(cardId));
            TokenData made = handler.GenerateToken("12345");
            handler.Mode = OperationMode.IDLE;
            Assert.True(made.Success);
            Assert.Equal(cardId, made.CardID);
            db.AddFingerPrint("fmd", "5551234");
            long fp = db.GetFingerPrints("5551234").Single().ID;
            // The token is stored against the fingerprint's ID, and the test then pays with the
            // stored record rather than with the generated one.
            db.AddOrUpdateToken(made.CardID, made.Token, made.MaskedTrackData, fp, made.ConsumerID);
            PaymentTokenRecord stored = db.GetFingerPrints("5551234").Single().PaymentMethods[0];
            var token = new TokenData { CardID = stored.CardID, ConsumerID = stored.ConsumerID, MaskedTrackData = stored.MaskedTrackData, Token = stored.Token };

            // Pay by fingerprint (authPlain) with the kiosk fee decided for a loyalty payment, as
            // ScanFingerPrint.AttemptPayment does; settled as a card sale, fee included.
            handler.Mode = OperationMode.AUTHORIZE;
            // A loyalty payment under LOYALTY mode carries the 162 fee, so 300 + 162 = 462 is
            // charged.
            handler.AuthFee = KioskFeeMode.LOYALTY.AppliesTo(150, CardType.Loyalty) ? 162 : 0;
            handler.AuthToken(token, 300);
            FinancialTransactionEventArgs auth = Take(auths);
            Assert.Equal(FinancialResult.RES_APPROVED, auth.ReturnCode);
            handler.creditFinalizePayment(Basket(3.00), 1.62);
            Assert.Equal(FinancialResult.RES_OK, Take(sales).ReturnCode);
            // 2500 - 462 = 2038 after the token payment.
            Assert.Equal(2500 - 462, Balance(Loyalty));

            // Balance by fingerprint.
            handler.Mode = OperationMode.INFO;
            // The balance is both returned and raised through CardInfoAcquired, and both show
            // 2038.
            Assert.Equal(2038, handler.GetTokenBalance(token));
            Assert.Equal(2038, Take(infos).Balance);

            // Refill by fingerprint: a paying card swiped, the token's card credited, its sale row written.
            DateTime since = DateTime.Now.AddMinutes(-1);
            handler.Mode = OperationMode.REPLENISH;
            // The token's IDs are parsed as long; a non-numeric ID would throw here.
            handler.setLoyaltyCard(new LoyaltyCard(long.Parse(token.ConsumerID), long.Parse(token.CardID)));
            Swipe(Credit);
            Assert.True(replenish.Wait(15000));
            Assert.Equal(FinancialResult.RES_APPROVED, handler.AddCreditToken(token, 1000));
            FinancialTransactionEventArgs refill = Take(refills);
            // The test writes the sale row itself, using a new SalesTransaction built from the
            // refill's ID when PurchasedItems is null.
            db.AddSaleData(refill.TransactionID, refill.Amount, refill.PurchasedItems ?? new SalesTransaction((int)refill.TransactionID, DateTime.Now), DatabaseDataAccessV2.ESalesType.Cashless);
            Assert.Equal(3038, Balance(Loyalty));
            // The refill row of 1000 is the only sale written since one minute ago, and the
            // loyalty card rose from 2038 to 3038.
            Assert.Equal(1000, db.getTotalSalesValue("0", since));
        }
    }
}
