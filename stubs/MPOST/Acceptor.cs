// Stand-in for the MPOST bill acceptor SDK (the acceptor's .NET library), with only the members the
// kiosk calls. The acceptor is a serial device or pseudo-terminal named by the port given to Open.
// Each line read from it is one inserted bill, its value in whole units (e.g. "5" or "20.00").
// The bill table holds 7 denominations. A bill is refused (OnRejected) when acceptance is off, its
// denomination is disabled or it is not in the table. Otherwise with AutoStack it is stacked
// (OnStackedWithDocInfo); without, it is held in escrow (OnEscrow) until EscrowStack stacks it or
// EscrowReturn hands it back (OnReturned). A failed read of the line disconnects (OnDisconnected).
using System;
using System.Globalization;
using System.IO.Ports;
using System.Threading;

namespace MPOST
{
    /// <summary>
    /// Only the connected, disconnected, escrow, stacked, returned and rejected events are ever
    /// raised in this stub. The cash box, cleanliness, failure, cheat, jam and stacker-full events
    /// are declared but never fired, unlike the MPOST library, which raises them when the acceptor
    /// reports those conditions.
    /// </summary>
    public delegate void EscrowEventHandler(object sender, EventArgs e);
    public delegate void StackedWithDocInfoEventHandler(object sender, StackedEventArgs e);
    public delegate void ReturnedEventHandler(object sender, EventArgs e);
    public delegate void ConnectedEventHandler(object sender, EventArgs e);
    public delegate void DisconnectedEventHandler(object sender, EventArgs e);
    public delegate void CashBoxRemovedEventHandler(object sender, EventArgs e);
    public delegate void CashBoxAttachedEventHandler(object sender, EventArgs e);
    public delegate void CashBoxCleanlinessEventHandler(object sender, CashBoxCleanlinessEventArgs e);
    public delegate void FailureDetectedEventHandler(object sender, EventArgs e);
    public delegate void FailureClearedEventHandler(object sender, EventArgs e);
    public delegate void CheatedEventHandler(object sender, EventArgs e);
    public delegate void JamDetectedEventHandler(object sender, EventArgs e);
    public delegate void JamClearedEventHandler(object sender, EventArgs e);
    public delegate void StackerFullEventHandler(object sender, EventArgs e);
    public delegate void StackerFullClearedEventHandler(object sender, EventArgs e);
    public delegate void RejectedEventHandler(object sender, EventArgs e);

    public class StackedEventArgs : EventArgs { }
    public class CashBoxCleanlinessEventArgs : EventArgs { }

    public class Bill
    {
        public Bill(double value) { Value = value; }
        public double Value { get; private set; }
    }

    public class Acceptor
    {
        public event EscrowEventHandler OnEscrow;
        public event StackedWithDocInfoEventHandler OnStackedWithDocInfo;
        public event ReturnedEventHandler OnReturned;
        public event ConnectedEventHandler OnConnected;
        public event DisconnectedEventHandler OnDisconnected;
        public event CashBoxRemovedEventHandler OnCashBoxRemoved;
        public event CashBoxAttachedEventHandler OnCashBoxAttached;
        public event CashBoxCleanlinessEventHandler OnCashBoxCleanlinessDetected;
        public event FailureDetectedEventHandler OnFailureDetected;
        public event FailureClearedEventHandler OnFailureCleared;
        public event CheatedEventHandler OnCheated;
        public event JamDetectedEventHandler OnJamDetected;
        public event JamClearedEventHandler OnJamCleared;
        public event StackerFullEventHandler OnStackerFull;
        public event StackerFullClearedEventHandler OnStackerFullCleared;
        public event RejectedEventHandler OnRejected;

        /// <summary>
        /// The bill table is fixed in this stub, unlike the MPOST library, where BillTypes is
        /// filled from the acceptor's own table once it connects.
        /// </summary>
        private static readonly double[] denominations = { 1, 2, 5, 10, 20, 50, 100 };
        private readonly object sync = new object();
        private SerialPort port;
        private bool[] enables;
        private Bill escrowed;

        public Acceptor()
        {
            BillTypes = Array.ConvertAll(denominations, d => new Bill(d));
            enables = Array.ConvertAll(denominations, d => true);
        }

        public bool AutoStack { get; set; }
        public bool EnableAcceptance { get; set; }
        public bool Connected { get; private set; }
        public string DeviceSerialNumber { get; private set; }
        /// <summary>The bill last escrowed or stacked.</summary>
        public Bill Bill { get; private set; }
        public Bill[] BillTypes { get; private set; }

        public void Open(string portName)
        {
            port = new SerialPort(portName);
            port.Open();
            // DeviceSerialNumber holds the port name in this stub, unlike the MPOST library, which
            // reports the serial number the acceptor gives.
            DeviceSerialNumber = portName;
            Connected = true;
            OnConnected?.Invoke(this, EventArgs.Empty);
            new Thread(ReadBills) { IsBackground = true, Name = "MPOST " + portName }.Start();
        }

        public void SetBillValueEnables(ref bool[] valueEnables)
        {
            lock (sync) enables = (bool[])valueEnables.Clone();
        }

        public void EscrowStack()
        {
            Bill bill;
            lock (sync) { bill = escrowed; escrowed = null; }
            if (bill != null)
                OnStackedWithDocInfo?.Invoke(this, new StackedEventArgs());
        }

        public void EscrowReturn()
        {
            Bill bill;
            lock (sync) { bill = escrowed; escrowed = null; }
            if (bill != null)
                OnReturned?.Invoke(this, EventArgs.Empty);
        }

        private void ReadBills()
        {
            try
            {
                while (true)
                    Insert(port.ReadLine().Trim());
            }
            catch (Exception)
            {
                Connected = false;
                port.Dispose();
                OnDisconnected?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Insert(string line)
        {
            if (line.Length == 0)
                return;
            double value;
            int index = double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? Array.IndexOf(denominations, value) : -1;
            bool stack = false;
            lock (sync)
            {
                if (!EnableAcceptance || escrowed != null || index < 0 || index >= enables.Length || !enables[index])
                    index = -1;
                else
                {
                    Bill = BillTypes[index];
                    stack = AutoStack;
                    if (!stack)
                        escrowed = Bill;
                }
            }
            if (index < 0)
                OnRejected?.Invoke(this, EventArgs.Empty);
            else if (stack)
                OnStackedWithDocInfo?.Invoke(this, new StackedEventArgs());
            else
                OnEscrow?.Invoke(this, EventArgs.Empty);
        }
    }
}
