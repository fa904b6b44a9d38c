/*
 * Holds one named option and its string value with a record number; the parameterless constructor
 * sets the number to zero and both strings to empty text.
 */
namespace DBDataLayerV2
{
    public class Option
    {
        public int OptionID { get; set; }
        public string OptionName { get; set; }
        public string OptionValue { get; set; }

        public Option()
        {
            OptionID = 0;
            OptionName = "";
            OptionValue = "";
        }

        public Option(int ID, string name, string value)
        {
            OptionID = ID;
            OptionName = name;
            OptionValue = value;
        }
    }
}
