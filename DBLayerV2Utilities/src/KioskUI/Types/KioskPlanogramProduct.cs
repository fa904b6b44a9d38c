/*
 * Planogram entry for a KioskProduct that carries its price, tax, tax rate and area ID, plus a
 * link to the virtual vending machine it belongs to.
 */
using SeltaDor;

namespace KioskUI.Types
{
	public class KioskPlanogramProduct : PlanogramProduct<KioskProduct>
	{
		public KioskPlanogramProduct()
		{
			
		}

		public KioskPlanogramProduct(KioskProduct prod, double pricenotax, double taxRate, double tax, int areaId) {
			this.Product = prod;
			// Price and tax amount pass through the Round extension, while the tax rate is stored
			// as given.
			this.Price = pricenotax.Round();
			this.TaxAmount = tax.Round();
			TaxRate = taxRate;
			AreaId = areaId;
		}

		public VirtualVendingMachine VendingMachine { get; set; }
	}
}
