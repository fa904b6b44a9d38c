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
        /// Sentinel threshold value, shown as "OFF". A reading of null means no valid value.
        /// Readings are in degrees F as the sensor board reports them; thresholds in whole degrees F.
        /// </summary>
        private const int BAD_SENSOR = 65535;
        private string _formattedTemperature;

        /// <summary>
        /// Raised after an area is picked from the drop-down, once AreaId and the reset
        /// thresholds are already set.
        /// </summary>
        public event EventHandler<EventArgs> IndexChanged;
        /// <summary>
        /// Raised after every +/- press, once the property has changed and the display has been
        /// refreshed.
        /// </summary>
        public event EventHandler<EventArgs> ValueChanged;
        public int AreaId { get; private set; }
        public int TemperatureSensorID { get; private set; }
        public Guid ControlID { get; private set; }
        public decimal? CurrentTemperature { get; private set; }
        public int WarningTemperature { get; private set; }
        public int ShutdownTemperature { get; private set; }
        public int WarningDuration { get; private set; }
        public List<ComboBoxItem> itemList { get; set; }
        public bool Faulted { get; private set; }

        /// <summary>
        /// curTemp is in degrees F, or null. Thresholds and delay start at 0 until
        /// SetTempsAndDelay is called.
        /// </summary>
        public TemperatureConfig(int tempID, decimal? curTemp, int areaId, Guid ID)
        {
            InitializeComponent();

            AreaId = areaId;
            ControlID = ID;
            Faulted = false;

            TemperatureSensorID = tempID;
            CurrentTemperature = curTemp;
            
            tbTempID.Text = "Sensor #" + TemperatureSensorID.ToString();

            if (ShutdownTemperature != BAD_SENSOR)
            {
                if (ShutdownTemperature > 99)
                    ShutdownTemperature = 99;
                if (WarningTemperature > ShutdownTemperature)
                    WarningTemperature = ShutdownTemperature;
            }

            itemList = new List<ComboBoxItem>();

            UpdateUI();
        }

        /// <summary>
        /// Redraws all text from the properties. Tenths are shown only for the current reading;
        /// thresholds are whole degrees, for example 85 shows "85°F".
        /// </summary>
        public void UpdateUI()
        {
            if (WarningDuration > 99)
                WarningDuration = 99;

            if (CurrentTemperature == null)
            {
                tbCurrentTemp.Text = "--.-°F";
                tbCurrentTemp.Foreground = Brushes.LightGray;
            }
            else
            {
                tbCurrentTemp.Text = FormatTemperature(CurrentTemperature.Value);
                // Critical is tested before warning, so red wins when both thresholds are reached.
                // A reading below an "OFF" (65535) threshold never triggers that colour.
                if (CurrentTemperature >= ShutdownTemperature)
                    tbCurrentTemp.Foreground = Brushes.Red;
                else if (CurrentTemperature >= WarningTemperature)
                    tbCurrentTemp.Foreground = Brushes.Yellow;
                else
                    tbCurrentTemp.Foreground = Brushes.LightGreen;
            }

            if (WarningTemperature < BAD_SENSOR)
            {
                tbWarnTemp.Text = WarningTemperature.ToString() + "°F";
            }
            else
            {
                tbWarnTemp.Text = "OFF";
            }

            if (ShutdownTemperature < BAD_SENSOR)
            {
                tbCritTemp.Text = ShutdownTemperature.ToString() + "°F";
            }
            else
            {
                tbCritTemp.Text = "OFF";
            }

            if (WarningDuration > 0)
            {
                tbAlertDelay.Text = WarningDuration.ToString();
            }
            else
            {
                // Negative delays are shown as "0" without changing WarningDuration.
                tbAlertDelay.Text = "0";
            }
        }

        private void ValueUpdated()
        {
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Index 0 is always the "DISABLED" entry with Tag 0. Fill itemList first; SetAreaId and
        /// the drop-down handler read each Tag as an int, boxed or as its string.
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
            ShutdownTemperature = critTemp;
            WarningDuration = delay;

            UpdateUI();
        }

        /// <summary>
        /// With no match, the selection and AreaId are left unchanged; with duplicates, the last
        /// match wins.
        /// </summary>
        public void SetAreaId(int ID)
        {
            foreach (ComboBoxItem item in cbTempVMIDs.Items)
            {
                if (Convert.ToInt32(item.Tag) == ID)
                {
                    cbTempVMIDs.SelectedIndex = cbTempVMIDs.Items.IndexOf(item);
                    AreaId = ID;
                }
            }
        }

        /// <summary>
        /// Degrees F, for example 72.5 displays "72.5°F".
        /// </summary>
        public void SetTemperature(decimal temp)
        {
            CurrentTemperature = temp;
            UpdateUI();
        }

        /// <summary>
        /// Readings above 99.9 are capped at "99.9°F". 72.5 gives "72.5°F".
        /// </summary>
        private string FormatTemperature(decimal val)
        {
            string result = "";
            if (val > 99.9M)
                result = "99.9°F";
            else
                result = String.Format("{0:0.0}°F", val);

            return result;
        }

        /// <summary>
        /// Fires even if the selection did not change. Choosing an area sets thresholds to 0, and
        /// "DISABLED" sets them to OFF. Both reset the delay.
        /// </summary>
        private void cbTempVMIDs_DropDownClosed(object sender, EventArgs e)
        {
            ComboBoxItem item = cbTempVMIDs.SelectedItem as ComboBoxItem;
            AreaId = Convert.ToInt32(item.Tag);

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
            // Pressing + at 99°F turns warning OFF. The check below then also turns critical
            // OFF.
            if (WarningTemperature < 99)
            {
                WarningTemperature += 1;
            }
            else
            {
                WarningTemperature = BAD_SENSOR;
            }

            if (WarningTemperature > ShutdownTemperature)
            {
                ShutdownTemperature = WarningTemperature;
            }

            ClearControl();
            UpdateUI();
            ValueUpdated();
        }

        private void btnWarnTempSubtract_Click(object sender, RoutedEventArgs e)
        {
            // Steps down from OFF to 100 first, so the next press gives 99.
            if (WarningTemperature > 100)
                WarningTemperature = 100;

            if (WarningTemperature > -10)
            {
                WarningTemperature -= 1;
            }
            else
            {
                WarningTemperature = -10;
            }

            ClearControl();
            UpdateUI();
            ValueUpdated();
        }

        private void btnCritTempAdd_Click(object sender, RoutedEventArgs e)
        {
            // Raising critical never moves warning; only the warning + and critical - buttons keep
            // warning at or below critical.
            if (ShutdownTemperature < 99)
            {
                ShutdownTemperature += 1;
            }
            else
            {
                ShutdownTemperature = BAD_SENSOR;
            }

            ClearControl();
            UpdateUI();
            ValueUpdated();
        }

        private void btnCritTempSubtract_Click(object sender, RoutedEventArgs e)
        {
            if (ShutdownTemperature > 100)
                ShutdownTemperature = 100;

            if (ShutdownTemperature > -10)
            {
                ShutdownTemperature -= 1;
            }
            else
            {
                ShutdownTemperature = -10;
            }

            // Keeps warning at or below critical after lowering, for example critical 30 and
            // warning 31 give warning 30.
            if (ShutdownTemperature < WarningTemperature)
            {
                WarningTemperature = ShutdownTemperature;
            }

            ClearControl();
            UpdateUI();
            ValueUpdated();
        }

        private void btnAlertDelayAdd_Click(object sender, RoutedEventArgs e)
        {
            if (WarningDuration < 99)
            {
                WarningDuration += 1;
            }
            else
            {
                WarningDuration = 99;
            }

            ClearControl();
            UpdateUI();
            ValueUpdated();
        }

        private void btnAlertDelaySubtract_Click(object sender, RoutedEventArgs e)
        {
            if (WarningDuration > 0)
            {
                WarningDuration -= 1;
            }
            else
            {
                WarningDuration = 0;
            }

            ClearControl();
            UpdateUI();
            ValueUpdated();
        }
    }
}
