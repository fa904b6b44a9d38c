using System;
using System.Collections.Concurrent;
using System.Threading;
using Talmemex.Devices.Readers.MagStripeReader;
using Xunit;

namespace Kiosk.Tests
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
        private readonly BlockingCollection<CardSwipeData> swipes = new BlockingCollection<CardSwipeData>();

        public MagStripeReaderTests()
        {
            Environment.SetEnvironmentVariable("MTSCRA_PORT", pty.Device);
            scanner.MagstripeScanned += (s, e) => swipes.Add(e.Data);
        }

        public void Dispose()
        {
            pty.Dispose();
        }

        [Fact]
        public void OpeningRaisesConnectionChangedWithTheReadersSerial()
        {
            // The reader answers the serial request written on open.
            pty.AnswerSerial("B42A0C1");
            var changed = false;
            scanner.MagstripeConnectionChanged += (s, e) => changed = true;
            scanner.ConfigureDevice(null);
            Assert.True(changed);
            Assert.Equal("K3MTB42A0C1", scanner.DeviceSerial);
        }

        [Fact]
        public void SwipeArrivesMaskedInTheConfiguredMode()
        {
            scanner.ConfigureDevice(null);
            scanner.MaskMode = ReaderSettings.ReaderMaskMode.Mask_6_star_4;
            pty.WriteLine(Swipe);
            Assert.True(swipes.TryTake(out var data, 5000));
            Assert.Equal(";411111******1111", data.MaskedTrack2Data);
            Assert.Equal(17, data.UnencryptedDataLen);
        }

        [Fact]
        public void SwipeMaskedInTheOtherModeIsRefused()
        {
            scanner.ConfigureDevice(null);
            scanner.MaskMode = ReaderSettings.ReaderMaskMode.Mask_4_star_4;
            pty.WriteLine(Swipe);
            Thread.Sleep(500);
            scanner.MaskMode = ReaderSettings.ReaderMaskMode.Mask_6_star_4;
            pty.WriteLine(";5500000000000004=25121010000000000000?");
            Assert.True(swipes.TryTake(out var data, 5000));
            Assert.Equal(";550000******0004", data.MaskedTrack2Data);
            Assert.Empty(swipes);
        }
    }
}
