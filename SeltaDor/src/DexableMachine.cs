namespace SeltaDor
{
    /// <summary>
    /// A dex-able machine 
    /// </summary>
    /// <typeparam name="PR">Product</typeparam>
    /// <typeparam name="PL">Product on Planogram</typeparam>
    public interface DexableMachine<PR,PL> where PR:Product,new() where PL:PlanogramProduct<PR>,new()
    {
        /// <summary>
        /// The products in this machine
        /// </summary>
        PL[] Products { get; }
        /// <summary>
        /// Assigned id of the machine
        /// </summary>
        int MachineID { get; }
        /// <summary>
        /// Serial number of the telemeter attached to this machine
        /// </summary>
        string TelemeterID { get; }
    }
}
