/*
 * Each capture starts a background task that writes a synthetic 128 × 128 greyscale PGM into the
 * reader folder after a short delay, while TryCaptureFingerprint blocks waiting for it. Two
 * captures are then compared. The same whorl must score within the default threshold, and a whorl
 * against straight stripes must score above it. The folder is created per test instance and
 * deleted in Dispose; the environment variable is process-wide and is overwritten by each new
 * instance.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Talmemex.Devices.Readers.FingerprintScanner;
using Xunit;

namespace KioskTests
{
    /// <summary>
    /// DigitalPersonaFingerprintScanner on a reader folder named by DPURUNET_READERS; a finger
    /// on the reader is a PGM image written into the folder while a capture waits.
    /// </summary>
    public class FingerprintScannerTests : IDisposable
    {
        // ScanFingerPrint's threshold when FingerprintSensitivity is not configured.
        private const int DefaultSensitivity = 100000;
        /// <summary>
        /// A new temporary folder for each test instance.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("reader").FullName;

        public FingerprintScannerTests()
        {
            // This is set before any scanner is constructed in a test.
            Environment.SetEnvironmentVariable("DPURUNET_READERS", folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>Places a 128 x 128 ridge pattern on the reader while the scanner captures.</summary>
        private string Capture(DigitalPersonaFingerprintScanner scanner, Func<int, int, double> ridges)
        {
            Task.Run(() =>
            {
                // The delay makes the image arrive while TryCaptureFingerprint is already waiting,
                // as a finger placed on a ready reader would.
                Thread.Sleep(300);
                var image = new MemoryStream();
                // Binary PGM header: P5, then width and height of 128, then a maximum grey of 255.
                // After it come 128 × 128 bytes, row by row.
                image.Write(Encoding.ASCII.GetBytes("P5\n128 128\n255\n"));
                for (int y = 0; y < 128; y++)
                    for (int x = 0; x < 128; x++)
                        image.WriteByte((byte)(127 + 127 * Math.Sin(ridges(x, y))));
                File.WriteAllBytes(Path.Combine(folder, "finger.pgm"), image.ToArray());
            });
            return scanner.TryCaptureFingerprint();
        }

        /// <summary>
        /// Concentric rings centred at (50, 60). Dividing the distance by 4 repeats the sine about
        /// every 25 pixels of radius (2π × 4).
        /// </summary>
        private static double Whorl(int x, int y) => Math.Sqrt((x - 50) * (x - 50) + (y - 60) * (y - 60)) / 4;

        [Fact]
        public void SamePrintCapturedTwiceMatches()
        {
            using (var scanner = new DigitalPersonaFingerprintScanner())
            {
                Assert.Equal("DP_QUALITY_GOOD", Capture(scanner, Whorl));
                // The first capture is kept serialized, so it can be compared after the second
                // capture replaces it.
                string stored = scanner.GetSerializedFmd();
                Assert.Equal("DP_QUALITY_GOOD", Capture(scanner, Whorl));
                // A lower score means a closer match. Any score from 0 up to the threshold counts
                // as the same print.
                Assert.True(scanner.TryCompare(out int score, stored));
                Assert.InRange(score, 0, DefaultSensitivity);
            }
        }

        [Fact]
        public void DifferentPrintDoesNotMatch()
        {
            using (var scanner = new DigitalPersonaFingerprintScanner())
            {
                Capture(scanner, Whorl);
                // Parallel diagonal stripes, with no ring structure, so they should differ from
                // the whorl.
                Assert.Equal("DP_QUALITY_GOOD", Capture(scanner, (x, y) => (x + 2 * y) / 5.0));
                Assert.True(scanner.TryCompare(out int score));
                // No template is passed. The scanner's last two captures are the whorl and the
                // stripes, and their score must exceed the threshold.
                Assert.True(score > DefaultSensitivity);
            }
        }
    }
}
