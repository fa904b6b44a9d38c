using System;
using System.Linq;
using DBDataLayerV2;
using DBLayerV2Utilities;
using DBLayerV2Utilities.Utilities;
using SeltaDor;
using Talmemex.FinancialManagement;
using Xunit;

namespace Kiosk.Tests
{
    /// <summary>
    /// DBDataLayerV2Wrapper, as the kiosk and the setup program call it, on a new database file per test.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class DatabaseWrapperTests
    {
        private readonly DBDataLayerV2Wrapper wrapper;

        public DatabaseWrapperTests()
        {
            TestDatabase.Fresh();
            wrapper = new DBDataLayerV2Wrapper();
        }

        [Fact]
        public void HardwareWrittenBySetupIsReadBackWithItsSearchTerms()
        {
            wrapper.UpdateOrAddHardwareInfo(HardwareTypes.MagStripeReader, "MagTek", "USB", "B123", "DynaMag", "USB Input Device", "VID_0801", "MI_01");

            HardwareSearchTerms terms = new HardwareSearchTerms();
            terms.parseSearchTerms(new DatabaseDataAccessV2().GetHardwareInfo(HardwareTypes.MagStripeReader).DeviceSearchString);

            Assert.Equal("DynaMag", wrapper.GetHardwareModel(HardwareTypes.MagStripeReader));
            Assert.Equal("B123", wrapper.getCashlessSerial());
            Assert.Equal(new[] { "USB Input Device", "VID_0801", "MI_01" }, new[] { terms.MainSearch, terms.SecondarySearch, terms.Exclusion });
            Assert.Equal(string.Empty, wrapper.GetHardwareModel(HardwareTypes.DexPort));
        }

        [Fact]
        public void BillValidatorIsBuiltOnlyForModelAE2812U5M()
        {
            Assert.Null(wrapper.getBillValidator());

            wrapper.UpdateOrAddHardwareInfo(HardwareTypes.BillValidator, "MEI", "Serial", "V1", "SC66", "USB Serial Port");
            Assert.Null(wrapper.getBillValidator());

            wrapper.UpdateOrAddHardwareInfo(HardwareTypes.BillValidator, "MEI", "Serial", "V1", "AE2812U5M", "USB Serial Port");
            iBillValidator validator = null;
            Exception error = Record.Exception(() => validator = wrapper.getBillValidator());
            // The port is found through WMI, which only Windows has.
            if (OperatingSystem.IsWindows())
                Assert.IsType<MeiAE2812U5MValidator>(validator);
            else
                Assert.IsType<PlatformNotSupportedException>(error);
        }

        [Fact]
        public void ServiceCredentialsAreReadByServiceName()
        {
            Assert.True(wrapper.AddServiceCredential("Financial_Login", "user", "pass", "cert", "http://127.0.0.1:5000/ec2"));
            wrapper.InsertOrUpdateServiceCredential("Kiosk_Middleware", "kiosk", "secret", "http://127.0.0.1:5000/api", "");

            VEServiceCredentials financial = wrapper.getFinancialService();

            Assert.Equal(new[] { "user", "pass", "cert", "http://127.0.0.1:5000/ec2" }, new[] { financial.Username, financial.Password, financial.Certificate, financial.Endpoint });
            Assert.Equal("http://127.0.0.1:5000/api", wrapper.GetServiceEndpoint("Kiosk_Middleware"));
            Assert.Equal(string.Empty, wrapper.GetServiceEndpoint("Email_service"));
        }

        [Fact]
        public void KioskIdSavedFromTheSerialBoxIsTheDeviceId()
        {
            // As the setup program saves the kiosk serial box.
            wrapper.AddOptionData("DeviceID", "KIOSK-1", (int)OptionTableIDs.OptionID.DeviceID);
            wrapper.AddOptionData("DeviceID", "KIOSK-42", (int)OptionTableIDs.OptionID.DeviceID);

            Assert.Equal("KIOSK-42", wrapper.getDeviceID());
            Assert.Equal("KIOSK-42", wrapper.GetKioskID());

            wrapper.RemoveOption((int)OptionTableIDs.OptionID.DeviceID);
            Assert.NotEqual("KIOSK-42", wrapper.getDeviceID());
            Assert.Equal(string.Empty, wrapper.GetKioskID());
        }

        [Fact]
        public void AddSaleDataWritesATotalRowAndOneRowPerUnit()
        {
            DateTime since = DateTime.Now.AddMinutes(-1);
            SalesTransaction sale = new SalesTransaction(9, DateTime.Now);
            sale.addToList(new SalesItem(3, 1.50, 0.12, 0.08, "A1", "Cola", "11"));
            sale.addToList(new SalesItem(1, 2.00, 0.00, 0.00, "B2", "Chips", "12"));

            SalesTransaction cash = new SalesTransaction(10, DateTime.Now);
            cash.addToList(new SalesItem(1, 2.00, 0.00, 0.00, "B2", "Chips", "12"));

            wrapper.AddSaleData(9, sale.SalesTotalCents, sale, DatabaseDataAccessV2.ESalesType.Cashless, 1.62M);
            wrapper.AddSaleData(10, cash.SalesTotalCents, cash, DatabaseDataAccessV2.ESalesType.Cash);

            // Sale items carry no machine id, so their rows are stored under "".
            Assert.Equal(686 + 200, wrapper.getTotalSalesValue("0", since));
            Assert.Equal(4, wrapper.getCashlessSales("", since, 'A'));
            Assert.Equal(486 + 200, wrapper.getCashlessSalesValue("", since, 'A'));
            Assert.Equal(0, wrapper.getCashlessSalesValue("", since, 'B'));
            Assert.Equal(1, wrapper.getCashSales("", since));
            Assert.Equal(200, wrapper.getCashSalesValue(since));
            Assert.Equal(3, wrapper.getSales("A1", "", since));
        }

        [Fact]
        public void OfflineTransactionsCountAgainstTheCardUntilCompleted()
        {
            const string card = "411111******1111";
            wrapper.StoreOfflineAuth(300, "enc", 3, "ksn", OfflineTransactionTypes.Sale, card, 1);
            wrapper.StoreOfflineToken(200, "tok", "card-1", OfflineTransactionTypes.Sale, card);
            wrapper.StoreOfflineAuth(1000, "enc", 3, "ksn", OfflineTransactionTypes.LoyaltyRefill, card, 2);
            wrapper.StoreOfflineSale(55, 150, card);

            Assert.Equal(650, wrapper.getOutstandingDebt(card));
            Assert.Equal(1150, wrapper.getOutstandingIncome(card));

            FinancialManagement.PendingAuth auth = wrapper.GetPendingAuths(OfflineTransactionTypes.Sale).Single();
            FinancialManagement.PendingToken token = wrapper.GetPendingTokens(OfflineTransactionTypes.Sale).Single();
            FinancialManagement.PendingSale pending = wrapper.GetPendingSales().Single();
            Assert.Equal(300, auth.Amount);
            Assert.Equal("card-1", token.cardID);
            Assert.Equal(55, pending.TransactionID);
            Assert.Equal(150, pending.Amount);

            wrapper.CompleteOfflineAuth(auth.ID);
            wrapper.CompleteOfflineTokenAuth(token.ID);
            wrapper.CompleteOfflineSale(pending.TransactionID);

            Assert.Equal(0, wrapper.getOutstandingDebt(card));
            Assert.Empty(wrapper.GetPendingSales());
            Assert.Empty(wrapper.GetPendingTokens(OfflineTransactionTypes.Sale));
            Assert.Single(wrapper.GetPendingAuths(OfflineTransactionTypes.LoyaltyRefill));
        }

        [Fact]
        public void DexEventsAreCountedByTypeSinceATime()
        {
            DateTime since = new DateTime(2024, 5, 1, 12, 0, 0);
            wrapper.AddDEXEvent("DoorOpen", since, 1);
            wrapper.AddDEXEvent("DoorOpen", since.AddMinutes(5), 1);
            wrapper.AddDEXEvent("PowerOut", since.AddMinutes(5), 1);

            Assert.Equal(1, wrapper.getDEXEventCount("1", since, "DoorOpen"));
        }

        [Fact]
        public void FingerprintsCarryTheirTokensUntilDeleted()
        {
            wrapper.AddFingerPrint("fmd", "1234");
            long fp = wrapper.GetFingerPrints("1234").Single().ID;
            wrapper.AddOrUpdateToken("card-1", "tok-1", "4111**1111", fp, "c1");
            wrapper.AddOrUpdateToken("card-2", "tok-2", "5500**0004", fp, "c1");

            Assert.Equal(new[] { "card-1", "card-2" }, wrapper.GetFingerPrints("1234").Single().PaymentMethods.Select(p => p.CardID).OrderBy(c => c));

            wrapper.DeleteToken(fp, "card-1");
            Assert.Equal(0, wrapper.GetTokenCount("card-1"));
            Assert.Equal(1, wrapper.GetTokenCount("card-2"));

            wrapper.DeleteTokens(fp);
            Assert.Null(wrapper.GetFingerprint(fp).PaymentMethods);
        }
    }
}
