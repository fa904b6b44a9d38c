/*
 * Row pairing a service name ID with its name.
 */
namespace DBDataLayerV2
{
    public class tblServiceNames_ServiceName
    {
        public int ServiceNameID { get; set; }
        public string Name { get; set; }

        public tblServiceNames_ServiceName()
        {

        }
    }
}
