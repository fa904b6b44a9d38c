/*
 * Describes one hardware device by record number, manufacturer, connection type, hardware type,
 * model, serial number and a device search string.
 */
namespace DBDataLayerV2
{
    public class HardwareInfo
    {
        public int RecordID { get; set; }
        public Manufacturer MFG { get; set; }
        public ConnectionType ConnType { get; set; }
        public HardwareType HWType { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceSearchString { get; set; }

        /// <summary>
        /// The three linked objects stay null here, so code reading MFG, ConnType or HWType must
        /// check for null before using their members; the strings start empty.
        /// </summary>
        public HardwareInfo()
        {
            RecordID = 0;
            MFG = null;
            ConnType = null;
            HWType = null;
            Model = "";
            SerialNumber = "";
            DeviceSearchString = "";
        }

        public HardwareInfo(int ID, Manufacturer mfg, ConnectionType cType, HardwareType hwType,
            string model, string serial, string searchString)
        {
            RecordID = ID;
            MFG = mfg;
            ConnType = cType;
            HWType = hwType;
            Model = model;
            SerialNumber = serial;
            DeviceSearchString = searchString;
        }
    }
}
