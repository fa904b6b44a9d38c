/*
 * Edits a warning and a critical threshold for one named item, storing each as an int at ten times
 * the shown value and displaying it divided by ten. The constructor clamps both values to
 * -100..990 and caps warning at critical. The four step buttons move a value by 10 and then call
 * UpdateUI, which re-applies the warning cap, redraws both numbers and raises ValueChanged. The
 * enable button toggles Enabled, hides or shows the step buttons, and also goes through UpdateUI.
 * The constructor raises no ValueChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SearchResultControl
{
    /// <summary>
    /// Interaction logic for TemperatureSetup.xaml
    /// </summary>
    public partial class TemperatureSetup : UserControl
    {
        public event EventHandler<EventArgs> ValueChanged;

        public int RecordID { get; private set; }
        public string MachineName { get; private set; }
        public int WarningTemp { get; private set; }
        public int CriticalTemp { get; private set; }
        public bool Enabled { get; private set; }

        /// <summary>
        /// Brush pairs for the enable button: the OFF pair is used when disabled, the ON pair when
        /// enabled.
        /// </summary>
        private SolidColorBrush buttonOFF = Brushes.Gray;
        private SolidColorBrush buttonFGOFF = Brushes.Black;
        private SolidColorBrush buttonON = new SolidColorBrush(Color.FromArgb(255, 0, 188, 212));
        private SolidColorBrush buttonFGON = Brushes.White;

        public TemperatureSetup(int recID, string name, int warnTemp, int critTemp, bool enable)
        {
            InitializeComponent();

            RecordID = recID;
            WarningTemp = warnTemp;
            CriticalTemp = critTemp;
            Enabled = enable;

            // Both values are clamped before the warning cap below, so the cap compares clamped
            // values; for example, warning 1200 and critical 1500 both become 990.
            if (CriticalTemp > 990)
                CriticalTemp = 990;
            else if (CriticalTemp < -100)
                CriticalTemp = -100;

            if (WarningTemp > 990)
                WarningTemp = 990;
            else if (WarningTemp < -100)
                WarningTemp = -100;

            if (WarningTemp > CriticalTemp)
                WarningTemp = CriticalTemp;

            // Integer division truncates toward zero, so a stored 855 shows as 85 and -15 shows as
            // -1.
            tbCriticalTemp.Text = (CriticalTemp / 10).ToString();
            tbVirtualMachine.Text = name;
            tbWarningTemp.Text = (WarningTemp / 10).ToString();

            // The step buttons are hidden rather than collapsed, so they keep their layout space
            // while disabled.
            if (Enabled)
            {
                btnAddCritical.Visibility = Visibility.Visible;
                btnSubtractCritical.Visibility = Visibility.Visible;
                btnAddWarning.Visibility = Visibility.Visible;
                btnSubtractWarning.Visibility = Visibility.Visible;

                {
                    btnEnable.Content = "ENABLED";
                    btnEnable.Foreground = buttonFGON;
                    btnEnable.Background = buttonON;
                }
            }
            else
            {
                btnAddCritical.Visibility = Visibility.Hidden;
                btnSubtractCritical.Visibility = Visibility.Hidden;
                btnAddWarning.Visibility = Visibility.Hidden;
                btnSubtractWarning.Visibility = Visibility.Hidden;

                {
                    btnEnable.Content = "DISABLED";
                    btnEnable.Foreground = buttonFGOFF;
                    btnEnable.Background = buttonOFF;
                }
            }
        }

        /// <summary>
        /// Any step that pushes warning above critical is undone here: with both at 500, raising
        /// warning gives 510, which is pulled back to 500. Lowering critical below warning drags
        /// warning down with it. Every call raises ValueChanged, including calls from the enable
        /// toggle.
        /// </summary>
        public void UpdateUI()
        {
            if(WarningTemp > CriticalTemp)
            {
                WarningTemp = CriticalTemp;
            }

            int ct = CriticalTemp / 10;
            tbCriticalTemp.Text = ct.ToString();

            ct = WarningTemp / 10;
            tbWarningTemp.Text = ct.ToString();

            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        private void btnAddWarning_Click(object sender, RoutedEventArgs e)
        {
            // The guard is checked before adding, so a value already at 990 is left as it is.
            if (WarningTemp < 990)
            {
                WarningTemp += 10;
            }

            UpdateUI();
        }

        private void btnSubtractWarning_Click(object sender, RoutedEventArgs e)
        {
            if (WarningTemp > -100)
            {
                WarningTemp -= 10;
            }

            UpdateUI();
        }

        /// <summary>
        /// Raising critical never moves warning, so the two can move apart upward.
        /// </summary>
        private void btnAddCritical_Click(object sender, RoutedEventArgs e)
        {
            if (CriticalTemp < 990)
            {
                CriticalTemp += 10;
            }

            UpdateUI();

        }

        private void btnSubtractCritical_Click(object sender, RoutedEventArgs e)
        {
            if (CriticalTemp > -100)
            {
                CriticalTemp -= 10;
            }

            UpdateUI();
        }

        /// <summary>
        /// Toggling changes only Enabled and the button looks, not the stored thresholds, and it
        /// still raises ValueChanged through UpdateUI.
        /// </summary>
        private void btnEnable_Click(object sender, RoutedEventArgs e)
        {
            if (Enabled)
            {
                Enabled = false;

                btnAddCritical.Visibility = Visibility.Hidden;
                btnSubtractCritical.Visibility = Visibility.Hidden;
                btnAddWarning.Visibility= Visibility.Hidden;
                btnSubtractWarning.Visibility = Visibility.Hidden;

                {
                    btnEnable.Content = "DISABLED";
                    btnEnable.Foreground = buttonFGOFF;
                    btnEnable.Background = buttonOFF;
                }
            }
            else
            {
                Enabled = true;

                btnAddCritical.Visibility = Visibility.Visible;
                btnSubtractCritical.Visibility = Visibility.Visible;
                btnAddWarning.Visibility = Visibility.Visible;
                btnSubtractWarning.Visibility = Visibility.Visible;

                {
                    btnEnable.Content = "ENABLED";
                    btnEnable.Foreground = buttonFGON;
                    btnEnable.Background = buttonON;
                }
            }
            UpdateUI();
        }
    }
}
