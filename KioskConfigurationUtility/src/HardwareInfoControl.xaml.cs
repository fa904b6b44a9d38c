/*
 * Shows one device's name, its stored API serial and a serial read live from the device, and lets
 * the user edit the serial before Save writes the hardware record with it. The KioskHardware
 * passed in must already have its DeviceLibrary created, configured and given Access, as
 * MainWindow does before it builds this control.
 */
using System.Windows.Controls;

namespace KioskConfigurationUtility
{
    /// <summary>
    /// Interaction logic for HardwareInfoControl.xaml
    /// </summary>
    public partial class HardwareInfoControl : UserControl
    {
        private SeltaDor.iVEHardwareComponent _comp;
        private KioskHardware _hw;


        public HardwareInfoControl()
        {
            InitializeComponent();
        }

        public HardwareInfoControl(KioskHardware hw)
        {
            InitializeComponent();

            this._comp = hw.DeviceLibrary;
            this._hw = hw;

            this.deviceName.Content = string.Format("Device Name: {0}", _hw.Name);
            this.dbSerial.Content = string.Format("API Serial: {0}", _comp.DeviceSerial);
            try
            {
                var polledSerial = _comp.PollDeviceForID();
                this.hwSerial.Content = string.Format("Device Serial: {0}", polledSerial);
                // Prefills the editable serial by wrapping the polled value: for example, prefix
                // "A", serial "123" and an empty suffix give "A123".
                this.EnteredSerial.Text = string.Format("{0}{1}{2}", _hw.Prefix, polledSerial, _hw.Suffix);
            }
            catch
            {
                // Any failure while polling lands here, and the serial box is not prefilled, so
                // the user must type the serial.
                this.hwSerial.Content = "Device Not Found";
            }
        }

        public bool Save()
        {
            // Writes the same fields that MainWindow saved earlier, now with the serial from the
            // text box. The method reports true whenever this call returns without throwing.
            _comp.Access.UpdateOrAddHardwareInfo(_hw.Type, _hw.Manufacturer, _hw.ConnectionType, this.EnteredSerial.Text, _hw.Model, _hw.DBSearchTerm, _hw.SecondaryTerm, _hw.DBExcludeTerm);
            return true;
        }
    }
}
