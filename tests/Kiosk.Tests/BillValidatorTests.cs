/*
 * Drives MeiAE2812U5MValidator through iBillValidator over a socat pseudo-terminal pair, which the
 * constructor builds anew for each test. Insert writes a bill's value as an ASCII line into the
 * feeder end. Events are logged as short strings in one BlockingCollection, so Next returns them
 * in order, or null when nothing arrives within the wait. The tests check that bills count only
 * while acceptance is enabled, and that in escrow mode a bill is held until AcceptBill or
 * RejectBill.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using SeltaDor;
using Talmemex.FinancialManagement;
using Xunit;

namespace KioskTests
{
    /// <summary>
    /// The bill validator as DBDataLayerV2Wrapper.getBillValidator builds it, on a socat
    /// pseudo-terminal pair: the validator opens one end, the test feeds bills into the other.
    /// </summary>
    public class BillValidatorTests : IDisposable
    {
        private readonly Process socat;
        private readonly string device;
        private readonly string feeder;
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();

        public BillValidatorTests()
        {
            // The Guid keeps the link names of separate test instances apart. xUnit makes a new
            // instance, and so a new socat, for every test.
            string stem = Path.Combine(Path.GetTempPath(), "bill" + Guid.NewGuid().ToString("N"));
            device = stem + "A";
            feeder = stem + "B";
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={device} pty,raw,echo=0,link={feeder}"));
            for (int i = 0; i < 100 && !(File.Exists(device) && File.Exists(feeder)); i++)
                Thread.Sleep(50);
        }

        public void Dispose()
        {
            socat.Kill();
            socat.Dispose();
        }

        private iBillValidator Start(bool escrowMode)
        {
            iBillValidator validator = new MeiAE2812U5MValidator(escrowMode, device);
            validator.BillInserted += (s, e) => events.Add("inserted " + e.Amount);
            validator.BillEscrowed += (s, e) => events.Add("escrowed " + e.Amount);
            validator.BillReturned += (s, e) => events.Add("returned");
            validator.Start();
            Assert.True(validator.Connected);
            return validator;
        }

        private void Insert(int value)
        {
            using (var stream = new FileStream(feeder, FileMode.Open, FileAccess.Write))
                stream.Write(Encoding.ASCII.GetBytes(value + "\n"));
        }

        private string Next(int timeoutMs = 3000)
        {
            string e;
            return events.TryTake(out e, timeoutMs) ? e : null;
        }

        [Fact]
        public void BillsAreTakenOnlyWhileAcceptanceIsEnabled()
        {
            iBillValidator validator = Start(false);
            Insert(5);
            // A null after 500 ms shows that the 5 inserted before EnableAll raised no event.
            Assert.Null(Next(500));

            validator.EnableAll();
            Insert(20);
            Assert.Equal("inserted 20", Next());

            // After HandleColdStart, the 10 must raise nothing, so acceptance has to be off again.
            validator.HandleColdStart();
            Insert(10);
            Assert.Null(Next(500));
        }

        [Fact]
        public void EscrowedBillIsStackedOnAcceptAndReturnedOnReject()
        {
            iBillValidator validator = Start(true);
            validator.EnableAll();

            Insert(10);
            Assert.Equal("escrowed 10", Next());
            Assert.Equal(10, validator.EscrowValue);
            validator.AcceptBill();
            Assert.Equal("inserted 10", Next());

            Insert(5);
            Assert.Equal("escrowed 5", Next());
            validator.RejectBill();
            Assert.Equal("returned", Next());
            Assert.Null(Next(500));
        }
    }
}
