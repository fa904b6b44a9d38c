using System.Linq;

namespace SeltaDor
{
    /// <summary>
    /// A hardware component that can be auto-detected
    /// </summary>
    public interface iVEHardwareComponent
    {
        /// <summary>
        /// Serial number of the hardware component
        /// </summary>
        string DeviceSerial { get; }
        /// <summary>
        /// Poll the device to get a device id
        /// </summary>
        /// <returns></returns>
        string PollDeviceForID();
        /// <summary>
        /// Gets or sets the device manager
        /// </summary>
        iVEHardwareManager Access { get; set; }
        /// <summary>
        /// Configures device with values from device manager
        /// </summary>
        /// <param name="access"></param>
        void ConfigureDevice(iVEHardwareManager access);
    }
}
