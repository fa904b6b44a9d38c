/*
 * Plain data holder pairing a machine's ID and name with its planogram.
 */
using DBDataLayerV2;

namespace DBLayerV2Utilities.Utilities
{
    public class machine
    {
        public int MachineID;
        public string MachineName;
        public planogram MachinePlanogram;
    }
}
