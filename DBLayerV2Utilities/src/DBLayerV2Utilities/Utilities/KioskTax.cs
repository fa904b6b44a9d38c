/*
 * Plain holder for a single tax rate, stored as a double.
 */
namespace DBLayerV2Utilities.Utilities
{
    public class KioskTax
    {
        public double rate { get; set; }
    }
}
