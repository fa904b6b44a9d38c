using System;

namespace SeltaDor
{
    /// <summary>
    /// Product on Planogram
    /// </summary>
    /// <typeparam name="T">Type of Product</typeparam>
    public class PlanogramProduct<T> : iPlanogramProduct<T> where T : Product, new()
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public PlanogramProduct() : base() { }
        /// <summary>
        /// Construct a planogram product
        /// </summary>
        /// <param name="prod"></param>
        public PlanogramProduct(T prod)
        {
            this.Product = prod;
            // Selection starts empty rather than null when built from a product.
            Selection = string.Empty;
        }
        /// <summary>
        /// The product being sold
        /// </summary>
        public virtual T Product { get; set; }
        /// <summary>
        /// Area the product is placed in
        /// </summary>
        public int AreaId { get; set; }
        /// <summary>
        /// Selection value for vending this product
        /// </summary>
        public string Selection { get; set; }
        /// <summary>
        /// The price of the product
        /// </summary>
        public double Price { get; set; }
        /// <summary>
        /// The amount of tax on the product
        /// </summary>
        public double TaxAmount { get; set; }
        /// <summary>
        /// The price of the product in cents
        /// </summary>
        public int PriceInCents
        {
            // Cents come from Price through DollarsToCents, so 1.125 dollars gives 113 cents.
            get { return CurrencyUtilities.DollarsToCents(Price); }
        }
        /// <summary>
        /// The price of the product including tax, in cents
        /// </summary>
        public int PriceWithTaxInCents
        {
            // Tax is added in dollars before conversion, so the sum is rounded once; 1.00 plus
            // 0.075 gives 108 cents.
            get { return CurrencyUtilities.DollarsToCents(Price + TaxAmount); }
        }
        /// <summary>
        /// The rate of tax based on the location of use
        /// </summary>
        public double TaxRate { get; set; }
    }
}
