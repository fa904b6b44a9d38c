/*
 * Declares the reader contract on top of the hardware component: scan and connection-change
 * events, a readable serial, a write-only mask mode, reconnection, and the CardType values.
 */
using System;
using SeltaDor;

namespace Talmemex.Devices.Readers.MagStripeReader
{
    public interface iMagstripeReader: iVEHardwareComponent
    {

        event EventHandler<MagStripeReaderEventArgs> MagstripeScanned;
        event EventHandler<EventArgs> MagstripeConnectionChanged;

        string DeviceSerial { get; }
        int ReaderType { get; set; }

        ReaderSettings.ReaderMaskMode MaskMode { set; }

        void ReconnectReader();


    }

    public enum CardType
    {
        CREDIT_DEBIT,
        Loyalty,
        UNKNOWN,
        INVALID,
        ERROR,
        NA,
        Token
    }
    
}
