using System;
using System.Collections.Generic;
using SeltaDor;

namespace Talmemex.FinancialManagement
{
    /// <summary>
    /// Class to define an Item for the purchase operation.
    /// </summary>
    public class SalesItem
    {
        /// <summary>
        /// Gets the unique ID of the item being purchased, typically this is the ID provided in the ItemData structure
        /// </summary>
        public string ID { get; private set; }
        /// <summary>
        /// Gets the Identifier used by financial libraries for reporting purposes
        /// </summary>
        public string SalesIdentifier { get; private set; }
        /// <summary>
        /// Gets the Item Description
        /// </summary>
        public string Description { get; private set; }
        /// <summary>
        /// Gets the UnitPrice of the item being purchased
        /// </summary>
        public double UnitPrice { get; private set; }

        /// <summary>
        /// Never assigned by the constructor, so it stays null unless set elsewhere in this class.
        /// </summary>
        public string MachineID { get; private set; }
        /// <summary>
        /// Gets the total sales tax for the item
        /// </summary>
        public double UnitTax { get; private set; }

        /// <summary>
        /// Stored for reporting only; UnitTax is passed in separately and is not computed from this
        /// rate.
        /// </summary>
        public double UnitTaxRate { get; set; }
        /// <summary>
        /// Gets the total sales price for the item, this is the unit price including tax
        /// </summary>
        public double UnitTotal
        {
            get
            {
                // Per-unit price including tax, in dollars; for example 1.50 plus 0.12 gives 1.62.
                return (UnitTax + UnitPrice);
            }
        }

        /// <summary>
        /// Gets the total tax for the quantity of items being purchased
        /// </summary>
        public double TotalTax
        {
            get
            {
                // Not rounded; the rounding happens once on the transaction total, so per-item tax
                // can carry fractions of a cent.
                return Quantity * UnitTax;
            }
        }
        /// <summary>
        /// Gets the total price for the quantity of items being purchased
        /// </summary>
        public double TotalPrice
        {
            get
            {
                return Quantity * UnitPrice;
            }
        }
        
        /// <summary>
        /// Gets the total of the purchase in dollars
        /// </summary>
        public double TotalSale
        {
            get
            {
                // Quantity times the taxed unit price; for example 3 × 1.62 gives 4.86 dollars.
                return Quantity * UnitTotal;
            }
        }
        /// <summary>
        /// Gets the quantity of items being purchased
        /// </summary>
        public int Quantity { get; private set; }

        public void AddQuantity(int amount)
        {
            // A negative amount lowers the quantity, and no lower bound is enforced.
            Quantity += amount;
        }
        /// <summary>
        /// Constructor to set all sales related fields
        /// </summary>
        /// <param name="quantity">The quantity being purchased (>1)</param>
        /// <param name="price">The unit price of the item</param>
        /// <param name="tax">The unit tax of the item</param>
        /// <param name="salesidentifier">The AccountingDetail sales identifier</param>
        public SalesItem(int quantity, double price, double tax, double taxRate, string salesidentifier, string description, string id)
        {
            // The XML note asks for a quantity above 1, but the constructor does not check it, so
            // zero or negative values are kept.
            Quantity = quantity;
            UnitPrice = price;
            UnitTax = tax;
            UnitTaxRate = taxRate;
            SalesIdentifier = salesidentifier;
            ID = id;
            Description = description;
        }
    }

    /// <summary>
    /// Object composed of a list of individual items being purchased in a transaction
    /// </summary>
    public class SalesTransaction
    {
        /// <summary>
        /// Maps item ID to the single SalesItem kept for that ID, so duplicate adds merge instead
        /// of adding a second line.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, SalesItem> salesDict = new Dictionary<string, SalesItem>();
            
        /// <summary>
        /// Kept alongside the dictionary to preserve insertion order for Products and the totals.
        /// </summary>
        private System.Collections.Generic.List<SalesItem> salesList = new List<SalesItem>();

        public SalesTransaction()
        {
            
        }

        public SalesTransaction(int transactionID, DateTime time)
        {
            TransactionID = transactionID;
            saleTime = time;
        }

        public DateTime SaleTime
        {
            get
            {
                return saleTime;
            }
            set
            {
                saleTime = value;
            }
        }

        public long TransactionID { get; set; }

        /// <summary>
        /// Gets the list of SalesItems as an array
        /// </summary>
        public SalesItem[] Products
        {
            get
            {
                // Returns a new array each call, so callers cannot add to or remove from the
                // internal list through it.
                return salesList.ToArray();
            }
        }

        /// <summary>
        /// Gets the total of all the sale items by summing the individual subtotals
        /// </summary>
        public double SalesTotalDollars
        {
            get
            {
                // Sums unrounded per-item totals and rounds once at the end, which avoids
                // compounding per-line rounding differences.
                double total = 0;
                foreach (SalesItem a in salesList)
                {
                    total += a.TotalSale;
                }

                total = CurrencyUtilities.Round(total);
                return total;
            }
        }
        /// <summary>
        /// Adds a SalesItem to the current list, if item exists, it increments quantity
        /// </summary>
        /// <param name="newItem">SalesItem object of the new item being added</param>
        public void addToList(SalesItem newItem)
        {
            // Throws if newItem.ID is null, because Dictionary keys cannot be null.
            if (this.salesDict.ContainsKey(newItem.ID))
            {
                // Only the quantity of the incoming item is merged; its price, tax and description
                // are discarded in favour of the first item with that ID.
                this.salesDict[newItem.ID].AddQuantity(newItem.Quantity);
            }
            else
            {
                this.salesDict.Add(newItem.ID, newItem);
                // Added to both collections in the same branch so the list and the dictionary
                // always hold the same items.
                this.salesList.Add(newItem);
            }

        }
        /// <summary>
        /// Gets the total sales tax for all the items in pennies
        /// </summary>
        public int SalesTaxCents
        {
            get
            {
                double total = 0;
                foreach (SalesItem a in salesList)
                {
                    total += a.TotalTax;
                }

                // Tax is rounded separately from the sale total, so the cents tax need not match
                // the difference of separately rounded price figures.
                total = CurrencyUtilities.Round(total);
                return CurrencyUtilities.DollarsToCents(total);
            }
        }
        /// <summary>
        /// Gets the total amount of the sale in pennies
        /// </summary>
        public int SalesTotalCents
        {
            get
            {
                double total = 0;
                foreach (SalesItem a in salesList)
                {
                    total += a.TotalSale;
                }

                // Same sum as SalesTotalDollars, converted to whole cents after rounding; for
                // example 4.86 becomes 486.
                total = CurrencyUtilities.Round(total);
                return CurrencyUtilities.DollarsToCents(total);
            }
        }

        private DateTime saleTime;
    }
}
