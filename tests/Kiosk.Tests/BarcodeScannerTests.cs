/*
 * Tests ComPortScanner over a socat pseudo-terminal pair, with no real scanner attached. One test
 * checks three things: Start raises BarcodeConnected before it returns, a CR LF ended line comes
 * through as BarcodeScanned, and losing the terminal raises BarcodeDisconnected. The other test
 * checks that an empty port name is reported through BarcodeConnectionFailed and not thrown out of
 * Start. Handlers pass their results to the test through a BlockingCollection, an event or a flag.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Talmemex.Devices.Readers.BarcodeScanner;
using Xunit;

namespace KioskTests
{
    public class BarcodeScannerTests
    {
        /// <summary>
        /// A socat pseudo-terminal pair: the code under test opens Device, the test writes to
        /// Host. Dispose ends socat, which takes both terminals away.
        /// </summary>
        public sealed class PtyPair : IDisposable
        {
            private readonly Process socat;
            private readonly string dir;
            public readonly string Device;
            public readonly string Host;

            public PtyPair()
            {
                // Each pair gets its own temp folder, so the two link names socat creates cannot
                // clash with another pair's, and Dispose can remove both with one recursive
                // delete.
                dir = Directory.CreateTempSubdirectory("pty").FullName;
                Device = Path.Combine(dir, "device");
                Host = Path.Combine(dir, "host");
                // raw,echo=0 turns off line editing, line-ending translation and echo on both
                // terminals, so the bytes written at Host reach Device unchanged.
                socat = Process.Start("socat", $"pty,raw,echo=0,link={Device} pty,raw,echo=0,link={Host}");
                // socat creates the links after it starts, so this polls up to 100 times at 50 ms,
                // about 5 seconds. If the links never appear, the constructor still returns and
                // does not fail.
                for (int i = 0; i < 100 && !(File.Exists(Device) && File.Exists(Host)); i++) Thread.Sleep(50);
            }

            public void WriteLine(string line)
            {
                using (var host = new FileStream(Host, FileMode.Open, FileAccess.Write))
                {
                    // CR LF is added here, so callers pass only the bare barcode.
                    var bytes = System.Text.Encoding.ASCII.GetBytes(line + "\r\n");
                    host.Write(bytes, 0, bytes.Length);
                }
            }

            /// <summary>Plays a card reader's side: answers the serial request written on open.</summary>
            public void AnswerSerial(string serial)
            {
                Task.Run(() =>
                {
                    using (var host = new StreamReader(new FileStream(Host, FileMode.Open, FileAccess.Read), System.Text.Encoding.ASCII))
                    {
                        if (host.ReadLine() == "SN?") WriteLine(serial);
                    }
                });
            }

            public void Dispose()
            {
                if (!socat.HasExited) socat.Kill();
                // Waiting for socat to exit before the recursive delete lets it finish with its
                // links first.
                socat.WaitForExit();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void LineFromPortIsScannedAndLossOfPortDisconnects()
        {
            // The BlockingCollection and the ManualResetEventSlim let the test wait with a timeout
            // for handlers that may run on another thread.
            var scanned = new BlockingCollection<string>();
            var disconnected = new ManualResetEventSlim();
            var connected = false;
            using (var pty = new PtyPair())
            {
                var scanner = new ComPortScanner(pty.Device);
                scanner.BarcodeConnected += (s, e) => connected = true;
                scanner.BarcodeScanned += (s, e) => scanned.Add(e.BarcodeString);
                scanner.BarcodeDisconnected += (s, e) => disconnected.Set();
                scanner.Start();
                // This is checked right after Start, with no wait, so Start must raise
                // BarcodeConnected before it returns.
                Assert.True(connected);

                pty.WriteLine("012345678905");
                // The test waits up to 5 seconds for the line, and the Equal below requires the CR
                // LF to be stripped from BarcodeString.
                Assert.True(scanned.TryTake(out var barcode, 5000));
                Assert.Equal("012345678905", barcode);
            }
            // Leaving the using block kills socat, which takes the device terminal away from the
            // open scanner. BarcodeDisconnected must then follow within 5 seconds.
            Assert.True(disconnected.Wait(5000));
        }

        [Fact]
        public void EmptyPortNameFailsWithoutThrowing()
        {
            var failed = false;
            var scanner = new ComPortScanner(string.Empty);
            scanner.BarcodeConnectionFailed += (s, e) => failed = true;
            // If Start threw here, the test would fail, so the empty name must come back only as a
            // BarcodeConnectionFailed event.
            scanner.Start();
            Assert.True(failed);
        }
    }
}
