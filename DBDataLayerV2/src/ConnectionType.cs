/*
 * Holds a connection type as a record number and a name; the parameterless constructor sets zero
 * and empty text.
 */
namespace DBDataLayerV2
{
    public class ConnectionType
    {
        public int RecordID { get; set; }
        public string TypeName { get; set; }

        public ConnectionType()
        {
            RecordID = 0;
            TypeName = "";
        }

        public ConnectionType(int ID, string connType)
        {
            RecordID = ID;
            TypeName = connType;
        }
    }
}
