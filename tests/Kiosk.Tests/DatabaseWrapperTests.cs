/*
 * Each test writes through DBDataLayerV2Wrapper and reads the rows back, either through the
 * wrapper or straight through DatabaseDataAccessV2, so both paths must agree on the same rows. The
 * rows cover hardware, service credentials, the option-based kiosk id, sale totals and fingerprint
 * tokens. Membership in TestDatabase.Collection keeps xUnit from running these tests in parallel
 * with the other classes that also reset the shared database file.
 */
using System;
using System.Linq;
using DBDataLayerV2;
using DBLayerV2Utilities;
using DBLayerV2Utilities.Utilities;
using SeltaDor;
using Talmemex.FinancialManagement;
using Xunit;

namespace KioskTests
{
    /// <summary>
    /// DBDataLayerV2Wrapper, as the kiosk and the setup program call it, on a new database file per test.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class DatabaseWrapperTests
    {
        /// <summary>
        /// xUnit builds a new instance for every Fact, so each test gets its own wrapper, created
        /// right after the reset.
        /// </summary>
        private readonly DBDataLayerV2Wrapper wrapper;

        public DatabaseWrapperTests()
        {
            // The reset comes before the wrapper is built, so no test sees rows left by another.
            TestDatabase.Fresh();
            wrapper = new DBDataLayerV2Wrapper();
        }

        [Fact]
        public void HardwareWrittenBySetupIsReadBackWithItsSearchTerms()
        {
            // The fourth argument is the serial and the fifth the model. The last three arguments
            // come back, in order, as MainSearch, SecondarySearch and Exclusion.
            wrapper.UpdateOrAddHardwareInfo(HardwareTypes.MagStripeReader, "MagTek", "USB", "B123", "DynaMag", "USB Input Device", "VID_0801", "MI_01");

            HardwareSearchTerms terms = new HardwareSearchTerms();
            // The row is read raw, bypassing the wrapper. parseSearchTerms then splits its single
            // stored DeviceSearchString into the three terms.
            terms.parseSearchTerms(new DatabaseDataAccessV2().GetHardwareInfo(HardwareTypes.MagStripeReader).DeviceSearchString);

            Assert.Equal("DynaMag", wrapper.GetHardwareModel(HardwareTypes.MagStripeReader));
            Assert.Equal("B123", wrapper.getCashlessSerial());
            Assert.Equal(new[] { "USB Input Device", "VID_0801", "MI_01" }, new[] { terms.MainSearch, terms.SecondarySearch, terms.Exclusion });
            // A hardware type with no row gives an empty string, not null.
            Assert.Equal(string.Empty, wrapper.GetHardwareModel(HardwareTypes.DexPort));
            // No bill validator row: the kiosk starts without one.
            Assert.Null(wrapper.getBillValidator());
        }

        [Fact]
        public void ServiceCredentialsAreReadByServiceName()
        {
            // AddServiceCredential takes the certificate before the endpoint.
            // InsertOrUpdateServiceCredential below takes the endpoint before the certificate; the
            // two assertions further down depend on that order.
            Assert.True(wrapper.AddServiceCredential("Financial_Login", "user", "pass", "cert", "http://127.0.0.1:5000/ec2"));
            wrapper.InsertOrUpdateServiceCredential("Kiosk_Middleware", "kiosk", "secret", "http://127.0.0.1:5000/api", "");

            VEServiceCredentials financial = wrapper.getFinancialService();

            Assert.Equal(new[] { "user", "pass", "cert", "http://127.0.0.1:5000/ec2" }, new[] { financial.Username, financial.Password, financial.Certificate, financial.Endpoint });
            Assert.Equal("http://127.0.0.1:5000/api", wrapper.GetServiceEndpoint("Kiosk_Middleware"));
            // An unknown service name yields an empty string.
            Assert.Equal(string.Empty, wrapper.GetServiceEndpoint("Email_service"));
            // As InitCreditHandler finds the endpoint that picks the live credit handler.
            DatabaseDataAccessV2 data = new DatabaseDataAccessV2();
            // Two lookups: the name resolves to an id, and the id resolves to the credential row.
            Assert.Equal("http://127.0.0.1:5000/ec2", data.GetServiceCredential(data.GetServiceID("Financial_Login")).EndpointURL);
        }

        [Fact]
        public void KioskIdSavedFromTheSerialBoxIsTheDeviceId()
        {
            // As the setup program saves the kiosk serial box.
            wrapper.AddOptionData("DeviceID", "KIOSK-1", (int)OptionTableIDs.OptionID.DeviceID);
            // A second save under the same option id replaces the first value rather than adding a
            // row. The getDeviceID assertion below shows this.
            wrapper.AddOptionData("DeviceID", "KIOSK-42", (int)OptionTableIDs.OptionID.DeviceID);

            Assert.Equal("KIOSK-42", wrapper.getDeviceID());
            Assert.Equal("KIOSK-42", wrapper.GetKioskID());

            wrapper.RemoveOption((int)OptionTableIDs.OptionID.DeviceID);
            // After removal, getDeviceID no longer returns the saved id, while GetKioskID falls
            // back to an empty string.
            Assert.NotEqual("KIOSK-42", wrapper.getDeviceID());
            Assert.Equal(string.Empty, wrapper.GetKioskID());
        }

        [Fact]
        public void AddSaleDataWritesATotalRowAndOneRowPerUnit()
        {
            // The window starts a minute back, so both sales written below fall inside it.
            DateTime since = DateTime.Now.AddMinutes(-1);
            SalesTransaction sale = new SalesTransaction(9, DateTime.Now);
            sale.addToList(new SalesItem(3, 1.50, 0.12, 0.08, "A1", "Cola", "11"));
            sale.addToList(new SalesItem(1, 2.00, 0.00, 0.00, "B2", "Chips", "12"));

            SalesTransaction cash = new SalesTransaction(10, DateTime.Now);
            cash.addToList(new SalesItem(1, 2.00, 0.00, 0.00, "B2", "Chips", "12"));

            // The total passed in is the transaction's own SalesTotalCents. The total query below
            // expects 686 for this sale, which matches 3 × (150 + 12) + 200.
            wrapper.AddSaleData(9, sale.SalesTotalCents, sale, DatabaseDataAccessV2.ESalesType.Cashless, 1.62M);
            wrapper.AddSaleData(10, cash.SalesTotalCents, cash, DatabaseDataAccessV2.ESalesType.Cash);

            // Sale items carry no machine id, so their rows are stored under "".
            Assert.Equal(686 + 200, wrapper.getTotalSalesValue("0", since));
            // Four rows: one per unit, meaning three colas plus one chips.
            Assert.Equal(4, wrapper.getCashlessSales("", since, 'A'));
            // Only the cashless sale's unit rows count here: 3 × 162 = 486 for the colas plus 200
            // for its chips. The separate cash sale's 200 is excluded.
            Assert.Equal(486 + 200, wrapper.getCashlessSalesValue("", since, 'A'));
            Assert.Equal(0, wrapper.getCashlessSalesValue("", since, 'B'));
            Assert.Equal(1, wrapper.getCashSales("", since));
            Assert.Equal(200, wrapper.getCashSalesValue(since));
            // Counts units of selection A1: the three colas.
            Assert.Equal(3, wrapper.getSales("A1", "", since));
        }

        [Fact]
        public void FingerprintsCarryTheirTokensUntilDeleted()
        {
            wrapper.AddFingerPrint("fmd", "1234");
            // The second argument to AddFingerPrint is the lookup key. Single fails the test
            // unless exactly one print matches.
            long fp = wrapper.GetFingerPrints("1234").Single().ID;
            wrapper.AddOrUpdateToken("card-1", "tok-1", "4111**1111", fp, "c1");
            wrapper.AddOrUpdateToken("card-2", "tok-2", "5500**0004", fp, "c1");

            // Sorted because the test does not depend on the order PaymentMethods comes back in.
            Assert.Equal(new[] { "card-1", "card-2" }, wrapper.GetFingerPrints("1234").Single().PaymentMethods.Select(p => p.CardID).OrderBy(c => c));

            wrapper.DeleteTokens(fp);
            // Once its tokens are deleted, a fingerprint reports PaymentMethods as null, not as an
            // empty collection.
            Assert.Null(wrapper.GetFingerprint(fp).PaymentMethods);
        }
    }
}
