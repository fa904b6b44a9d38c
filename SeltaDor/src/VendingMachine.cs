namespace SeltaDor
{
    /// <summary>
    /// Vending machine definition
    /// </summary>
    public class VendingMachine
    {
        /// <summary>
        /// Empty ctor for vending machine
        /// </summary>
        public VendingMachine()
            : base()
        {

        }
        /// <summary>
        /// The product layout for this machine
        /// </summary>
        public Planogram<PlanogramProduct<Product>, Product> Plan { get; set; }
        /// <summary>
        /// A unique identifier for this machine
        /// </summary>
        public int MachineID { get; set; }
    }
}
