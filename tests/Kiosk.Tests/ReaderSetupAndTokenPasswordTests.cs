using System;
using System.IO;
using DBDataLayerV2;
using DBLayerV2Utilities.Utilities;
using SeltaDor;
using Talmemex.Devices.Readers.MagStripeReader;
using Talmemex.FinancialManagement;
using Xunit;

namespace KioskTests
{
    /// <summary>
    /// Card-reader setup (setup program's Hardware Info pass, the kiosk's reader reconnect) and the
    /// token-account password rotation, through the library steps those screens call.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class ReaderSetupAndTokenPasswordTests : IDisposable
    {
        /// <summary>
        /// One pty pair per instance, disposed after each test.
        /// </summary>
        private readonly BarcodeScannerTests.PtyPair pty = new BarcodeScannerTests.PtyPair();

        public void Dispose()
        {
            pty.Dispose();
        }

        [Fact]
        public void HardwareInfoSavesThePolledReaderSerialTheKioskChecksAgainst()
        {
            // The reset happens inside the tests that use the database, not in the constructor.
            TestDatabase.Fresh();
            var access = new DBDataLayerV2Wrapper();
            // The Selections Save writes the reader's row with an empty serial first.
            access.UpdateOrAddHardwareInfo("MagStripeReader", "MagTek", "USB+DLL", string.Empty, "SecurMag", "POS HID", "", "");
            Environment.SetEnvironmentVariable("MTSCRA_PORT", pty.Device);
            // The reader answers with "B42A0C1", and the polled serial comes back prefixed "K3MT".
            pty.AnswerSerial("B42A0C1");

            // As the setup program builds the MagTek entry's panel and saves the serial entered.
            var device = Activator.CreateInstance(typeof(MagTekMagnePrintScanner)) as iVEHardwareComponent;
            // The reader is built by type and driven through iVEHardwareComponent, as the setup
            // program does. Access is set before polling.
            device.ConfigureDevice(access);
            device.Access = access;
            string polled = device.PollDeviceForID();
            device.Access.UpdateOrAddHardwareInfo("MagStripeReader", "MagTek", "USB+DLL", polled, "SecurMag", "POS HID", "", "");

            Assert.Equal("K3MTB42A0C1", polled);
            // The stored serial must contain the polled one.
            Assert.Contains(polled, new DatabaseDataAccessV2().GetHardwareInfo("MagStripeReader").SerialNumber);
            Assert.Equal(polled, access.getCashlessSerial());
        }

        [Fact]
        public void RetryReaderConnectsALateReaderAndRefreshesItsSerial()
        {
            // The ".absent" suffix names a path that does not exist, so no reader connects and
            // polling gives an empty string.
            Environment.SetEnvironmentVariable("MTSCRA_PORT", pty.Device + ".absent");
            var reader = new MagTekMagnePrintScanner();
            reader.ConfigureDevice(null);
            Assert.Equal(string.Empty, reader.PollDeviceForID());

            var changed = false;
            reader.MagstripeConnectionChanged += (s, e) => changed = true;
            Environment.SetEnvironmentVariable("MTSCRA_PORT", pty.Device);
            pty.AnswerSerial("B42A0C1");
            // Reconnecting picks up the port set just above and raises MagstripeConnectionChanged.
            reader.ReconnectReader();

            Assert.True(changed);
            Assert.Equal("K3MTB42A0C1", reader.PollDeviceForID());
        }

        [Fact]
        public void TokenAccountPasswordIsRotatedInItsFile()
        {
            using (var services = new MiddlewareClientTests.StandIn(s => s.Accounts.Add(new KioskServices.Account { Username = "token", Password = "token-pass", NewPassword = "token-rotated" })))
            {
                TestDatabase.Fresh();
                var db = new DBDataLayerV2Wrapper();
                db.InsertOrUpdateServiceCredential("Financial_Login", "kiosk", "kiosk-pass", services.Url("ec2"), string.Empty);
                // The file's Serial matches the reader's DeviceSerial below.
                new USATCredentials { Serial = "K3MTB42A0C1", Username = "token", Password = "token-pass" }.SaveToFile();
                try
                {
                    var reader = new MagTekMagnePrintScanner { DeviceSerial = "K3MTB42A0C1" };
                    new USATCreditHandler(reader, null, db, new VEJobList(), db).UpdateTokenPassword();

                    Assert.Equal("token-rotated", new USATCredentials().LoadFromFile().Password);
                    // Rotation changes only the file; the Financial_Login row keeps its password.
                    Assert.Equal("kiosk-pass", db.getFinancialService().Password);
                }
                finally
                {
                    // Deleted in finally, so a failure does not leave the file for later tests.
                    File.Delete("USAT.config");
                }
            }
        }
    }
}
