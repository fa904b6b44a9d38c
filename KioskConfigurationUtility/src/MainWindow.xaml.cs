/*
 * Drives a two-step kiosk setup on a tab control. On the selections tab the user picks hardware
 * models, service credentials and a kiosk ID, and the first save writes them through the
 * DBDataLayerV2Wrapper and switches to the info tab. Entering that tab creates each chosen device
 * library and shows one HardwareInfoControl per device. The second save writes each control's
 * serial, opens ProcessCompleted and shuts down. Saves run from a one-second DispatcherTimer,
 * coordinated through TimerTime, SaveChanges and ShowConfirmation, and the configured flag keeps
 * the info tab closed until the first save.
 */
using DBLayerV2Utilities.Utilities;
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Talmemex.Devices.Readers.MagStripeReader;
using SeltaDor;

namespace KioskConfigurationUtility
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private DBDataLayerV2Wrapper Access { get; set; }
        private static Logger logger = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Counts timer ticks since it was last reset. Button_Click and the info-tab save reset it
        /// to zero, and it wraps back to zero after 1000.
        /// </summary>
        private int TimerTime = 0;
        private bool SaveChanges = false;
        private bool ShowConfirmation = false;
        /// <summary>
        /// Set by the first save; until then TabControl_SelectionChanged sends the user back to the
        /// selections tab.
        /// </summary>
        private bool configured = false;
        private DispatcherTimer timer = new DispatcherTimer();

        private string SessionMarketID = String.Empty;

        /// <summary>
        /// Financial password read at startup, which the save writes back when the preserve box is
        /// checked.
        /// </summary>
        private string oldFinancialPassword = String.Empty;

        /// <summary>
        /// Hardware combo boxes, walked on both saves and whenever the info tab opens;
        /// servCredBoxes holds the service credential boxes.
        /// </summary>
        private List<ComboBox> hwinfoBoxes = new List<ComboBox>();
        private List<ComboBox> servCredBoxes = new List<ComboBox>();

        public MainWindow()
        {
            this.InitializeComponent();
            this.Topmost = true;

            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            this.tbVersion.Text = string.Format("Build: {0}.{1}.{2}.{3}", ver.Major, ver.Minor, ver.Build, ver.Revision);

            // Ticks every second on the UI thread for the whole life of the window, and does
            // nothing until a save is requested.
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Tick += Timer_Tick;
            timer.Start();

            Access = new DBDataLayerV2Wrapper();

            // MagStripeReader Hardware Info -------------------------------------------------------------
            string hwtype = "MagStripeReader";
            KioskHardware[] hw = new KioskHardware[]
            {
                new KioskHardware(typeof(MagTekMagnePrintScanner), "MagTek MagnePrint Scanner", hwtype, "MagTek", "USB+DLL", "SecurMag", "POS HID")
            };

            this.hwinfoBoxes.Add(this.cmboMagstripe);
            cmboMagstripe.ItemsSource = hw;
            cmboMagstripe.SelectedValuePath = "Model";
            // Selects the entry whose Model equals the stored model. If none matches,
            // SelectedValue reads back null and the first entry is taken, and the same pattern
            // repeats for each hardware box below.
            this.cmboMagstripe.SelectedValue = Access.GetHardwareModel(hwtype);
            if (cmboMagstripe.SelectedValue == null)
            {
                cmboMagstripe.SelectedIndex = 0;
            }

            // BillValidator Hardware Info ---------------------------------------------------------------
            hwtype = "BillValidator";
            hw = new KioskHardware[]
            {
                new KioskHardware(null, "Mei AE2812U5M", hwtype, "MEI", "USB", "AE2812U5M", "MEI Inc. Series 2000 Bill Acceptor")
            };

            this.hwinfoBoxes.Add(this.cmboValidator);
            cmboValidator.ItemsSource = hw;
            cmboValidator.SelectedValuePath = "Model";
            cmboValidator.SelectedValue = Access.GetHardwareModel(hwtype);
            if (cmboValidator.SelectedValue == null)
            {
                cmboValidator.SelectedIndex = 0;
            }

            // DexPort Hardware Info ---------------------------------------------------------------------
            hwtype = "DexPort";
            hw = new KioskHardware[]
            {
                new KioskHardware(null, "VE1015234", hwtype, "VEI", "USB", "VE1015234", "USB Serial Port", "PID_6001+VESB2")
            };

            this.hwinfoBoxes.Add(this.cmboDex);
            cmboDex.ItemsSource = hw;
            cmboDex.SelectedValuePath = "Model";
            cmboDex.SelectedValue = Access.GetHardwareModel(hwtype);
            if (cmboDex.SelectedValue == null)
            {
                cmboDex.SelectedIndex = 0;
            }

            // BarcodeScanner Hardware Info --------------------------------------------------------------
            hwtype = "BarcodeScanner";
            hw = new KioskHardware[]
            {
                new KioskHardware( null, "Motorola CDC USB Device", hwtype, "Motorola", "HID", "Motorola", "Motorola CDC USB Device")
            };

            this.hwinfoBoxes.Add(this.cmboBarcode);
            cmboBarcode.ItemsSource = hw;
            cmboBarcode.SelectedValuePath = "Model";
            cmboBarcode.SelectedValue = Access.GetHardwareModel(hwtype);
            if (cmboBarcode.SelectedValue == null)
            {
                cmboBarcode.SelectedIndex = 0;
            }

            // TemperatureSensorBoard Hardware Info ------------------------------------------------------
            hwtype = "TemperatureSensorBoard";
            hw = new KioskHardware[]
            {
                new KioskHardware(null, "VE1015234", hwtype, "VEI", "USB", "VE1015234", "USB Serial Port", "PID_6001+VESB1"),
                new KioskHardware(null, "Mock Sensor Board", hwtype, "VEI", "", "MockSensorBoard")
            };

            this.hwinfoBoxes.Add(this.cmboTempSense);
            cmboTempSense.ItemsSource = hw;
            cmboTempSense.SelectedValuePath = "Model";
            // Example: a stored model of MockSensorBoard selects the second entry, while a missing
            // or unknown model falls back to the first.
            cmboTempSense.SelectedValue = Access.GetHardwareModel(hwtype);
            if (cmboTempSense.SelectedValue == null)
            {
                cmboTempSense.SelectedIndex = 0;
            }

            // Financial Service Credentials -------------------------------------------------------------
            string kioskServiceName = "Financial_Login";
            KioskCredential[] serviceCreds = new KioskCredential[]
            {
            new KioskCredential("<PRODUCTION_USERNAME>", "<PRODUCTION_PASSWORD>", kioskServiceName, 1, "https://ec.usatech.com:9443/soap/ec2", string.Empty, "USAT Production"),
            new KioskCredential("<TESTING_USERNAME>", "<TESTING_PASSWORD>", kioskServiceName, 1, "https://ec-ecc.usatech.com:9443/soap/ec2", "-----BEGIN CERTIFICATE-----\r\nMIIDojCCAoqgAwIBAgIQepBTtxKxT65DpcZaiQDcvTANBgkqhkiG9w0BAQUFADBRMRMwEQYKCZIm\r\niZPyLGQBGRYDY29tMRcwFQYKCZImiZPyLGQBGRYHdXNhdGVjaDEhMB8GA1UEAxMYVVNBIFRlY2hu\r\nb2xvZ2llcyBSb290IENBMB4XDTA2MDMxNjE2MTkzNloXDTE3MDcxMTE4MTAxNlowUTETMBEGCgmS\r\nJomT8ixkARkWA2NvbTEXMBUGCgmSJomT8ixkARkWB3VzYXRlY2gxITAfBgNVBAMTGFVTQSBUZWNo\r\nbm9sb2dpZXMgUm9vdCBDQTCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBAM1WEv7grG1o\r\njsio0Icxj8CdccJI//yddiNkXlUyiDFpvSdybYZeRfRP59xZFDKoHM4qx969JRTKtUQWEGbyKmQg\r\nnhwt5bgvcRKTvKIFtq/85CMdFZaq3D3hC0J23Hn/oEvenhAlU1FqCIN4w3BnB4tJdt0sH8H3PvUy\r\nTNnou3zksHtVp8ckPpwsxflfgGnL+oFO73GbR75U4oWFeJpqAQOyxY6nSRwRUJVl38nVCSY+stWN\r\nLBaDSNyAkS3ET/DaCVs5Achdn/2SqUMRivvoFfw+X94qkEF1nO6VJk3G1iEW6V3miVb1u55NPgym\r\nH8VeMtl3VDyT+7Ag5UUljezvJjMCAwEAAaN2MHQwCwYDVR0PBAQDAgGGMA8GA1UdEwEB/wQFMAMB\r\nAf8wHQYDVR0OBBYEFHFcjBLouqY0D123BXyDH0x0pNI0MBAGCSsGAQQBgjcVAQQDAgEBMCMGCSsG\r\nAQQBgjcVAgQWBBT506SXvi+Xim99ueBu28+KJuDdVzANBgkqhkiG9w0BAQUFAAOCAQEACtM5tpG4\r\nL4U2CfH5oEEpKDXo8gZGNwt98SRWzBYaq+SgMihlA21x5Kj8giSiYrBNY5P37cdH1nhizx6lZdNo\r\n43LG3mAPMGz0PNpGmJ7vuCioQqaWwbvb8R/o8BPDSxgWDNpiA2bwDL+z1J3/TbKmA090jqVnaXBH\r\nzRa08OxJ0J40FMHfl2Tos5kCDT7e0XzTf/mkkN6+7cjKQcwe2yO/+AKGcRleBGE/8kPp0NS0XxHJ\r\nGByi9CiZZqJf2oQrDR/cRHD/0xnhP+g7OCV5XZnGwnhTOlDOIpJdySZwN5RtBYH/Bb0hw6Mfev8J\r\nQp0VszwpugD4yJ4+qGQD4nhw8q731g==\r\n-----END CERTIFICATE-----", "USAT Testing"),
            new KioskCredential(string.Empty, string.Empty, kioskServiceName, 1, string.Empty, string.Empty, "Mock Credit Handler")
            };

            this.servCredBoxes.Add(this.cmboFinancial);
            cmboFinancial.ItemsSource = serviceCreds;
            // Credential boxes match on Endpoint, so an empty stored endpoint string selects the
            // mock handler, whose Endpoint is empty.
            cmboFinancial.SelectedValuePath = "Endpoint";
            this.cmboFinancial.SelectedValue = Access.GetServiceEndpoint(kioskServiceName);
            if (cmboFinancial.SelectedValue == null)
            {
                cmboFinancial.SelectedIndex = 0;
            }
            
            // Loyalty Service Credentials ---------------------------------------------------------------
            kioskServiceName = "Loyalty_Login";
            serviceCreds = new KioskCredential[]
            {
                new KioskCredential(string.Empty, string.Empty, kioskServiceName, 1, "https://getmore.usatech.com/soap/ps", string.Empty, "USAT Production"),
                new KioskCredential(string.Empty, string.Empty, kioskServiceName, 1, "https://getmore-ecc.usatech.com/soap/ps", string.Empty, "USAT Testing")
            };

            this.servCredBoxes.Add(this.cmboLoyalty);
            cmboLoyalty.ItemsSource = serviceCreds;
            cmboLoyalty.SelectedValuePath = "Endpoint";
            this.cmboLoyalty.SelectedValue = Access.GetServiceEndpoint(kioskServiceName);
            if (cmboLoyalty.SelectedValue == null)
            {
                cmboLoyalty.SelectedIndex = 0;
            }

            // Kiosk Serial  -----------------------------------------------------------------------------
            string kioskID = Access.GetKioskID();
            // A stored kiosk ID takes precedence; otherwise the ID defaults to the MAC address of
            // the first Ethernet adapter.
            if (kioskID != string.Empty)
            {
                txtKioskID.Text = kioskID; 
            }
            else
            {
                txtKioskID.Text = getMac();
            }
            
            // Financial Logins --------------------------------------------------------------------------
            var financeInfo = Access.getFinancialService();

            // When a financial service with an endpoint already exists, its password is remembered
            // and the option to preserve it is offered and preselected. Otherwise the option is
            // cleared and disabled.
            if (financeInfo != null && financeInfo.Endpoint != string.Empty)
            {
                oldFinancialPassword = financeInfo.Password;
                chkPreserveFinPass.IsEnabled = true;
                chkPreserveFinPass.IsChecked = true;
            }
            else
            {
                chkPreserveFinPass.IsChecked = false;
                chkPreserveFinPass.IsEnabled = false;
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The save waits until at least one tick has passed since Button_Click reset
            // TimerTime, so the button's new text and disabled state can render before the save
            // runs on this same thread. For example, the first tick after a click sees 0 and
            // increments it to 1, and the following tick saves.
            if (this.SaveChanges && this.TimerTime >= 1)
            {
                this.SaveAllChanges();
                this.SaveChanges = false;
            }

            // After the info-tab save sets TimerTime to 0, this tick increments it to 1. The next
            // tick opens the confirmation window, and the tick after that raises the count to 3,
            // so the following tick shuts down.
            if (this.ShowConfirmation)
            {
                if (this.TimerTime == 1 )
                {                    
                    // The main window gives up Topmost so that the confirmation window can sit
                    // above it.
                    this.Topmost = false;
                    ProcessCompleted window = new ProcessCompleted();
                    window.Show();
                    window.Topmost = true;
                }
                else if (this.TimerTime >= 3)
                {
                    App.Current.Shutdown();
                }
            }

            // Wraps the counter so it cannot grow without bound while the window sits idle.
            if (this.TimerTime >= 1000)
            {
                this.TimerTime = 0;
            }
            else
            {
                this.TimerTime++;
            }
        }

        /// <summary>
        /// Returns the first Ethernet adapter's address in the form PhysicalAddress.ToString gives,
        /// hex digits without separators. If there is no such adapter, no address or any exception,
        /// it logs the problem and returns NOT SET.
        /// </summary>
        private string getMac()
        {
            string macAddress = "NOT SET";
            try
            {
                // Filter for Ethernet Network Interfaces
                var nics = from n in NetworkInterface.GetAllNetworkInterfaces()
                            where n.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                            select n;

                var nic = nics.FirstOrDefault();
                if (nic != null)
                {
                    PhysicalAddress pa = nic.GetPhysicalAddress();
                    if (pa != null)
                        macAddress = pa.ToString();
                    else
                        logger.Error("Ethernet Network Interface lacks physical address");
                }
                else
                {
                    logger.Error("No Ethernet Network Interfaces found");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
            return macAddress;
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event, so selections made in the combo boxes
            // inside the tabs also arrive here and are ignored.
            if (sender != this.tabCon)
                return;

            if (this.tabCon.SelectedItem != this.tabSelections && this.tabCon.SelectedItem == this.tabInfo)
            {
                // Before the first save the info tab cannot be shown, so the selection is pushed
                // back to the selections tab.
                if (!this.configured)
                {
                    this.tabCon.SelectedItem = this.tabSelections;
                    return;
                }

                // The panel is rebuilt on every entry to the tab, creating fresh device library
                // instances each time.
                this.infoPanel.Children.Clear();

                foreach (ComboBox cmbo in this.hwinfoBoxes)
                {
                    KioskHardware hw = cmbo.SelectedItem as KioskHardware;

                    // Entries without a library type are skipped, so they get no info control and
                    // no serial entry.
                    if (hw != null && hw.LibType != null)
                    {
                        // The library is configured from the database access object and keeps a
                        // reference to it, which HardwareInfoControl.Save later uses to write the
                        // record.
                        hw.DeviceLibrary = Activator.CreateInstance(hw.LibType) as iVEHardwareComponent;
                        hw.DeviceLibrary.ConfigureDevice(Access);
                        hw.DeviceLibrary.Access = Access;

                        HardwareInfoControl control = new HardwareInfoControl(hw);
                        this.infoPanel.Children.Add(control);
                    }
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The save itself is deferred to Timer_Tick; this handler only marks the request and
            // resets the tick counter.
            this.btnSave.Content = "Saving . . .";
            this.btnSave.IsEnabled = false;
            this.TimerTime = 0;
            this.SaveChanges = true;
        }
        
        private void SaveAllChanges()
        {
            // The tab that is showing decides the step: the selections tab saves the choices, and
            // the info tab saves serials and ends the program.
            if (tabCon.SelectedItem == this.tabSelections)
            {
                // configured must be set before the tab switch. Changing SelectedItem raises
                // SelectionChanged, whose guard would otherwise send the user back to the
                // selections tab.
                configured = true;
                this.tabCon.SelectedItem = this.tabInfo;

                foreach (ComboBox cmbo in this.servCredBoxes)
                {
                    KioskCredential creds = cmbo.SelectedItem as KioskCredential;
                    if (creds != null)
                    {
                        Access.InsertOrUpdateServiceCredential(creds.ServiceName, creds.Username, creds.Password, creds.Endpoint, creds.Certificate);
                    }
                }

                // Runs after the credential loop, which has just overwritten Financial_Login with
                // the chosen entry's password. Rereading the record and writing it again with the
                // remembered password keeps the new username, endpoint and certificate but
                // restores the old password.
                if (chkPreserveFinPass.IsChecked == true)
                {
                    var finInfo = Access.getFinancialService();
                    Access.InsertOrUpdateServiceCredential("Financial_Login", finInfo.Username, this.oldFinancialPassword, finInfo.Endpoint, finInfo.Certificate);
                }
                
                Access.InsertOrUpdateServiceCredential("Email_service", "kioskmail@mail.example", "<EMAIL_PASSWORD>", "smtp.fusemail.net", string.Empty);

                // The middleware credential is only added when no endpoint is stored, so an
                // existing one is left untouched.
                if (string.IsNullOrEmpty(Access.GetServiceEndpoint("Kiosk_Middleware")))
                {
                    Access.AddServiceCredential("Kiosk_Middleware", "test@test.example", "test", null, "https://kiosk.vendor.example/");
                }


                foreach (ComboBox cmbo in this.hwinfoBoxes)
                {
                    KioskHardware hw = cmbo.SelectedItem as KioskHardware;

                    // Hardware rows are written here with an empty serial; the info-tab step then
                    // fills in the serial through each HardwareInfoControl.
                    Access.UpdateOrAddHardwareInfo(hw.Type,
                        hw.Manufacturer,
                        hw.ConnectionType,
                        string.Empty,
                        hw.Model,
                        hw.DBSearchTerm,
                        hw.SecondaryTerm,
                        hw.DBExcludeTerm);
                }

                Access.AddOptionData("CloseOnHome", "False", (int)DBLayerV2Utilities.OptionTableIDs.OptionID.CloseOnHome);
                // Temperature Sensor Defaults
                Access.AddOptionData("TempSensorOffset1", "100", (int)DBLayerV2Utilities.OptionTableIDs.OptionID.TempSensorOffset1);
                // The kiosk ID is saved either as typed or as the MAC address shown in the box.
                Access.AddOptionData("DeviceID", txtKioskID.Text, (int)DBLayerV2Utilities.OptionTableIDs.OptionID.DeviceID);

                // The button is re-enabled with new text for the second and final save.
                this.btnSave.Content = "Save and Exit";
                this.btnSave.IsEnabled = true;
            }
            else if (tabCon.SelectedItem == this.tabInfo)
            {
                var children = this.infoPanel.Children;
                
                foreach (object obj in children)
                {
                    if (obj.GetType() == typeof(HardwareInfoControl))
                    {
                        (obj as HardwareInfoControl).Save();
                    }
                }

                // Clearing SaveChanges and zeroing TimerTime starts the confirmation countdown
                // that Timer_Tick runs on its next ticks.
                this.SaveChanges = false;
                this.TimerTime = 0;
                this.ShowConfirmation = true;
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {         
            // Checking the override makes the ID editable and selects the current text, so typing
            // replaces it.
            this.txtKioskID.IsEnabled = true;
            this.txtKioskID.Focus();
            this.txtKioskID.SelectionStart = 0;
            this.txtKioskID.SelectionLength = this.txtKioskID.Text.Length;
        }

        private void chkOverrideID_Unchecked(object sender, RoutedEventArgs e)
        {          
            // Unchecking resets the box to the MAC address, not to a kiosk ID loaded from the
            // database.
            this.txtKioskID.Text = getMac();
            this.txtKioskID.IsEnabled = false;
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Exits without writing any choices that have not been saved yet.
            App.Current.Shutdown();
        }
    }
}
