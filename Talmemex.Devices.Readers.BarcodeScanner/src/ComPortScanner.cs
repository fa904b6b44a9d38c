using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace Talmemex.Devices.Readers.BarcodeScanner
{
    /// <summary>
    /// Barcode scanner on a serial port. Each line the scanner sends (ended by CR, LF or both) is
    /// one barcode.
    /// </summary>
    public class ComPortScanner
    {
        public event EventHandler<BarcodeScannerEventArgs> BarcodeConnected;
        public event EventHandler<BarcodeScannerEventArgs> BarcodeConnectionFailed;
        public event EventHandler<BarcodeScannerEventArgs> BarcodeDisconnected;
        public event EventHandler<BarcodeScannerEventArgs> BarcodeScanned;

        private string portName;
        private SerialPort port;

        public ComPortScanner(string portName)
        {
            this.portName = portName;
        }

        /// <summary>
        /// Opens the port and reads barcodes on a background thread. A port that cannot be opened
        /// (an empty name included) raises BarcodeConnectionFailed instead of throwing.
        /// </summary>
        public void Start()
        {
            try
            {
                port = new SerialPort(portName);
                port.Open();
            }
            catch (Exception)
            {
                BarcodeConnectionFailed?.Invoke(this, new BarcodeScannerEventArgs(string.Empty));
                return;
            }
            BarcodeConnected?.Invoke(this, new BarcodeScannerEventArgs(string.Empty));

            Thread reader = new Thread(ReadBarcodes);
            reader.IsBackground = true;
            reader.Start();
        }

        private void ReadBarcodes()
        {
            StringBuilder line = new StringBuilder();
            while (true)
            {
                int c;
                try
                {
                    c = port.ReadChar();
                }
                catch (Exception)
                {
                    // The port went away (device unplugged or closed).
                    port.Dispose();
                    BarcodeDisconnected?.Invoke(this, new BarcodeScannerEventArgs(string.Empty));
                    return;
                }
                if (c == '\r' || c == '\n')
                {
                    if (line.Length > 0)
                    {
                        BarcodeScanned?.Invoke(this, new BarcodeScannerEventArgs(line.ToString()));
                        line.Clear();
                    }
                }
                else
                {
                    line.Append((char)c);
                }
            }
        }
    }
}
