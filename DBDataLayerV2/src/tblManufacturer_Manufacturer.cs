/*
 * Row pairing a manufacturer ID with its name.
 */
namespace DBDataLayerV2
{
    public class tblManufacturer_Manufacturer
    {
        public int MFGID { get; set; }
        public string Name { get; set; }
    }
}
