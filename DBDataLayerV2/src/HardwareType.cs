/*
 * Holds a hardware type's record number and name; the parameterless constructor leaves the name
 * null.
 */
namespace DBDataLayerV2
{
    public class HardwareType
    {
        public int RecordID { get; set; }
        public string TypeName { get; set; }

        public HardwareType()
        {

        }

        public HardwareType(int ID, string hType)
        {
            RecordID = ID;
            TypeName = hType;
        }
    }
}
