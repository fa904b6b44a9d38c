namespace SeltaDor
{
    /// <summary>
    /// Threshold and sensor settings for temperature warning and shutdown, together with the
    /// identity of the machine they belong to.
    /// </summary>
    public class TemperatureSettings
    {
        /// <summary>
        /// Number of temperature sensors supported.
        /// </summary>
        public const int SensorCount = 5;
        /// <summary>
        /// Temperature Sensor index representing an invalid sensor.
        /// </summary>
        public const int InvalidSensor = 65535;
        /// <summary>
        /// number of seconds after a warn temperature is reached to issue a warn message
        /// </summary>
        public int WarnDuration { get; set; }
        /// <summary>
        /// Number of seconds after a shutdown temperament reached before power to vending is cut or a warn message is issued.
        /// </summary>
        public int ShutdownDuration { get; set; }
        /// <summary>
        /// Maximum temperature before a warn message. Must be lower than the shutdown temperature (if enabled).
        /// </summary>
        public int MaxTempWarn { get; set; }
        /// <summary>
        /// Maximum temperature before power to vending is cut or a warn message is issued. Must be greater than the warn temperature.
        /// </summary>
        public int MaxTempShutdown { get; set; }
        /// <summary>
        /// When on, a machine will shutdown/cut power to the vending coils when the shutdown temperature is reached for the duration. 
        /// When off, a warning message will be issued to the cloud backend.
        /// </summary>
        public bool MachineShutdown { get; set; }
        /// <summary>
        /// When enabled, the sensor board will select the coldest sensor and only issue warnings/shutdown in response to that selected sensor.
        /// Temperaure sensors are discoverd on initialization.
        /// </summary>
        public bool TemperatureControlEnabled { get; set; }
        /// <summary>
        /// When Temperature control is enabled, <see cref="TemperatureSettings.TempSensorID"/> will contain the selected temperature sensor index
        /// where this is the temperature to check against the warn/shutdown temperatures. When Null, <see cref="TemperatureSettings.TemperatureControlEnabled"/>
        /// cannot be enabled.
        /// </summary>
        public int? TempSensorID { get; set; }
        /// <summary>
        /// An offset (in degrees F, integer) to account for differences between the temperature sensor reading and the air temperature inside the 
        /// machine. This is also the value that is reported to the remote backend and in the machine Query().
        /// </summary>
        public int TempOffset { get; set; }
        /// <summary>
        /// Identifcation of the machine, assigned by the remote backend
        /// </summary>
        public int MachineID { get; set; }
        /// <summary>
        /// Name of the machine, assigned by a remote backend service
        /// </summary>
        public string MachineName { get; set; }
    }
}
