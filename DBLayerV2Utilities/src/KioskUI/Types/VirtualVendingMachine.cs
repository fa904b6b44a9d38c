/*
 * Virtual vending machine holding a planogram of kiosk products along with its name, telemeter ID
 * and numeric machine ID.
 */
namespace KioskUI.Types
{
	public class VirtualVendingMachine : SeltaDor.DexableMachine<KioskProduct, KioskPlanogramProduct>
	{
		public SeltaDor.Planogram<KioskPlanogramProduct, KioskProduct> Plan { get; set; }
		public string MachineName { get; set; }

		public string TelemeterID { get; set; }

		public int MachineID { get; set; }


		/// <summary>
		/// Reads through to Plan.Products, so Plan must be set before this is used, or a
		/// NullReferenceException follows.
		/// </summary>
		public KioskPlanogramProduct[] Products => Plan.Products;
    }
}
