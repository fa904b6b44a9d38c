/*
 * A raw swipe line is written into a pseudo-terminal pair whose device path reaches the scanner
 * through MTSCRA_PORT. The test thread then waits on a blocking collection that the
 * MagstripeScanned handler fills. The pty pair is created per test instance and disposed after the
 * test.
 */
using System;
using System.Collections.Concurrent;
using Talmemex.Devices.Readers.MagStripeReader;
using Xunit;

namespace KioskTests
{
    /// <summary>
    /// The card reader through MagTekMagnePrintScanner on a socat pseudo-terminal named by
    /// MTSCRA_PORT; the test plays the reader's side of the line.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class MagStripeReaderTests : IDisposable
    {
        private const string Swipe = ";4111111111111111=25121010000000000000?";
        private readonly BarcodeScannerTests.PtyPair pty = new BarcodeScannerTests.PtyPair();
        private readonly MagTekMagnePrintScanner scanner = new MagTekMagnePrintScanner();
        /// <summary>
        /// Collects swipes from the event thread so the test can wait with a timeout.
        /// </summary>
        private readonly BlockingCollection<CardSwipeData> swipes = new BlockingCollection<CardSwipeData>();

        public MagStripeReaderTests()
        {
            // Set before ConfigureDevice, which opens the port.
            Environment.SetEnvironmentVariable("MTSCRA_PORT", pty.Device);
            scanner.MagstripeScanned += (s, e) => swipes.Add(e.Data);
        }

        public void Dispose()
        {
            pty.Dispose();
        }

        [Fact]
        public void SwipeArrivesMaskedInTheConfiguredMode()
        {
            scanner.ConfigureDevice(null);
            scanner.MaskMode = ReaderSettings.ReaderMaskMode.Mask_6_star_4;
            pty.WriteLine(Swipe);
            // Waits up to 5000 ms; false means no swipe event was raised.
            Assert.True(swipes.TryTake(out var data, 5000));
            // Keeps the first 6 and last 4 digits, stars the middle, and keeps the leading ';'.
            Assert.Equal(";411111******1111", data.MaskedTrack2Data);
            // 17 is the length of the masked string above.
            Assert.Equal(17, data.UnencryptedDataLen);
        }
    }
}
