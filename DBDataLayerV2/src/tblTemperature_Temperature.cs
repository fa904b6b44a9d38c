/*
 * Row of temperature settings tied to a sensor and an area: warning duration and temperature,
 * shutdown temperature and flag, a decimal offset and a control switch.
 */
namespace DBDataLayerV2
{
    public class tblTemperature_Temperature
    {
        public int Id { get; set; }
        public int TempSensorID { get; set; }
        public int AreaId { get; set; }
        public int WarningDuration { get; set; }
        public int WarningTemperature { get; set; }
        public int ShutdownTemperature { get; set; }
        public bool MachineShutdown { get; set; }
        public decimal TemperatureOffset { get; set; }
        public bool TemperatureControlEnabled { get; set; }
    }
}
