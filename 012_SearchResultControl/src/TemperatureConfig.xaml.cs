using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SearchResultControl
{
    /// <summary>
    /// Interaction logic for TemperatureConfig.xaml
    /// </summary>
    public partial class TemperatureConfig : UserControl
    {
        /// <summary>
        /// Sentinel value. As a reading it means no valid value; as a threshold it shows as "OFF".
        /// Temperatures elsewhere are in tenths of a degree F.
        /// </summary>
        private const int BAD_SENSOR = 65535;
        private string _formattedTemperature;

        /// <summary>
        /// Raised after a machine is picked from the drop-down, once MachineID and the reset
        /// thresholds are already set.
        /// </summary>
        public event EventHandler<EventArgs> IndexChanged;
        /// <summary>
        /// Raised after every +/- press, once the property has changed and the display has been
        /// refreshed.
        /// </summary>
        public event EventHandler<EventArgs> ValueChanged;
        public int MachineID { get; private set; }
        public int TemperatureSensorID { get; private set; }
        public Guid ControlID { get; private set; }
        public int CurrentTemperature { get; private set; }
        public int WarningTemperature { get; private set; }
        public int CriticalTemperature { get; private set; }
        public int AlertDelay { get; private set; }
        public List<ComboBoxItem> itemList { get; set; }
        public bool Faulted { get; private set; }

        /// <summary>
        /// curTemp is in tenths of a degree, or BAD_SENSOR. Thresholds and delay start at 0 until
        /// SetTempsAndDelay is called.
        /// </summary>
        public TemperatureConfig(int tempID, int curTemp, Guid ID)
        {
            InitializeComponent();

            MachineID = 0;
            ControlID = ID;
            Faulted = false;

            TemperatureSensorID = tempID;
            CurrentTemperature = curTemp;
            
            tbTempID.Text = "Sensor #" + TemperatureSensorID.ToString();

            if (CriticalTemperature != BAD_SENSOR)
            {
                if (CriticalTemperature > 990)
                    CriticalTemperature = 990;
                if (WarningTemperature > CriticalTemperature)
                    WarningTemperature = CriticalTemperature;
            }

            itemList = new List<ComboBoxItem>();

            UpdateUI();
        }

        /// <summary>
        /// Redraws all text from the properties. Tenths are shown only for the current reading;
        /// thresholds are cut to whole degrees, for example 855 shows "85°F".
        /// </summary>
        public void UpdateUI()
        {
            if (AlertDelay > 99)
                AlertDelay = 99;

            if (CurrentTemperature == BAD_SENSOR)
            {
                tbCurrentTemp.Text = "--.-°F";
                tbCurrentTemp.Foreground = Brushes.LightGray;
            }
            else
            {
                tbCurrentTemp.Text = FormatTemperature(CurrentTemperature);
                // Critical is tested before warning, so red wins when both thresholds are reached.
                // A reading below an "OFF" (65535) threshold never triggers that colour.
                if (CurrentTemperature >= CriticalTemperature)
                    tbCurrentTemp.Foreground = Brushes.Red;
                else if (CurrentTemperature >= WarningTemperature)
                    tbCurrentTemp.Foreground = Brushes.Yellow;
                else
                    tbCurrentTemp.Foreground = Brushes.LightGreen;
            }

            if (WarningTemperature < BAD_SENSOR)
            {
                tbWarnTemp.Text = (WarningTemperature / 10).ToString() + "°F";
            }
            else
            {
                tbWarnTemp.Text = "OFF";
            }

            if (CriticalTemperature < BAD_SENSOR)
            {
                tbCritTemp.Text = (CriticalTemperature / 10).ToString() + "°F";
            }
            else
            {
                tbCritTemp.Text = "OFF";
            }

            if (AlertDelay > 0)
            {
                tbAlertDelay.Text = AlertDelay.ToString();
            }
            else
            {
                // Negative delays are shown as "0" without changing AlertDelay.
                tbAlertDelay.Text = "0";
            }
        }

        private void ValueUpdated()
        {
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Index 0 is always the "DISABLED" entry with Tag 0. Fill itemList with boxed int Tags
        /// first, because SetMachineID and the drop-down handler read Tag as int.
        /// </summary>
        public void InitComboBox()
        {
            cbTempVMIDs.Items.Clear();

            cbTempVMIDs.Items.Add(new ComboBoxItem() { Content = "DISABLED", Tag = 0 });

            ComboBoxItem[] li = itemList.ToArray();

            foreach (ComboBoxItem c in li)
            {
                cbTempVMIDs.Items.Add(c);
            }

            cbTempVMIDs.SelectedIndex = 0;
        }

        public void FaultControl()
        {
            Faulted = true;
        }

        public void ClearControl()
        {
            Faulted = false;

            rectTemp.Stroke = Brushes.Lime;
        }

        public void ResetControl()
        {
            Faulted = false;

            rectTemp.Stroke = Brushes.Black;
        }

        /// <summary>
        /// Meant to be called repeatedly with an alternating flag to blink the border yellow and
        /// black. It has no effect unless FaultControl was called.
        /// </summary>
        public void CheckFault(bool flash)
        {
            if (Faulted)
            {
                if (flash)
                    rectTemp.Stroke = Brushes.Yellow;
                else
                    rectTemp.Stroke = Brushes.Black;
            }
        }

        public void SetTempsAndDelay(int warnTemp, int critTemp, int delay)
        {
            WarningTemperature = warnTemp;
            CriticalTemperature = critTemp;
            AlertDelay = delay;

            UpdateUI();
        }

        /// <summary>
        /// Tag.Equals(ID) only matches a boxed int. With no match, the selection and MachineID are
        /// left unchanged; with duplicates, the last match wins.
        /// </summary>
        public void SetMachineID(int ID)
        {
            foreach (ComboBoxItem item in cbTempVMIDs.Items)
            {
                if (item.Tag.Equals(ID))
                {
                    cbTempVMIDs.SelectedIndex = cbTempVMIDs.Items.IndexOf(item);
                    MachineID = ID;
                }
            }
        }

        /// <summary>
        /// Feed raw tenths, for example 725 displays "72.5°F".
        /// </summary>
        public void SetTemperature(int temp)
        {
            CurrentTemperature = temp;
            UpdateUI();
        }

        /// <summary>
        /// Readings above 999 are capped at "99.9°F". For 725 the result is 72 and 5, giving
        /// "72.5°F".
        /// </summary>
        private string FormatTemperature(int val)
        {
            string result = "";
            if (val > 999)
                result = "99.9°F";
            else
                result = String.Format(String.Format("{0}.{1}°F", val / 10, Math.Abs(val % 10)));

            return result;
        }

        /// <summary>
        /// Fires even if the selection did not change. Choosing a machine sets thresholds to 0, and
        /// "DISABLED" sets them to OFF. Both reset the delay.
        /// </summary>
        private void cbTempVMIDs_DropDownClosed(object sender, EventArgs e)
        {
            ComboBoxItem item = cbTempVMIDs.SelectedItem as ComboBoxItem;
            MachineID = (int)item.Tag;

            ClearControl();

            if (cbTempVMIDs.SelectedIndex > 0)
                SetTempsAndDelay(0, 0, 0);
            else
                SetTempsAndDelay(BAD_SENSOR, BAD_SENSOR, 0);

            if (IndexChanged != null)
                IndexChanged(this, EventArgs.Empty);
        }

        private void btnWarnTempAdd_Click(object sender, RoutedEventArgs e)
        {
            // Pressing + at 990 (99°F) turns warning OFF. The check below then also turns critical
            // OFF.
            if (WarningTemperature < 990)
            {
                WarningTemperature += 10;
            }
            else
            {
                WarningTemperature = BAD_SENSOR;
            }

            if (WarningTemperature > CriticalTemperature)
            {
                CriticalTemperature = WarningTemperature;
            }

            ClearControl();
            UpdateUI();
            ValueUpdated();
        }

        private void btnWarnTempSubtract_Click(object sender, RoutedEventArgs e)
        {
            // Steps down from OFF to 1000 first, so the next press gives 990.
            if (WarningTemperature > 1000)
                WarningTemperature = 1000;

            if (WarningTemperature > -100)
            {
                WarningTemperature -= 10;
            }
            else
            {
                WarningTemperature = -100;
            }

            ClearControl();
            UpdateUI();
            ValueUpdated();
        }

        private void btnCritTempAdd_Click(object sender, RoutedEventArgs e)
        {
            // Raising critical never moves warning; only the warning + and critical - buttons keep
            // warning at or below critical.
            if (CriticalTemperature < 990)
            {
                CriticalTemperature += 10;
            }
            else
            {
                CriticalTemperature = BAD_SENSOR;
            }

            ClearControl();
            UpdateUI();
            ValueUpdated();
        }

        private void btnCritTempSubtract_Click(object sender, RoutedEventArgs e)
        {
            if (CriticalTemperature > 1000)
                CriticalTemperature = 1000;

            if (CriticalTemperature > -100)
            {
                CriticalTemperature -= 10;
            }
            else
            {
                CriticalTemperature = -100;
            }

            // Keeps warning at or below critical after lowering, for example critical 300 and
            // warning 310 give warning 300.
            if (CriticalTemperature < WarningTemperature)
            {
                WarningTemperature = CriticalTemperature;
            }

            ClearControl();
            UpdateUI();
            ValueUpdated();
        }

        private void btnAlertDelayAdd_Click(object sender, RoutedEventArgs e)
        {
            if (AlertDelay < 99)
            {
                AlertDelay += 1;
            }
            else
            {
                AlertDelay = 99;
            }

            ClearControl();
            UpdateUI();
            ValueUpdated();
        }

        private void btnAlertDelaySubtract_Click(object sender, RoutedEventArgs e)
        {
            if (AlertDelay > 0)
            {
                AlertDelay -= 1;
            }
            else
            {
                AlertDelay = 0;
            }

            ClearControl();
            UpdateUI();
            ValueUpdated();
        }
    }
}
