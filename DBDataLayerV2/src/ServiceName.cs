/*
 * Holds a service's record number and name; the parameterless constructor gives zero and empty
 * text rather than null.
 */
namespace DBDataLayerV2
{
    public class ServiceName
    {
        public int RecordID { get; set; }
        public string Name { get; set; }

        public ServiceName()
        {
            RecordID = 0;
            Name = "";
        }

        public ServiceName(int ID, string name)
        {
            RecordID = ID;
            Name = name;
        }
    }
}
