using System;

namespace DBDataLayerV2
{
    /// <summary>
    /// Table row for a sale, storing totals instead of tax and fee lines.
    /// </summary>
    public class tblSales_Sale
    {
        public int RecordID { get; set; }
        public virtual string ProductID { get; set; }
        public string VirtualMachineID { get; set; }
        public string Selection { get; set; }
        public int AmountPaid { get; set; }
        public DateTime TimeOfSale { get; set; }

        public int SaleTypeID { get; set; } //Represents Cash, Credit, or Change
        public bool isPending { get; set; }

        public long TransactionID { get; set; } //The transaction ID issued by the telemeter for credit card transactions
        /// <summary>
        /// Decimal here, while the caller model uses int amounts and a double rate.
        /// </summary>
        public decimal TaxesPaid { get; set; }
        public decimal TaxRate { get; set; }
        public decimal FeePaid { get; set; }

        /// <summary>
        /// Only TimeOfSale gets a default, in local time.
        /// </summary>
        public tblSales_Sale()
        {
            TimeOfSale = DateTime.Now;
        }
    }
}
