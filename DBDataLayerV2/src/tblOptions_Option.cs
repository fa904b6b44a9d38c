/*
 * Row holding one option's ID, name and string value.
 */
namespace DBDataLayerV2
{
    public class tblOptions_Option
    {
        public int OptionID { get; set; }
        public string OptionName { get; set; }
        public string OptionValue { get; set; }
    }
}
