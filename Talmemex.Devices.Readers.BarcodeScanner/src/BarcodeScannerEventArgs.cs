using System;

namespace Talmemex.Devices.Readers.BarcodeScanner
{
    public class BarcodeScannerEventArgs : EventArgs
    {
        /// <summary>
        /// The scanned barcode; empty for the connection events.
        /// </summary>
        public string BarcodeString { get; private set; }

        public BarcodeScannerEventArgs(string barcodeString)
        {
            BarcodeString = barcodeString;
        }
    }
}
