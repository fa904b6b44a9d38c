/*
 * Hardware device row linked to a manufacturer, a connection type and a hardware type. Each
 * numeric ID is copied from the linked object whenever that object is set.
 */
namespace DBDataLayerV2
{
    public class tblHardwareInfo_HardwareInfo
    {
        public int RecordID { get; set; }
        private tblManufacturer_Manufacturer _mfg;
        /// <summary>
        /// Only the MFG setter can change MFGID. ConnectionID and HardwareID also have public
        /// setters, so they can be set apart from their linked objects.
        /// </summary>
        public int MFGID { get; private set; }
        public virtual tblManufacturer_Manufacturer MFG
        {
            get
            {
                return _mfg;
            }
            set
            {
                _mfg = value;
                // Assigning null throws NullReferenceException after _mfg has already been set;
                // assigning to Connection and Hardware behaves the same way.
                MFGID = _mfg.MFGID;
            }
        }
        private tblConnectionTypes_Connection _conn;
        public int ConnectionID { get; set; }
        public virtual tblConnectionTypes_Connection Connection
        {
            get
            {
                return _conn;
            }
            set
            {
                _conn = value;
                ConnectionID = _conn.ConnectionID;
            }
        }
        private tblHardwareTypes_Hardware _hdw;
        public int HardwareID { get; set; }
        public virtual tblHardwareTypes_Hardware Hardware
        {
            get
            {
                return _hdw;
            }
            set
            {
                _hdw = value;
                HardwareID = _hdw.HardwareID;
            }
        }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceSearchString { get; set; }
    }
}
