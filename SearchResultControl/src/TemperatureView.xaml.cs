/*
 * Shows one sensor's reading for a named item as a colored circle with whole and tenths digits.
 * The constructor stores the values and draws once. SetTemperature, SetMaxTemperature and
 * SetWarningThreshold only store values, so the caller must call UpdateUI afterward to redraw.
 * UpdateUI derives the warning, alarm or disabled flag (at most one is true) from the reading, the
 * thresholds and the BAD_SENSOR sentinel, then colors the circle from those flags. The reset
 * button only raises ResetSensor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;

namespace SearchResultControl
{
    /// <summary>
    /// Interaction logic for TemperatureView.xaml
    /// </summary>
    public partial class TemperatureView : UserControl
    {
        private const int BAD_SENSOR = 65535;

        public event EventHandler ResetSensor;

        public int VirtualMachineID { get; private set; }
        public int TempSensorID { get; private set; }
        public string VirtualMachineName { get; private set; }
        public decimal Temperature { get; private set; }
        public int MaxTemperature { get; private set; }
        public int WarningThreshold { get; private set; }
        public bool InWarning { get; private set; }
        public bool InAlarm { get; private set; }
        public bool Disabled { get; private set; }

        private SolidColorBrush Normal = new SolidColorBrush(Color.FromArgb(255, 51, 204, 0));
        private SolidColorBrush NormalBackground = new SolidColorBrush(Color.FromArgb(255, 52, 120, 158));
        private SolidColorBrush Caution = new SolidColorBrush(Color.FromArgb(255, 255, 204, 51));
        private SolidColorBrush Alert = Brushes.Red;
        private SolidColorBrush Disable = Brushes.Gray;

        /// <summary>
        /// temp is in degrees F, maxTemp and warnTemp in whole degrees F. temp may be BAD_SENSOR,
        /// which shows the view as disabled. Left out, the thresholds are BAD_SENSOR (never reached).
        /// </summary>
        public TemperatureView(int VMID, string name, decimal temp, int tempID, int maxTemp = BAD_SENSOR, int warnTemp = BAD_SENSOR)
        {
            InitializeComponent();

            // The flags set here are recomputed by UpdateUI below, so their initial false values
            // never show.
            VirtualMachineID = VMID;
            VirtualMachineName = name;
            MaxTemperature = maxTemp;
            WarningThreshold = warnTemp;
            SetTemperature(temp);
            TempSensorID = tempID;
            InWarning = false;
            InAlarm = false;
            Disabled = false;

            UpdateUI();
        }

        public void UpdateUI()
        {
            // Names of 42 characters or more are cut to their first 36 characters plus " . . .",
            // so a 50-character name shows 36 characters and the marker.
            if(VirtualMachineName.Length < 42)
            {
                tbMachineID.Text = VirtualMachineName;
            }
            else
            {
                tbMachineID.Text = VirtualMachineName.Substring(0, 36) + " . . .";
            }
            
            tbTempID.Text = "Sensor #" + TempSensorID.ToString();

            // The reading must equal the sentinel exactly to count as no reading, and in that case
            // the full, untruncated name is shown.
            if (Temperature == BAD_SENSOR)
            {
                SetToDisabled();

                tbMachineID.Text = VirtualMachineName;
            }
            else
            {
                // Alarm also needs the warning threshold to be reached. With warning 80, maximum
                // 90 and a reading of 85, the state is warning; at 92 it is alarm. If warning sits
                // above maximum, a reading between them counts as normal. With both thresholds
                // left at BAD_SENSOR, every real reading is normal.
                if (Temperature >= WarningThreshold)
                {
                    if (Temperature >= MaxTemperature)
                        SetToAlarm();
                    else
                        SetToWarning();
                }
                else
                    ClearState();
            }

            // At most one flag is set, so the order of these checks does not change the result.
            if (InWarning)
            {
                epsMainCircle.Stroke = Caution;
                epsMainCircle.Fill = NormalBackground;
            }
            else if (InAlarm)
            {
                epsMainCircle.Stroke = Alert;
                epsMainCircle.Fill = Alert;
            }
            else if (Disabled)
            {
                epsMainCircle.Stroke = Disable;
                epsMainCircle.Fill = Disable;
            }
            else
            {
                epsMainCircle.Stroke = Normal;
                epsMainCircle.Fill = NormalBackground;
            }

            if (Temperature == BAD_SENSOR)
            {
                tbTemperature.Text = "--";
                tbDecimal.Text = ".-";
            }
            else
            {
                // Readings above 99.9 are capped at 99.9. Otherwise 72.5 is split into "72" and
                // ".5".
                if (Temperature > 99.9M)
                {
                    tbTemperature.Text = "99";
                    tbDecimal.Text = ".9";
                }
                else
                {
                    // The cast truncates toward zero, and the tenths digit comes from the integer
                    // part of ten times the reading. So 72.56 shows "72" and ".5", and -3.4 shows
                    // "-3" and ".4".
                    tbTemperature.Text = ((int)Temperature).ToString();
                    tbDecimal.Text = "." + Math.Abs((int)(Temperature * 10) % 10).ToString();
                }
            }
        }

        /// <summary>
        /// Stores the reading without redrawing; UpdateUI must follow for the display and the state
        /// to change.
        /// </summary>
        public void SetTemperature(decimal temp)
        {
            Temperature = temp;
        }

        public void SetMaxTemperature(int newMax)
        {
            MaxTemperature = newMax;
        }

        public void SetWarningThreshold(int newThreshold)
        {
            WarningThreshold = newThreshold;
        }

        /// <summary>
        /// These state setters only change flags, and the next UpdateUI recomputes them from the
        /// reading.
        /// </summary>
        public void SetToWarning()
        {
            InWarning = true;
            InAlarm = false;
            Disabled = false;
        }

        public void SetToAlarm()
        {
            InWarning = false;
            InAlarm = true;
            Disabled = false;
        }

        public void SetToDisabled()
        {
            InWarning = false;
            InAlarm = false;
            Disabled = true;
        }

        public void ClearState()
        {
            InWarning = false;
            InAlarm = false;
            Disabled = false;
        }

        /// <summary>
        /// Hidden keeps the button's layout space, unlike Collapsed.
        /// </summary>
        public void ShowReset(bool enabled)
        {
            if (enabled)
                btnReset.Visibility = Visibility.Visible;
            else
                btnReset.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Only raises the event; the view's own state and display are not changed here.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            if (ResetSensor != null)
                ResetSensor(this, EventArgs.Empty);
        }
    }
}
