// Stand-in for the temperature and door sensor board library (namespace SensorBoard) the kiosk
// uses; the real library and its board protocol are not available. Only the members the kiosk
// calls: iSensorBoard, VESensorBoard.GetInstance(port) and MockSensorBoard.
//
// Line protocol read by VESensorBoard from its serial port (9600 8N1, ASCII, one message per line
// ended by CR, LF or CR LF; other lines are ignored):
//   T<sensor>=<degrees F>   reading of sensor <sensor>, e.g. "T1=38.5" (raw, not offset)
//   T<sensor>=OFF           sensor <sensor> is off: its reading becomes null
//   DOOR=OPEN               the door opened: raises DoorOpen
//   DOOR=CLOSED             the door closed: raises DoorClose
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Threading;

namespace SensorBoard
{
    public interface iSensorBoard
    {
        /// <summary>
        /// Latest raw reading per sensor in degrees F; null while a sensor is off.
        /// </summary>
        Dictionary<int, decimal?> Temperatures { get; }
        event EventHandler<EventArgs> DoorOpen;
        event EventHandler<EventArgs> DoorClose;
    }

    /// <summary>
    /// The serial sensor board (hardware model VE1015234): one instance per port, reading the
    /// line protocol above on a background thread.
    /// </summary>
    public class VESensorBoard : iSensorBoard
    {
        private static readonly Dictionary<string, VESensorBoard> boards = new Dictionary<string, VESensorBoard>();

        public Dictionary<int, decimal?> Temperatures { get; } = new Dictionary<int, decimal?>();
        public event EventHandler<EventArgs> DoorOpen;
        public event EventHandler<EventArgs> DoorClose;

        private SerialPort port;

        public static VESensorBoard GetInstance(string port)
        {
            lock (boards)
            {
                if (!boards.TryGetValue(port, out var board))
                {
                    board = new VESensorBoard(port);
                    boards[port] = board;
                }
                return board;
            }
        }

        /// <summary>
        /// A port that cannot be opened leaves the board with no readings and no door events.
        /// </summary>
        private VESensorBoard(string portName)
        {
            try
            {
                port = new SerialPort(portName);
                port.Open();
            }
            catch (Exception)
            {
                return;
            }
            Thread reader = new Thread(ReadLines);
            reader.IsBackground = true;
            reader.Start();
        }

        private void ReadLines()
        {
            while (true)
            {
                string line;
                try
                {
                    line = port.ReadLine();
                }
                catch (Exception)
                {
                    // The port went away; the last readings stay.
                    port.Dispose();
                    return;
                }
                Handle(line.Trim());
            }
        }

        private void Handle(string line)
        {
            var parts = line.Split('=');
            if (parts.Length != 2) return;
            if (parts[0] == "DOOR" && parts[1] == "OPEN")
            {
                DoorOpen?.Invoke(this, EventArgs.Empty);
            }
            else if (parts[0] == "DOOR" && parts[1] == "CLOSED")
            {
                DoorClose?.Invoke(this, EventArgs.Empty);
            }
            else if (parts[0].StartsWith("T") && int.TryParse(parts[0].Substring(1), out var sensor))
            {
                if (parts[1] == "OFF")
                {
                    Temperatures[sensor] = null;
                }
                else if (decimal.TryParse(parts[1], NumberStyles.Number, CultureInfo.InvariantCulture, out var degrees))
                {
                    Temperatures[sensor] = degrees;
                }
            }
        }
    }

    /// <summary>
    /// A board with no sensors and no door events, for kiosks without the serial board.
    /// </summary>
    public class MockSensorBoard : iSensorBoard
    {
        public Dictionary<int, decimal?> Temperatures { get; } = new Dictionary<int, decimal?>();
        public event EventHandler<EventArgs> DoorOpen;
        public event EventHandler<EventArgs> DoorClose;
    }
}
