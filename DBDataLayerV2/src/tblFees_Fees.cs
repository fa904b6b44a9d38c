/*
 * Row naming one fee by its record number.
 */
namespace DBDataLayerV2
{
    public class tblFees_Fees
    {
        public int RECORD_ID { get; set; }
        public string Name { get; set; }

    }
}
