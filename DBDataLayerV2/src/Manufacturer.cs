/*
 * Holds a manufacturer's record number and name; the parameterless constructor leaves the name
 * null.
 */
namespace DBDataLayerV2
{
    public class Manufacturer
    {
        public int RecordID { get; set; }
        public string MFGName { get; set; }

        public Manufacturer()
        {

        }

        public Manufacturer(int ID, string name)
        {
            RecordID = ID;
            MFGName = name;
        }
    }
}
