namespace SeltaDor
{
    /// <summary>
    /// Base class of all products supported by DigitalVendSupport
    /// </summary>
    public class Product
    {
        /// <summary>
        /// The parameterless constructor leaves Name, ID and Description null and is needed for the
        /// new() constraint on planogram types.
        /// </summary>
        public Product() : base() { }
        /// <summary>
        /// Default product constructor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <param name="description"></param>
        public Product(string name, string id,string description):base()
        {
            // The values are stored as given; subclasses may change them later through the
            // protected setters.
            Name = name;
            ID = id;
            Description = description;
        }
        /// <summary>
        /// Name of the product
        /// </summary>
        public string Name { get; protected set; }
        /// <summary>
        /// Identifier of the product
        /// </summary>
        public string ID { get; protected set; }
        /// <summary>
        /// Description of the product
        /// </summary>
        public string Description { get; protected set; }
    }
}
