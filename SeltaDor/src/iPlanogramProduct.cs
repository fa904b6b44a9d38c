namespace SeltaDor
{
    /// <summary>
    /// Basic qualities of a planagoram for a product
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface iPlanogramProduct<T>
    {
        /// <summary>
        /// The product being sold
        /// </summary>
        T Product { get; set; }
        /// <summary>
        /// Selection value for vending this product
        /// </summary>
        string Selection { get; set; }
        /// <summary>
        /// The price of the product
        /// </summary>
        double Price { get; set; }
        /// <summary>
        /// The amount of tax on the product
        /// </summary>
        double TaxAmount { get; set; }
        /// <summary>
        /// The rate of tax based on the location of use
        /// </summary>
        double TaxRate { get; set; }
    }
}
