// Stand-in for the card reader maker's SDK (MTSCRANET): only the members
// Talmemex.Devices.Readers.MagStripeReader calls, working over a serial line.
//
// Setting: the environment variable MTSCRA_PORT names the reader's serial device or
// pseudo-terminal (e.g. /dev/ttyACM0 or a socat link such as /tmp/cardreader). The code passes
// no address, so without it openDevice leaves the reader disconnected.
//
// Line protocol (9600 8N1, lines end with "\n", a trailing "\r" is dropped):
//   reader -> device  "SN?"             sent by openDevice; the device answers one line
//   device -> reader  "<serial>"        any line without ';' is the device's serial number
//   device -> reader  ";<track 2>?"     a line holding ';' is a swipe: the raw track 2 from ';'
//                                       e.g. ";4111111111111111=25121010000000000000?"
// openDevice waits up to 1 s for the serial answer, then reports Connected; a read error (the
// device went away) reports Disconnected.
//
// Card data of a swipe (IMTCardData):
//   getTrack2()       upper-case hex of the ASCII bytes of the raw track 2 exactly as received,
//                     sentinels included (";41...?" -> "3B34...3F"); the payment side decodes it.
//   getKSN()          20 hex digits: the number of swipes since the device was opened.
//   getTrack2Masked() ";" + first 6 digits of the account number + "*" for each middle digit +
//                     last 4 digits (";411111******1111"); an account number that is not 10-19
//                     digits is masked all "*", which no mask mode accepts.
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace MTSCRANET
{
    public enum MTConnectionType
    {
        USB
    }

    public enum MTConnectionState
    {
        Disconnected,
        Connected
    }

    public interface IMTCardData
    {
        string getTrack2();
        string getKSN();
        string getTrack2Masked();
    }

    internal class MTCardData : IMTCardData
    {
        private readonly string track2;
        private readonly string ksn;

        public MTCardData(string track2, long swipeNumber)
        {
            this.track2 = track2;
            ksn = swipeNumber.ToString("X20");
        }

        public string getTrack2()
        {
            return Convert.ToHexString(Encoding.ASCII.GetBytes(track2));
        }

        public string getKSN()
        {
            return ksn;
        }

        public string getTrack2Masked()
        {
            int end = track2.IndexOfAny(new[] { '=', '?' });
            string pan = end < 0 ? track2.Substring(1) : track2.Substring(1, end - 1);
            bool digits = pan.Length >= 10 && pan.Length <= 19;
            foreach (char c in pan)
            {
                digits &= char.IsDigit(c);
            }
            if (!digits)
            {
                return ";" + new string('*', pan.Length);
            }
            return ";" + pan.Substring(0, 6) + new string('*', pan.Length - 10) + pan.Substring(pan.Length - 4);
        }
    }

    public class MTSCRA
    {
        public delegate void DataReceivedHandler(object sender, IMTCardData cardData);
        public delegate void DeviceConnectionStateHandler(object sender, MTConnectionState state);

        public event DataReceivedHandler OnDataReceived;
        public event DeviceConnectionStateHandler OnDeviceConnectionStateChanged;

        private MTConnectionType connectionType;
        private SerialPort port;
        private string serial = string.Empty;
        private long swipes;
        private readonly ManualResetEventSlim serialAnswered = new ManualResetEventSlim();

        public void setConnectionType(MTConnectionType type)
        {
            connectionType = type;
        }

        public void openDevice()
        {
            string name = Environment.GetEnvironmentVariable("MTSCRA_PORT");
            if (string.IsNullOrEmpty(name) || isDeviceConnected())
            {
                return;
            }
            try
            {
                port = new SerialPort(name, 9600, Parity.None, 8, StopBits.One) { NewLine = "\n" };
                port.Open();
            }
            catch (Exception)
            {
                port = null;
                return;
            }
            serialAnswered.Reset();
            SerialPort opened = port;
            new Thread(() => ReadLines(opened)) { IsBackground = true }.Start();
            port.WriteLine("SN?");
            serialAnswered.Wait(1000);
            OnDeviceConnectionStateChanged?.Invoke(this, MTConnectionState.Connected);
        }

        private void ReadLines(SerialPort opened)
        {
            try
            {
                while (true)
                {
                    string line = opened.ReadLine().TrimEnd('\r');
                    int start = line.IndexOf(';');
                    if (start < 0)
                    {
                        serial = line.Trim();
                        serialAnswered.Set();
                    }
                    else
                    {
                        OnDataReceived?.Invoke(this, new MTCardData(line.Substring(start), Interlocked.Increment(ref swipes)));
                    }
                }
            }
            catch (Exception)
            {
                opened.Dispose();
                if (port == opened)
                {
                    port = null;
                    serial = string.Empty;
                    OnDeviceConnectionStateChanged?.Invoke(this, MTConnectionState.Disconnected);
                }
            }
        }

        public string getDeviceSerial()
        {
            return serial;
        }

        public string getDeviceName()
        {
            return port?.PortName ?? string.Empty;
        }

        public bool isDeviceConnected()
        {
            return port != null && port.IsOpen;
        }
    }
}
