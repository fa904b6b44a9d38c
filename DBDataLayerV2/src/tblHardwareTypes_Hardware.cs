/*
 * Row pairing a hardware ID with its hardware type name.
 */
namespace DBDataLayerV2
{
    public class tblHardwareTypes_Hardware
    {
        public int HardwareID { get; set; }
        public string HardwareType { get; set; }
    }
}
