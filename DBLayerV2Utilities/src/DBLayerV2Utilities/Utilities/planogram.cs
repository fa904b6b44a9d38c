/*
 * Plain data holder for a planogram: its products, minimum and maximum temperature, POSID and
 * name.
 */
namespace DBLayerV2Utilities.Utilities
{
    public class planogram
    {
        public planogramProduct []Products;
        public int MinTemp;
        public int MaxTemp;
        public string POSID;
        public string Name;
    }
}
