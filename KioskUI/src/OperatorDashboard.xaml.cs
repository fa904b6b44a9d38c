/*
 * Operator dashboard window. A two-second timer redraws the date and time, an alerts header
 * trimmed to fit its width, one temperature tile per sensor reported by the main window's sensor
 * board, and alert cards built from counts of ERROR and WARN log rows in the database. Dismissing
 * a critical or warning card sets a flag that hides that card on later redraws, until
 * ResetDismissed or the view handler clears it. The navigation buttons and the view handler raise
 * changeScreen with the requested operation and then stop the timer. The owner must therefore call
 * EnableTimer again when the dashboard is shown.
 */
using DBDataLayerV2;
using SearchResultControl;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for OperatorDashboard.xaml
    /// </summary>
    public partial class OperatorDashboard : Window
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The constructor sets this to tick every two seconds, but it does not run until
        /// EnableTimer starts it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
        public event EventHandler<WindowOperationArgs> changeScreen;
        /// <summary>
        /// While set, these flags keep the critical or warning card off the panel. Both
        /// ResetDismissed and Alert_View clear them.
        /// </summary>
        private bool CriticalDismissed = false;
        private bool WarningDismissed = false;
        /// <summary>
        /// These counts are set by the latest UpdateUI and read by Alert_View to pick the log
        /// filter, so they reflect the last redraw rather than the current database.
        /// </summary>
        private int AlertCount = 0;
        private int warningCount = 0;
        private MainWindow winMain = null;
        public OperatorDashboard(MainWindow win)
        {
            InitializeComponent();
            timer.Interval = new TimeSpan(0, 0, 2);
            timer.Tick += new EventHandler(TimerDone);
            winMain = win;
            CriticalDismissed = false;
            WarningDismissed = false;
            // winMain is dereferenced here, so the constructor needs a non-null main window.
            lblReleaseVersion.Content = winMain.ReleaseBuildDate;
        }

        public void ResetDismissed()
        {
            CriticalDismissed = false;
            WarningDismissed = false;
        }
        public void EnableTimer()
        {
            timer.Start();
        }

        public void DisableTimer()
        {
            timer.Stop();
        }

        /// <summary>
        /// Each tick runs a full redraw, which opens a new database context.
        /// </summary>
        private void TimerDone(object sender, EventArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// Measures the rendered width of the block's current text with its own font settings and
        /// the thread culture. If Width was never set it is NaN, the comparison is false, and the
        /// text is never treated as too long.
        /// </summary>
        private bool TextTooLong(TextBlock tb)
        {            
            Typeface typeface = new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch);
            FormattedText ft = new FormattedText(tb.Text, Thread.CurrentThread.CurrentCulture, tb.FlowDirection, typeface, tb.FontSize, tb.Foreground);
            return ft.Width > tb.Width;
        }

        public void UpdateUI()
        {
            tbDateTime.Text = DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToShortTimeString();
            string fullHeader = "Alerts for " + winMain.KioskName + " - " + winMain.KioskLocation;
            tbAlertsHeader.Text = "";

            // Grows the header one character at a time until it overflows. It then drops the last
            // six characters and appends the six-character " . . .", so a header that overflows at
            // 31 characters keeps 25 and ends at 31 again.
            foreach (char ch in fullHeader.ToCharArray())
            {
                tbAlertsHeader.Text += ch.ToString();
                if (TextTooLong(tbAlertsHeader))
                {
                    tbAlertsHeader.Text = tbAlertsHeader.Text.Substring(0, tbAlertsHeader.Text.Length - 6) + " . . .";
                    break;
                }
            }


            // Both panels are rebuilt from scratch on every call, and the handlers attached to the
            // previous views are discarded with those controls.
            spAlerts.Children.Clear();
            spTemperatures.Children.Clear();
            // A new context is created per redraw and disposed when this block ends.
            using (var db = new EvtaVanDBContextV2())
            {
                //Update temperatures
                foreach (var temperature in winMain.sensorBoard.GetTemperatures())
                {


                    // Looks up this sensor's configuration row, which is null when the sensor has
                    // no row.
                    var info = db.tblTemperatures.Where(ts => ts.TempSensorID == temperature.SensorId).FirstOrDefault();

                    TemperatureView tempView;

                    // A row whose warning and shutdown temperatures are both 0 is handled the same
                    // as a missing row, so the sensor shows as unassigned.
                    if (info != null && (info.WarningTemperature != 0 || info.ShutdownTemperature != 0))
                    {

                        // The label packs the sensor id, the warning temperature, the duration and
                        // the shutdown temperature into one line. For example, sensor 3 with warning
                        // 40, duration 10 and shutdown 50 gives "T3:W40F:WD10M:S50F".
                        string TempName = String.Format("T{0}:W{1}F:WD{2}M:S{3}F", temperature.SensorId, info.WarningTemperature, info.WarningDuration, info.ShutdownTemperature);

                        tempView = new TemperatureView(info.AreaId, TempName, (decimal)temperature.Temperature, temperature.SensorId, info.ShutdownTemperature, info.WarningTemperature);
                        // The reset button appears only while the sensor board reports this sensor
                        // as shut down. Only assigned sensors get the reset handler.
                        tempView.ShowReset(temperature.IsShutdown);
                        tempView.ResetSensor += new EventHandler(TemperatureView_ResetSensor);
                    }
                    else
                    {
                        // An unassigned sensor gets area 0, no thresholds and no reset handler.
                        tempView = new TemperatureView(0, "Not Assigned", (decimal)temperature.Temperature, temperature.SensorId);
                        tempView.ShowReset(false);
                    }

                    spTemperatures.Children.Add(tempView);
                }

                //update the alert list.
                AlertCount = db.tblLogs.Where(x => x.LogLevel == "ERROR").Count();
                warningCount = db.tblLogs.Where(x => x.LogLevel == "WARN").Count();

                // The counts cover every ERROR and WARN row in the log table, so a dismissed card
                // returns once the flags are cleared if those rows still exist.
                AlertItem alert;

                if (AlertCount > 0 && !CriticalDismissed)
                {
                    alert = new AlertItem();
                    alert.SetAlert(new AlertInfo(AlertCount, AlertInfo.AlertType.CRITICAL));
                    alert.Dismissed += new EventHandler<EventArgs>(Alert_Dismissed);
                    alert.View += new EventHandler<EventArgs>(Alert_View);
                    spAlerts.Children.Add(alert);
                }

                if (warningCount > 0 && !WarningDismissed)
                {
                    // This repeats the critical-card test, so the spacer goes only between two
                    // cards, never above a lone warning card.
                    if (AlertCount > 0 && !CriticalDismissed) //add alert spacer only if another has been added - don't add at top.
                    {
                        AlertSpacer spacer = new AlertSpacer();
                        spAlerts.Children.Add(spacer);
                    }
                    alert = new AlertItem();
                    alert.SetAlert(new AlertInfo(warningCount, AlertInfo.AlertType.WARNING));
                    alert.Dismissed += new EventHandler<EventArgs>(Alert_Dismissed);
                    alert.View += new EventHandler<EventArgs>(Alert_View);
                    spAlerts.Children.Add(alert);
                }

                // The normal card also appears when every present card was dismissed. For example,
                // with 3 errors dismissed and 0 warnings the panel is empty, so a normal card with
                // count 0 is shown.
                if ((warningCount == 0 && AlertCount == 0) || spAlerts.Children.Count == 0)
                {
                    alert = new AlertItem();
                    alert.SetAlert(new AlertInfo(0, AlertInfo.AlertType.NORMAL));
                    alert.Dismissed += new EventHandler<EventArgs>(Alert_Dismissed);
                    alert.View += new EventHandler<EventArgs>(Alert_View);
                    spAlerts.Children.Add(alert);
                }
            }

        }

        /// <summary>
        /// Clears the shutdown state of the sensor tied to the pressed tile on the sensor board and
        /// logs the manual reset. Only assigned sensors are wired to this handler.
        /// </summary>
        private void TemperatureView_ResetSensor(object sender, EventArgs e)
        {
            TemperatureView tv = sender as TemperatureView;
            winMain.sensorBoard.ResetTemperatureSensor(tv.TempSensorID);
            logger.Info("Temperature Sensor #{0} machine shutdown was reset manually by user", tv.TempSensorID);
        }

       /// <summary>
       /// Picks the log filter with the same count and flag tests used to build the cards, so it
       /// opens on errors whenever the critical card is showing, whichever card's view was pressed.
       /// It then drops Topmost so the next screen can come forward, clears both flags and
       /// navigates.
       /// </summary>
       private void Alert_View(object sender, EventArgs e)
        {
            if (AlertCount > 0 && !CriticalDismissed)
            {
                winMain.debuggerViewWindow.PresetFilter(DebuggerView.SortType.ERROR, DebuggerView.SortDirection.DESCENDING);
            }
            else if (warningCount > 0 && !WarningDismissed)
            {
                winMain.debuggerViewWindow.PresetFilter(DebuggerView.SortType.WARN, DebuggerView.SortDirection.DESCENDING);
            }
            else
            {
                winMain.debuggerViewWindow.PresetFilter(DebuggerView.SortType.TIME, DebuggerView.SortDirection.DESCENDING);
            }

            this.Topmost = false;
            CriticalDismissed = false;
            WarningDismissed = false;
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.DEBUGGER_VIEW));
        }

        /// <summary>
        /// Only critical and warning cards set a flag, so dismissing the normal card changes
        /// nothing. The redraw happens at once instead of waiting for the next tick.
        /// </summary>
        private void Alert_Dismissed(object sender, EventArgs e)
        {
            AlertItem tmp = sender as AlertItem;
            if (tmp.AlertInformation.Type == AlertInfo.AlertType.CRITICAL)
            {
                CriticalDismissed = true;
                UpdateUI();
            }
            else if (tmp.AlertInformation.Type == AlertInfo.AlertType.WARNING)
            {
                WarningDismissed = true;
                UpdateUI();
            }
        }


        /// <summary>
        /// The timer stops even when nothing is subscribed to changeScreen.
        /// </summary>
        private void gotoScreen(WindowOperationArgs args)
        {
            if (changeScreen != null)
            {
                changeScreen(this, args);
            }
            DisableTimer();
        }

        /// <summary>
        /// Each button handler maps to exactly one screen operation and stops the timer through
        /// gotoScreen.
        /// </summary>
        private void btnDex_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.DEX_VIRTUAL_MACHINES));
        }

        private void btnManagePlanogram_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.MANAGE_PLANOGRAMS));
        }

        private void btnTempAlerts_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.TEMPERATURE_ALERTS));
        }

        private void btnConfigureKiosk_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.CONFIGURE_KIOSK));
        }

        private void btnRestartKiosk_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.RESTART_KIOSK));
        }

        private void btnDashboard_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.HOME));
        }
    }
}
