/*
 * Holds one enumerated device interface: its path, names, hardware ID and instance IDs.
 */
namespace FENLAFEN.WindowsBLE
{
    class BLEDeviceInformation
    {
        internal string DevicePath { get; set; }

        internal string FriendlyName { get; set; }

        internal string HardwareId { get; set; }

        internal string InstanceId { get; set; }

        internal string ParentInstanceId { get; set; }
    }
}
