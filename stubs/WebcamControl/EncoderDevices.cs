// Stand-in for the camera device list of the media encoder SDK (namespace
// Microsoft.Expression.Encoder.Devices), written from MainWindow.setupCamera: FindDevices lists the
// video devices Windows reports as present (WMI, Win32_PnPEntity of class Camera or Image). With no
// camera the list is empty, so setupCamera's error path runs.
using System.Collections.ObjectModel;
using System.Management;

namespace Microsoft.Expression.Encoder.Devices
{
    public enum EncoderDeviceType
    {
        Video
    }

    public class EncoderDevice
    {
        public EncoderDevice(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public static class EncoderDevices
    {
        public static Collection<EncoderDevice> FindDevices(EncoderDeviceType type)
        {
            Collection<EncoderDevice> devices = new Collection<EncoderDevice>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "SELECT Name FROM Win32_PnPEntity WHERE (PNPClass = 'Camera' OR PNPClass = 'Image') AND Status = 'OK'"))
            {
                foreach (ManagementBaseObject device in searcher.Get())
                    devices.Add(new EncoderDevice((string)device["Name"]));
            }
            return devices;
        }
    }
}
