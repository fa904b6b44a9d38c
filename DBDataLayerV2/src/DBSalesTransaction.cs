/*
 * Carries one sale transaction's time, product, selection, machine and transaction numbers, the
 * amount paid, and its lists of fees and taxes.
 */
using System;
using System.Collections.Generic;

namespace DBDataLayerV2
{
    public class dbSalesTransaction
    {
        /// <summary>
        /// Both lists start empty rather than null, so callers can add fees and taxes without
        /// creating the lists first.
        /// </summary>
        public dbSalesTransaction()
        {
            Taxes = new List<SaleTax>();
            Fees = new List<SaleFee>();
        }

        public DateTime SaleTime { get; set; }
        public string ProductID { get; set; }
        public string Selection { get; set; }
        public string VirtualMachineID { get; set; }
        public long TransactionID { get; set; }

        public List<SaleFee> Fees { get; set; }

        public int AmountPaid { get; set; }
        public List<SaleTax> Taxes { get; set; }
    }
}
