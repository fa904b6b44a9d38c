/*
 * Row naming one tax by its record number.
 */
namespace DBDataLayerV2
{
    public class tblTaxes_Taxes
    {
        public int RECORD_ID { get; set; }
        public string Name { get; set; }

    }
}
