/*
 * Reads temperatures from a sensor board, adjusts each by an offset and checks them against
 * per-sensor settings loaded from the database. From that it tracks warning and shutdown states,
 * and it also records and forwards door open and close events. The constructor picks a real or
 * mock board and then starts two long-running loops. DoWork restarts the reading and validation
 * loops when they stop and reloads settings every five minutes. DoTemperatureLogging writes a
 * snapshot every two hours. Shutdown state is persisted in the database and copied back into the
 * readings on each settings reload.
 */
using DBDataLayerV2;
using NLog;
using SensorBoard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace KioskUI
{
    public class SensorBoardMonitor
    {
        /// <summary>
        /// Static, so cancelling it stops the loops of every SensorBoardMonitor instance at once.
        /// </summary>
        static CancellationTokenSource cts = new CancellationTokenSource();
        static TaskScheduler scheduler = TaskScheduler.Default;
        /// <summary>
        /// Raised only after the door event has been saved to tblDexEvents. Only the real board's
        /// events are subscribed, so with the mock board neither event fires.
        /// </summary>
        public event EventHandler<EventArgs> DoorOpen;
        public event EventHandler<EventArgs> DoorClose;

        Logger logger;
        Logger temperatureLogger;

        /// <summary>
        /// Replaced with a new list on every UpdateTemperatureSettings call. A loop holding the old
        /// reference keeps seeing the previous snapshot until its next lookup.
        /// </summary>
        List<tblTemperature_Temperature> TemperatureSettings;
        /// <summary>
        /// Holds one entry per sensor id reported by the board. Entries are created in
        /// GetTemperaturesFromBoard and never removed, and several loops mutate them in place.
        /// </summary>
        List<TemperatureReading> Temperatures;
        iSensorBoard sensorBoard;

        public SensorBoardMonitor(string portName)
        {
            logger = LogManager.GetCurrentClassLogger();
            temperatureLogger = LogManager.GetLogger("temperatureLogger");
            using (var db = new EvtaVanDBContextV2())
            {
                // Takes the first hardware row whose type is TemperatureSensorBoard. If no such
                // row exists, the null-conditional yields null, the model comparison fails and the
                // mock board is used instead.
                if (db.tblHardwareInfo.Join(db.tblHardwareTypes, hw_info => hw_info.HardwareID, hw_type => hw_type.HardwareID, (hw_info, hw_type) => new { hw_info, hw_type }).Where(h => h.hw_type.HardwareType == "TemperatureSensorBoard").Select(h => h.hw_info).FirstOrDefault()?.Model == "VE1015234")
                {
                    sensorBoard = VESensorBoard.GetInstance(portName);
                    sensorBoard.DoorClose += SensorBoard_DoorClose;
                    sensorBoard.DoorOpen += SensorBoard_DoorOpen;
                }
                else
                {
                    sensorBoard = new MockSensorBoard();
                }
            }
            // Both lists are created before the loops start, because the loops read them right
            // away.
            Temperatures = new List<TemperatureReading>();
            TemperatureSettings = new List<tblTemperature_Temperature>();

            // Monitor and validate temperatures asynchronously
            Task.Factory.StartNew(() => DoWork(), cts.Token, TaskCreationOptions.LongRunning, scheduler);
            // Log temperature readings asynchronously
            Task.Factory.StartNew(() => DoTemperatureLogging(), cts.Token, TaskCreationOptions.LongRunning, scheduler);
        }

        /// <summary>
        /// Acts as a watchdog: each pass starts a new reader or validator task if the previous one
        /// is no longer Running or WaitingToRun, then reloads the settings.
        /// </summary>
        private void DoWork()
        {
            Task statusChecker = null;
            Task temperatureValidator = null;
            var runningTaskStatuses = new List<TaskStatus>() { TaskStatus.Running, TaskStatus.WaitingToRun };
            while (!cts.IsCancellationRequested)
            {
                if (statusChecker == null || !runningTaskStatuses.Contains(statusChecker.Status))
                {
                    if (statusChecker != null)
                    {
                        logger.Warn("GetTemperaturesFromBoard Task is not running, Status:{0}, Restarting Task...", statusChecker == null ? "NULL" : statusChecker.Status.ToString());
                    }
                    statusChecker = Task.Factory.StartNew(() => GetTemperaturesFromBoard(), cts.Token, TaskCreationOptions.LongRunning, scheduler);
                    logger.Info("GetTemperaturesFromBoard Task started");
                }
                if (temperatureValidator == null || !runningTaskStatuses.Contains(temperatureValidator.Status))
                {
                    if (temperatureValidator != null)
                    {
                        logger.Warn("ValidateTemperatures Task is not running, Status:{0}, Restarting Task...", temperatureValidator == null ? "NULL" : temperatureValidator.Status.ToString());
                    }
                    temperatureValidator = Task.Factory.StartNew(() => ValidateTemperature(), cts.Token, TaskCreationOptions.LongRunning, scheduler);
                    logger.Info("ValidateTemperatures Task started");
                }

                // On the first pass the reading loop may not have filled Temperatures yet. In that
                // case each setting logs an unmatched-sensor error and the shutdown flags are not
                // applied until the next reload five minutes later.
                UpdateTemperatureSettings();

                // When the token is cancelled, the delay is cancelled and Wait throws, so the loop
                // ends through that exception rather than the while check.
                Task.Delay(5 * 60 * 1000, cts.Token).Wait();
            }
        }

        /// <summary>
        /// Log temperature readings every 2 hours
        /// </summary>
        private void DoTemperatureLogging()
        {
            Task current = null;

            var activeTaskStatuses = new List<TaskStatus>() { TaskStatus.Running, TaskStatus.WaitingToRun };

            while (!cts.IsCancellationRequested)
            {
                if (current == null || !activeTaskStatuses.Contains(current.Status))
                {
                    if (current != null)
                    {
                        logger.Warn($"Log temperatures task is not running, Status: {(current == null ? "NULL" : current.Status.ToString())}, restarting task . . .");
                    }

                    // DoRetryLogTemperatures is async void, so this task covers only its
                    // synchronous part, up to the first await or return. By the next check two
                    // hours later the task has finished and a fresh logging run is started, which
                    // gives one snapshot per pass.
                    current = Task.Factory.StartNew(() => DoRetryLogTemperatures(3), cts.Token, TaskCreationOptions.None, scheduler);
                }

                Task.Delay(TimeSpan.FromHours(2), cts.Token).Wait();
            }
        }

        private void GetTemperaturesFromBoard()
        {
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    // Copies the board's dictionary so iteration runs over a snapshot. If the
                    // board changes it during the copy, the InvalidOperationException is caught
                    // below and the pass is repeated after the delay.
                    var tempsClone = new Dictionary<int, decimal?>(sensorBoard.Temperatures);
                    foreach (var sensor in tempsClone)
                    {
                        // Only this loop adds readings, so the lookup runs without the lock. The
                        // lock around the add protects the copies and searches other loops take
                        // under the same lock.
                        var tempReading = Temperatures.Where(tr => tr.SensorId == sensor.Key).FirstOrDefault();
                        if (tempReading == null)
                        {
                            tempReading = new TemperatureReading { SensorId = sensor.Key, IsShutdown = false, IsWarning = false };
                            lock (Temperatures)
                            {
                                Temperatures.Add(tempReading);
                            }
                        }
                        //normalize and validate temperature readings
                        var temperatureSetting = TemperatureSettings.Where(x => x.TempSensorID == tempReading.SensorId).FirstOrDefault();
                        // Worked example: with an offset of 3 and a raw value of 38, the reading
                        // becomes 41. With no setting or a zero offset, the same raw 38 becomes
                        // 31. A null raw value stays null in both branches.
                        if (temperatureSetting != null && temperatureSetting.TemperatureOffset != 0)
                        {
                            tempReading.Temperature = sensor.Value + temperatureSetting.TemperatureOffset;
                        }
                        else
                        {
                            tempReading.Temperature = sensor.Value - 7.0M;
                        }
                    }
                }
                catch (InvalidOperationException ex)
                {
                    logger.Warn(ex, "Temperatures were modified while being enumerated");
                }

                // Polls the board every three seconds.
                Task.Delay(3000, cts.Token).Wait();
            }
        }


        /// <summary>
        /// Runs once a minute over a copy of the list. The copy holds the same reading objects, so
        /// every change here is seen by the other loops and by callers of GetTemperatures.
        /// </summary>
        private void ValidateTemperature()
        {
            while (!cts.IsCancellationRequested)
            {
                List<TemperatureReading> readings;
                lock (Temperatures)
                {
                    readings = Temperatures.ToList();
                }
                foreach (var tempReading in readings)
                {
                    var temperatureSetting = TemperatureSettings.Where(x => x.TempSensorID == tempReading.SensorId).FirstOrDefault();
                    // Sensors with no setting get area 0.
                    tempReading.AreaId = temperatureSetting == null ? 0 : temperatureSetting.AreaId;

                    var shutdownAlert = false;
                    if (temperatureSetting != null && temperatureSetting.TemperatureControlEnabled)
                    {
                        //check for shutdown and update violation status
                        if (!tempReading.IsShutdown && temperatureSetting.ShutdownTemperature != 0 && tempReading.Temperature >= temperatureSetting.ShutdownTemperature)
                        {

                            // Marks this pass as in the shutdown path, so the warning check below
                            // is skipped for this sensor.
                            shutdownAlert = true;

                            // A null or MinValue start means no shutdown timer is running yet.
                            if (tempReading.ViolationStart == null || tempReading.ViolationStart == DateTime.MinValue)
                            {
                                // WarningDuration is in minutes. With 10, the sensor shuts down on
                                // a later pass once ten minutes have passed above the threshold;
                                // with 0 or less, it shuts down on this pass.
                                if (temperatureSetting.WarningDuration > 0)
                                {
                                    tempReading.ViolationStart = DateTime.Now;
                                    logger.Warn("Temperature Sensor #{0} - Shutdown Temp: {1}°F - Current Temp {2}°F - Begin Timer to Shutdown ({3} minutes)", tempReading.SensorId, temperatureSetting.ShutdownTemperature, tempReading.Temperature, temperatureSetting.WarningDuration);
                                }
                                else
                                {
                                    tempReading.IsShutdown = true;

                                    ShutdownMachine(tempReading.SensorId);
                                    logger.Error("Temperature Sensor #{0} - Shutdown Temp: {1}°F - Current Temp {2}°F - Machine Temp Shutdown - No timer duration specified, immediate shutdown", tempReading.SensorId, temperatureSetting.ShutdownTemperature, tempReading.Temperature);
                                }
                            }
                            else //violationStart has been set, now check whether the timer has expired
                            {
                                var timerDelay = new TimeSpan(0, temperatureSetting.WarningDuration, 0);
                                // Example: a timer started at 12:00 with a duration of 10 expires
                                // after 12:10. Because validation runs once a minute, the shutdown
                                // happens on the first pass after that, up to about a minute
                                // later.
                                if (tempReading.ViolationStart.Value.Add(timerDelay) < DateTime.Now)
                                {
                                    tempReading.IsShutdown = true;
                                    ShutdownMachine(tempReading.SensorId);
                                    logger.Error("Temperature Sensor #{0} - Shutdown Temp: {1}°F - Current Temp {2}°F - Shutdown Timer ({3} minutes) Exceeded - Timer Started @ {4}", tempReading.SensorId, temperatureSetting.ShutdownTemperature, tempReading.Temperature, temperatureSetting.WarningDuration, tempReading.ViolationStart);
                                }
                                else // still in violation - log the remaining time
                                {
                                    // Remaining minutes use the minutes part of the elapsed time:
                                    // a duration of 10 with 3 min 40 s elapsed logs 7.
                                    var t = (DateTime.Now.Subtract(tempReading.ViolationStart.Value));
                                    logger.Warn("Temperature Sensor #{0} - Shutdown Temp: {1}°F - Current Temp {2}°F - Shutdown Timer Started @ {3}({4} minutes) - Minutes Remaining: {5} ", tempReading.SensorId, temperatureSetting.ShutdownTemperature, tempReading.Temperature, tempReading.ViolationStart, temperatureSetting.WarningDuration, temperatureSetting.WarningDuration - t.Minutes);
                                }

                            }
                        }
                        else if (tempReading.Temperature < temperatureSetting.ShutdownTemperature) // Reset the violation start if in violation
                        {
                            // The timer is cleared only once the reading drops below the shutdown
                            // threshold. A sensor already shut down keeps IsShutdown here;
                            // ResetTemperatureSensor or a reload with MachineShutdown false clears
                            // it. A null temperature makes both comparisons false, so any running
                            // timer is left alone.
                            if (tempReading.ViolationStart != null)
                            {
                                tempReading.ViolationStart = null;
                                logger.Info("Temperature Sensor #{0} - Shutdown Temp: {1}°F - Current Temp {2}°F - Shutdown Temperature no longer in Violation - Timer Reset", tempReading.SensorId, temperatureSetting.ShutdownTemperature, tempReading.Temperature);
                            }

                        }

                        //check for warning
                        if (!shutdownAlert && !tempReading.IsShutdown && temperatureSetting.WarningTemperature != 0 && tempReading.Temperature >= temperatureSetting.WarningTemperature)
                        {
                            // Set only when the sensor is neither in the shutdown path nor already
                            // shut down, and the warning threshold is non-zero and reached.
                            tempReading.IsWarning = true;

                            logger.Warn("Temperature Sensor #{0} - Warning Temp: {1}°F - Current Temp {2}°F", tempReading.SensorId, temperatureSetting.WarningTemperature, tempReading.Temperature);
                        }
                        else if (tempReading.IsWarning)
                        {
                            // Cleared in every other case, including when the shutdown path took
                            // over on this pass.
                            tempReading.IsWarning = false;

                            logger.Info("Temperature Sensor #{0} - Warning Temp: {1}°F - Current Temp {2}°F - Warning Status has been reset to OFF", tempReading.SensorId, temperatureSetting.WarningTemperature, tempReading.Temperature);
                        }
                    }
                    else
                    {
                        // Sensors without a setting, or with temperature control disabled, never
                        // warn. A shut-down sensor is fully reset, including its database flag.
                        tempReading.IsWarning = false;
                        if (tempReading.IsShutdown)
                        {
                            ResetTemperatureSensor(tempReading.SensorId);
                        }
                    }
                }

                // One-minute pause between validation passes.
                Task.Delay(1 * 60 * 1000, cts.Token).Wait();

            }
        }


        /// <summary>
        /// Enumerate the temperature readings and log the results
        /// </summary>
        private async void DoRetryLogTemperatures(int attempts = 3)
        {
            // Tries up to attempts times, ten seconds apart, and writes one line as soon as the
            // list has entries. A sensor with no value is written as, for example, T2: OFF.
            var tempLog = "Current Temperatures ";

            for(int i = 0; i < attempts; i++)
            {
                // Locks the live list so the reading loop cannot add a sensor while it is being
                // enumerated.
                lock (Temperatures)
                {
                    if(GetTemperatures().Any())
                    {
                        foreach(var temp in GetTemperatures())
                        {
                            tempLog += $"T{temp.SensorId}: ";
                            tempLog += temp.Temperature.HasValue ? $"{temp.Temperature}F " : "OFF ";
                        }

                        temperatureLogger.Info(tempLog);
                        return;
                    }
                }

                // The wait happens outside the lock, since C# does not allow await inside a lock
                // block.
                await Task.Delay(TimeSpan.FromSeconds(10));
            }

            // Reached only when every attempt found the list empty.
            temperatureLogger.Warn("Unable to retrieve temperatures from sensor board.");
        }

        private void SensorBoard_DoorClose(object sender, EventArgs e)
        {
            // The event is saved first and subscribers are notified afterwards, so a database
            // failure throws before DoorClose is raised. The handler is copied to a local so an
            // unsubscribe between the check and the call cannot leave it null.
            using (var db = new EvtaVanDBContextV2())
            {
                db.tblDexEvents.Add(new tblDexEvents_DexEvent { TelemeterID = "N/A", EventType = "DOOR_CLOSE", TimeStamp = DateTime.Now });
                db.SaveChanges();
            }
            var handler = DoorClose;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        private void SensorBoard_DoorOpen(object sender, EventArgs e)
        {
            // Same order as the close handler: save the DOOR_OPEN row, then raise DoorOpen on the
            // copied handler.
            using (var db = new EvtaVanDBContextV2())
            {
                db.tblDexEvents.Add(new tblDexEvents_DexEvent { TelemeterID = "N/A", EventType = "DOOR_OPEN", TimeStamp = DateTime.Now });
                db.SaveChanges();
            }
            var handler = DoorOpen;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Returns the live list, not a copy. Callers that enumerate it should lock on it, as
        /// DoRetryLogTemperatures does, because the reading loop adds to it.
        /// </summary>
        public List<TemperatureReading> GetTemperatures()
        {
            return Temperatures;
        }

        public List<tblTemperature_Temperature> GetTemperatureSettings()
        {
            return TemperatureSettings;
        }

        /// <summary>
        /// Replaces the settings list and copies each setting's area and MachineShutdown flag into
        /// the matching reading. The persisted flag therefore overrides the in-memory IsShutdown on
        /// every reload.
        /// </summary>
        public void UpdateTemperatureSettings()
        {
            using (var db = new EvtaVanDBContextV2())
            {
                TemperatureSettings = db.tblTemperatures.Select(t => t).ToList();
                foreach (var temp in TemperatureSettings)
                {
                    TemperatureReading tempReading;
                    lock (Temperatures)
                    {
                        tempReading = Temperatures.Where(x => x.SensorId == temp.TempSensorID).FirstOrDefault();
                    }
                    if (tempReading != null)
                    {
                        tempReading.AreaId = temp.AreaId;
                        tempReading.IsShutdown = temp.MachineShutdown;
                    }
                    else
                    {
                        //hardware change did not match IDs
                        logger.Error("Unmatched temperatureSetting Sensor Id {0} in temperature readings", temp.TempSensorID);
                    }
                }
            }
        }

        /// <summary>
        /// Requires that the sensor already has a reading, because the reading is used without a
        /// null check. The in-memory state is cleared first, then the database flag, and then the
        /// reload copies the false flag back.
        /// </summary>
        public void ResetTemperatureSensor(int sensorId)
        {
            var tempReading = Temperatures.Where(t => t.SensorId == sensorId).FirstOrDefault();
            tempReading.IsWarning = false;
            tempReading.IsShutdown = false;
            tempReading.ViolationStart = null;
            using (var db = new EvtaVanDBContextV2())
            {
                var tempSensor = db.tblTemperatures.Where(ts => ts.TempSensorID == sensorId).FirstOrDefault();
                if (tempSensor != null)
                {
                    tempSensor.MachineShutdown = false;
                }
                db.SaveChanges();
            }
            UpdateTemperatureSettings();
        }

        /// <summary>
        /// Persists MachineShutdown true for the sensor and reloads, which copies the flag into the
        /// reading. If no settings row matches, nothing is saved.
        /// </summary>
        public void ShutdownMachine(int sensorId)
        {

            using (var db = new EvtaVanDBContextV2())
            {
                var tempSensor = db.tblTemperatures.Where(ts => ts.TempSensorID == sensorId).FirstOrDefault();
                if (tempSensor != null)
                {
                    tempSensor.MachineShutdown = true;
                }
                db.SaveChanges();
            }
            UpdateTemperatureSettings();
        }
    }

    /// <summary>
    /// Mutable per-sensor state shared across the reading, validation and logging loops and exposed
    /// through GetTemperatures.
    /// </summary>
    public class TemperatureReading
    {
        public int SensorId { get; set; }

        public int AreaId { get; set; }
        /// <summary>
        /// Normalized Temperature for this sensor
        /// </summary>
        public decimal? Temperature { get; set; }
        public bool IsShutdown { get; set; }
        public bool IsWarning { get; set; }
        /// <summary>
        /// Holds the start of the shutdown timer; null or MinValue means no timer is running.
        /// </summary>
        public DateTime? ViolationStart { get; set; }
    }
}
