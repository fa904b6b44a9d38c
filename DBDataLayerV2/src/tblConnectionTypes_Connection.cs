/*
 * Row holding a connection ID and its connection type name.
 */
namespace DBDataLayerV2
{
    public class tblConnectionTypes_Connection
    {
        public int ConnectionID { get; set; }
        public string ConnectionType { get; set; }
    }
}
