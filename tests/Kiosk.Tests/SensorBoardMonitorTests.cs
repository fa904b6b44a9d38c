/*
 * Drives SensorBoardMonitor through a pseudo-terminal pair: each test writes text lines to one end
 * and checks what the monitor reports. One test sends temperature lines and checks the per-sensor
 * adjusted readings, the warning and shutdown flags, and the shutdown flag stored in
 * tblTemperatures and cleared by ResetTemperatureSensor. The other test sends door lines and
 * checks the DoorOpen and DoorClose events and the tblDexEvents rows. The constructor gives each
 * test a new database holding the serial board's hardware row.
 */
using System;
using System.Linq;
using System.Threading;
using DBDataLayerV2;
using KioskUI;
using Xunit;

namespace KioskTests
{
    /// <summary>
    /// The collection runs these tests one at a time, because TestDatabase.Fresh changes
    /// DataDirectory for the whole AppDomain.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class SensorBoardMonitorTests
    {
        public SensorBoardMonitorTests()
        {
            // Must run before any context is opened, so every later read and write goes to the new
            // file.
            TestDatabase.Fresh();
            // The setup program's row for the serial board.
            using (var data = new DatabaseDataAccessV2())
            {
                data.UpdateOrAddHardwareInfo("TemperatureSensorBoard", "VEI", "USB", "", "VE1015234", "", "", "");
            }
        }

        private static bool WaitFor(Func<bool> condition, int seconds)
        {
            // Polls every 200 ms until the condition holds; returns false on timeout, so the
            // calling Assert.True fails instead of hanging.
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(200))
            {
                if (condition()) return true;
            }
            return false;
        }

        private static bool Stored(int sensorId)
        {
            using (var db = new EvtaVanDBContextV2())
            {
                // Single throws if the sensor has no row or has more than one.
                return db.tblTemperatures.Single(t => t.TempSensorID == sensorId).MachineShutdown;
            }
        }

        [Fact]
        public void ReadingsGiveWarningAndImmediateShutdownUntilReset()
        {
            using (var db = new EvtaVanDBContextV2())
            {
                // Sensor 71 reads 48.0 and becomes 41.0 after adjustment, above its warning limit
                // of 40 but below its shutdown limit of 50.
                db.tblTemperatures.Add(new tblTemperature_Temperature { TempSensorID = 71, AreaId = 71, WarningTemperature = 40, ShutdownTemperature = 50, WarningDuration = 5, TemperatureControlEnabled = true });
                // Sensor 72 reads 60 and becomes 58 with the -2 offset, above its shutdown limit
                // of 45.
                db.tblTemperatures.Add(new tblTemperature_Temperature { TempSensorID = 72, AreaId = 72, WarningTemperature = 40, ShutdownTemperature = 45, WarningDuration = 0, TemperatureOffset = -2, TemperatureControlEnabled = true });
                db.SaveChanges();
            }
            using (var pty = new BarcodeScannerTests.PtyPair())
            {
                var monitor = new SensorBoardMonitor(pty.Device);
                // Yields null until the monitor has an entry for that sensor, hence the
                // null-conditional in the first wait.
                Func<int, TemperatureReading> reading = id => monitor.GetTemperatures().ToList().FirstOrDefault(t => t.SensorId == id);
                pty.WriteLine("T71=48.0");
                pty.WriteLine("T72=60");

                // Readings are normalized per sensor: no offset takes 7 off, an offset is added.
                Assert.True(WaitFor(() => reading(72)?.Temperature != null, 10));
                Assert.Equal(41.0m, reading(71).Temperature);
                Assert.Equal(58m, reading(72).Temperature);

                // Limits are checked once a minute.
                Assert.True(WaitFor(() => reading(72).IsShutdown, 90));
                Assert.True(reading(71).IsWarning);
                Assert.False(reading(71).IsShutdown);
                Assert.False(reading(72).IsWarning);
                // AreaId equals the sensor id here, so this finds the same reading by area.
                Assert.True(monitor.GetTemperatures().First(t => t.AreaId == 72).IsShutdown);
                Assert.True(Stored(72));

                // No wait follows: the reset must clear both the reported flag and the stored flag
                // before it returns.
                monitor.ResetTemperatureSensor(72);
                Assert.False(reading(72).IsShutdown);
                Assert.False(Stored(72));

                // Sensors switched off read null, which no limit check acts on.
                pty.WriteLine("T71=OFF");
                pty.WriteLine("T72=OFF");
                Assert.True(WaitFor(() => reading(71).Temperature == null && reading(72).Temperature == null, 10));
            }
        }

        [Fact]
        public void DoorLinesRaiseDoorEventsAndRecordThem()
        {
            using (var pty = new BarcodeScannerTests.PtyPair())
            {
                var monitor = new SensorBoardMonitor(pty.Device);
                var opened = new ManualResetEventSlim();
                var closed = new ManualResetEventSlim();
                monitor.DoorOpen += (s, e) => opened.Set();
                monitor.DoorClose += (s, e) => closed.Set();
                // Opens a new context on each call, so the count includes rows saved after the
                // previous call.
                int count(string type)
                {
                    using (var db = new EvtaVanDBContextV2())
                    {
                        return db.tblDexEvents.Count(d => d.EventType == type);
                    }
                }

                pty.WriteLine("DOOR=OPEN");
                // Waits at most 10 seconds so the test fails instead of blocking if no event is
                // raised.
                Assert.True(opened.Wait(10000));
                // Exactly one row, so a single DOOR=OPEN line records a single event.
                Assert.Equal(1, count("DOOR_OPEN"));
                pty.WriteLine("DOOR=CLOSED");
                Assert.True(closed.Wait(10000));
                Assert.Equal(1, count("DOOR_CLOSE"));
            }
        }
    }
}
