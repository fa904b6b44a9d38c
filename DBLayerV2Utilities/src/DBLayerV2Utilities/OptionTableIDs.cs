/*
 * Numeric option IDs that the database wrapper casts to int when reading or writing option rows by
 * ID; the values are explicit and not consecutive.
 */
namespace DBLayerV2Utilities
{
    public class OptionTableIDs
    {
        public enum OptionID
        {
            DeviceID = 100,
            VMS = 101,
            CloseOnHome = 102,
            TempSensorOffset1 = 103,
            LastRemoteAccountingDate = 105,
            SendAccountingData = 108,
            VMSMarketID = 109,
            SecurityToken = 110,
            CompanyID = 111
        }
    }
}
