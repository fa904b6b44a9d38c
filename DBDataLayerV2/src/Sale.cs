/*
 * Defines a sale with its fee and tax lines. Each fee or tax line carries a name, ID, integer
 * amount and count, and tax lines add a rate. Sale holds both lists and works out its total tax
 * from the tax lines each time it is read.
 */
using System;
using System.Collections.Generic;

namespace DBDataLayerV2
{
    public class SaleFee
    {
        public string FeeName { get; set; }
        public string FeeID { get; set; }
        public int Amount { get; set; }
        public int Count { get; set; }
        public SaleFee()
        {
        }
    }
    public class SaleTax
    {
        public string TaxName { get; set; }
        public string TaxID { get; set; }
        public int Amount { get; set; }
        public int Count { get; set; }
        public double Rate { get; set; }
        public SaleTax()
        {
        }
    }
    public class Sale
    {
        public int RecordID { get; set; }
        public string ProductID { get; set; }
        public string VirtualMachineID { get; set; }
        public string Selection { get; set; }
        public int AmountPaid { get; set; }
        /// <summary>
        /// Sums Amount over every tax line, ignoring Count and Rate; lines of 15 and 7 give 22, an
        /// empty list gives 0, and a null list also returns 0.
        /// </summary>
        public int TaxApplied
        {
            get
            {
                int c = 0;
                if (Taxes == null)
                {
                    return 0;
                }
                foreach (SaleTax m in Taxes)
                {
                    c += m.Amount;
                }
                return c;
            }
        }
        public DateTime TimeOfSale { get; set; }
        //Sales can be Credit, Change, or Cash. We store this in the DB as an int.
        public int SaleType { get; set; }
        public long TransactionID { get; set; }
        public List<SaleTax> Taxes { get; set; }
        public List<SaleFee> Fees { get; set; }

        /// <summary>
        /// Creates an empty Taxes list but leaves Fees null, and sets the product and machine IDs
        /// to the text "0" rather than empty.
        /// </summary>
        public Sale()
        {
            RecordID = 0;
            ProductID = "0";
            VirtualMachineID = "0";
            Selection = "";
            AmountPaid = 0;
            TimeOfSale = DateTime.Now;
            SaleType = 0;
            TransactionID = 0;
            Taxes = new List<SaleTax>();
        }

        /// <summary>
        /// Stores the given lists themselves, so later changes to them show through Taxes and Fees;
        /// a null tax list makes TaxApplied return 0.
        /// </summary>
        public Sale(int ID, string productID, string vMachineID, string selection, int amtPaid, DateTime timeOfSale, int saleType, long transactionID, List<SaleTax> tax, List<SaleFee> fee)
        {
            RecordID = ID;
            ProductID = productID;
            VirtualMachineID = vMachineID;
            Selection = selection;
            AmountPaid = amtPaid;
            TimeOfSale = timeOfSale;
            SaleType = saleType;
            TransactionID = transactionID;
            Taxes = tax;
            Fees = fee;
        }
    }
}
