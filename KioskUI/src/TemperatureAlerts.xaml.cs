/*
 * Shows one TemperatureConfig row per current sensor reading from the main window's sensor board,
 * so an operator can edit each sensor's warning and shutdown temperatures, warning delay and area.
 * UpdateUI rebuilds the rows from the database's areas, the live readings and the stored settings.
 * A one-second timer, run only between EnableTimer and DisableTimer, refreshes the temperature
 * shown on each row. Saving goes through a reusable confirmation window, and acceptance runs
 * SaveChanges, which writes one settings row per control and then has the board reset sensors and
 * reload settings. The navigation buttons raise changeScreen with the requested operation.
 */
using NLog;
using SearchResultControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace KioskUI
{
    public partial class TemperatureAlerts : Window
    {
        private static Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private MainWindow winMain;
        private SaveTempsConfirmation saveConfirmation;

        public event EventHandler<WindowOperationArgs> changeScreen;

        public List<ComboBoxItem> areaList = new List<ComboBoxItem>();
        public DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Flips on every timer tick.
        /// </summary>
        public bool FlashState = false;

        public TemperatureAlerts(MainWindow win)
        {
            this.InitializeComponent();
            this.winMain = win;

            // Ticks once a second, but the timer stays idle until EnableTimer starts it.
            this.timer.Interval = new TimeSpan(0, 0, 1);
            this.timer.Tick += new EventHandler(this.Timer_Tick);

            // Built once and then shown and hidden on demand, so its event handlers are wired only
            // here.
            this.saveConfirmation = new SaveTempsConfirmation();
            this.saveConfirmation.Accepted += new EventHandler<EventArgs>(this.SaveConfirmation_Accepted);
            this.saveConfirmation.Canceled += new EventHandler<EventArgs>(this.SaveConfirmation_Canceled);
            this.saveConfirmation.StateChanged += new EventHandler(this.SaveConfirmation_StateChanged);

            // Builds the rows at construction, so the window already has content before it is
            // first shown.
            this.UpdateUI();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (FlashState)
                FlashState = false;
            else
                FlashState = true;

            // Fetches the readings once per tick, then matches them to each row by sensor ID.
            List<TemperatureReading> lstTemperatures = this.winMain.sensorBoard.GetTemperatures();

            foreach(object child in this.spTempAlerts.Children)
            {
                // An exact type match, so the spacer controls that sit between rows are skipped.
                if(child.GetType() == typeof(TemperatureConfig))
                {
                    TemperatureConfig ctrl = child as TemperatureConfig;

                    // A missing reading falls back to 0, as does a sensor ID that no reading
                    // carries at all.
                    ctrl.SetTemperature(lstTemperatures.Where(a => a.SensorId == ctrl.TemperatureSensorID).FirstOrDefault()?.Temperature ?? 0);
                }
            }
        }

        public void EnableTimer() { this.timer.Start(); }
        public void DisableTimer() { this.timer.Stop(); }

        public void UpdateUI()
        {
            try
            {
                using (var context = new DBDataLayerV2.EvtaVanDBContextV2())
                {
                    TemperatureConfig tempConfig;
                    Boolean isFirst = true;
                    // Clearing first keeps repeated calls from stacking duplicate rows.
                    this.spTempAlerts.Children.Clear();

                    // The area Id is kept as a string in Tag, next to the area name shown as
                    // content.
                    List<ComboBoxItem> lstAreas = context.Areas.Select(a => new ComboBoxItem { Content = a.Name, Tag = a.Id.ToString() }).ToList();

                    List<TemperatureReading> lstTemperatures = this.winMain.sensorBoard.GetTemperatures();
                    List<DBDataLayerV2.tblTemperature_Temperature> lstTempSettings = this.winMain.sensorBoard.GetTemperatureSettings();

                    // Rows come only from current readings, so a sensor with stored settings but
                    // no reading gets no row.
                    foreach (TemperatureReading temperature in lstTemperatures)
                    {
                        tempConfig = new SearchResultControl.TemperatureConfig(temperature.SensorId, temperature.Temperature, temperature.AreaId, Guid.NewGuid());

                        tempConfig.itemList.Clear();

                        // Each control gets its own ComboBoxItem copies, because a WPF element can
                        // belong to only one parent.
                        foreach (ComboBoxItem item in lstAreas)
                        {
                            tempConfig.itemList.Add(new ComboBoxItem { Content = item.Content, Tag = item.Tag});
                        }

                        tempConfig.InitComboBox();

                        DBDataLayerV2.tblTemperature_Temperature temperatureSetting = lstTempSettings.Where(x => x.TempSensorID == temperature.SensorId).FirstOrDefault();

                        if (temperatureSetting != null)
                        {
                            tempConfig.SetTempsAndDelay(temperatureSetting.WarningTemperature, temperatureSetting.ShutdownTemperature, temperatureSetting.WarningDuration);
                            // A stored area replaces the area the reading passed to the
                            // constructor.
                            tempConfig.SetAreaId(temperatureSetting.AreaId);
                        }
                        else
                        {
                            // With no stored setting, thresholds and delay start at zero and the
                            // area stays as the reading gave it.
                            tempConfig.SetTempsAndDelay(0, 0, 0);
                        }

                        // Puts a spacer before every row but the first, so three readings give
                        // row, spacer, row, spacer, row.
                        if (isFirst)
                        {
                            this.spTempAlerts.Children.Add(tempConfig);
                            isFirst = false;
                        }
                        else
                        {
                            this.spTempAlerts.Children.Add(new TemperatureConfigSpacer());
                            this.spTempAlerts.Children.Add(tempConfig);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure is logged and swallowed, and rows added before the failure stay on
                // screen.
                logger.Error(ex, "Error: Retrieving Temperatures fault");
            }
        }

        private void btnSaveChanges_Click(object sender, RoutedEventArgs e)
        {
            this.saveConfirmation.Show();
            // Topmost is set after Show so the confirmation stays above this window.
            this.saveConfirmation.Topmost = true;
        }

        private void SaveConfirmation_Accepted(object sender, EventArgs e)
        {
            this.saveConfirmation.Topmost = false;
            // Hidden rather than closed, so the same instance can be shown again on the next save.
            this.saveConfirmation.Hide();
            this.SaveChanges();
        }

        private void SaveConfirmation_Canceled(object sender, EventArgs e)
        {
            this.saveConfirmation.Topmost = false;
            this.saveConfirmation.Hide();
        }

        /// <summary>
        /// Forces the window back to maximized whenever its state changes, for example if it gets
        /// minimized.
        /// </summary>
        private void SaveConfirmation_StateChanged(object sender, EventArgs e)
        {
            (sender as SaveTempsConfirmation).WindowState = WindowState.Maximized;
        }

        private void SaveChanges()
        {
            // No exception handling here, so a database failure propagates out of the Accepted
            // handler.
            using (var context = new DBDataLayerV2.EvtaVanDBContextV2())
            {
                List<TemperatureReading> lstTemperatures = this.winMain.sensorBoard.GetTemperatures();

                foreach(object child in this.spTempAlerts.Children)
                {
                    if(child.GetType() == typeof(TemperatureConfig))
                    {
                        TemperatureConfig tempControl = child as TemperatureConfig;

                        tempControl.ResetControl();

                        // Updates the sensor's existing settings row if one exists; otherwise a
                        // new row is added below.
                        DBDataLayerV2.tblTemperature_Temperature tempInfo = context.tblTemperatures.Where(ts => ts.TempSensorID == tempControl.TemperatureSensorID).FirstOrDefault();

                        if (tempInfo == null)
                        {
                            // Only new rows get this offset; existing rows keep whatever offset
                            // they already hold.
                            tempInfo = new DBDataLayerV2.tblTemperature_Temperature()
                            {
                                TempSensorID = tempControl.TemperatureSensorID,
                                TemperatureOffset = -7.0M,
                            };

                            context.tblTemperatures.Add(tempInfo);
                        }

                        // Enabled only when the sensor appears in the readings fetched at the
                        // start of this save.
                        tempInfo.TemperatureControlEnabled = lstTemperatures.Where(x => x.SensorId == tempControl.TemperatureSensorID).FirstOrDefault() == null ? false : true;
                        tempInfo.AreaId = tempControl.AreaId;
                        tempInfo.WarningTemperature = tempControl.WarningTemperature;
                        tempInfo.ShutdownTemperature = tempControl.ShutdownTemperature;
                        tempInfo.WarningDuration = tempControl.WarningDuration;

                        // Commits per control, so if a later sensor fails, the sensors before it
                        // are already saved.
                        context.SaveChanges();

                        // The sensor is reset only after its own row has been committed.
                        this.winMain.sensorBoard.ResetTemperatureSensor(tempInfo.TempSensorID);
                    }
                }

                // Runs once, after every row has been written.
                this.winMain.sensorBoard.UpdateTemperatureSettings();
            }
        }

        private void gotoScreen(WindowOperationArgs args)
        {
            // The event is raised only when something has subscribed to it.
            if (changeScreen != null)
                changeScreen(this, args);
        }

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
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.OPERATOR_DASHBOARD));
        }
    }
}
