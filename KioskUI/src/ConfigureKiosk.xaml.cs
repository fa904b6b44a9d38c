/*
 * Lets an operator view and edit kiosk settings held on the owning MainWindow, staging every edit
 * in private "New" copies until one of two save buttons writes them back. The constructor calls
 * LoadPresets, which copies the current values from winMain and calls UpdateUI; UpdateUI repaints
 * every label and toggle from those copies plus a few values read live from winMain. Each click
 * handler changes one staged copy, repaints, and reveals a save button: the timer save writes the
 * two timeouts and the alert interval, and the options save writes everything else. Text entry and
 * navigation go through gotoScreen, which raises changeScreen for the host and usually calls
 * winMain.UpdateOptions afterward.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for ConfigureKiosk.xaml
    /// </summary>
    public partial class ConfigureKiosk : Window
    {
        /// <summary>
        /// Raised only by gotoScreen, with the requested operation in the args. The subscriber does
        /// the actual screen switch, and nothing happens when no handler is attached.
        /// </summary>
        public event EventHandler<WindowOperationArgs> changeScreen;
        /// <summary>
        /// Every setting is read from and saved back to this window. It must be set before
        /// LoadPresets runs, which is why the constructor assigns it first.
        /// </summary>
        public MainWindow winMain;

        /// <summary>
        /// Brush pairs for the two toggle looks. The OFF pair is gray with black text; the ON pair
        /// is an opaque custom color with white text. UpdateUI always sets background and
        /// foreground together from the same pair.
        /// </summary>
        private System.Windows.Media.SolidColorBrush buttonOFF = Brushes.Gray;
        private System.Windows.Media.SolidColorBrush buttonFGOFF = Brushes.Black;
        private System.Windows.Media.SolidColorBrush buttonON = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 188, 212));
        private System.Windows.Media.SolidColorBrush buttonFGON = Brushes.White;

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        //screen variables
        private int GlobalTimeoutNew;
        /// <summary>
        /// Timeouts are held in seconds and displayed as minutes and seconds.
        /// </summary>
        private int ReceiptTimeoutNew;
        /// <summary>
        /// Money values are whole cents. UpdateUI formats them with two decimals, so 250 shows as
        /// $2.50.
        /// </summary>
        private int KioskFeeNew;
        /// <summary>
        /// Forced to 0 when unlimited offline transactions is switched on, and replaced wholesale
        /// by SetMaxPurchase.
        /// </summary>
        private int MaxOfflinePurchaseNew;
        private KioskFeeMode FeeModeNew;
        /// <summary>
        /// May be null. UpdateUI then shows NOT SET, but the interval add and subtract handlers
        /// read its Value without checking.
        /// </summary>
        private AlertInterval EmailAlertIntervalNew;
        private Boolean ShowCreditConfirmationNew;
        private Boolean ShowRefillConfirmationNew;
        private System.Boolean AllowOfflineTransactionsNew;
        private System.Boolean UnlimitedOfflineTransactionsNew;
        private System.Boolean CartProductsShowQuantityNew;
        private Boolean PrinterButtonEnableNew;
        private Boolean FingerprintsEnabledNew;
        /// <summary>
        /// Public, and no click handler here changes them. UpdateUI compares them with the saved
        /// winMain values so that a change made from outside still reveals the options save button.
        /// </summary>
        public string LoyaltyCardNameNew;
        public string LoyaltyCardWebsiteNew;

        /// <summary>
        /// Set in LoadPresets to the start of the current hour.
        /// </summary>
        private DateTime DefaultDexTime;
        private TimeSpan DefaultDexInterval;

        /// <summary>
        /// InitializeComponent must run before LoadPresets, because LoadPresets touches the named
        /// controls.
        /// </summary>
        public ConfigureKiosk(MainWindow win)
        {
            InitializeComponent();
            winMain = win;
            LoadPresets();
        }

        /// <summary>
        /// The shown text keeps only the day, hour and minute parts of the elapsed time. Started 1
        /// day, 3 h, 5 min, 40 s ago gives "1Days, 3Hours, 5Minutes", with the seconds dropped.
        /// </summary>
        public void RefreshUpTime(DateTime LastStart)
        {
            TimeSpan upTime = DateTime.Now - LastStart;
            tbUpTime.Text = String.Format("{0}Days, {1}Hours, {2}Minutes", upTime.Days, upTime.Hours, upTime.Minutes);
        }

        /// <summary>
        /// Replaces the staged offline purchase limit (in cents) and reveals the options save
        /// button. The value reaches winMain only when that button is clicked.
        /// </summary>
        public void SetMaxPurchase(int value)
        {
            MaxOfflinePurchaseNew = value;
            UpdateUI();
            btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// Throws away any unsaved staged edits by recopying everything from winMain. Only the
        /// options save button is hidden here; the timer save button keeps whatever visibility it
        /// had.
        /// </summary>
        public void LoadPresets()
        {
            //kiosk and maintenance
            GlobalTimeoutNew = winMain.GlobalTimeout;
            ReceiptTimeoutNew = winMain.ReceiptTimeout;
            KioskFeeNew = winMain.KioskFee;
            MaxOfflinePurchaseNew = winMain.MaxOfflinePurchase;
            FeeModeNew = winMain.FeeMode;
            EmailAlertIntervalNew = winMain.EmailAlertEmailInterval;

            ShowCreditConfirmationNew = winMain.ShowCreditConfirmation;
            ShowRefillConfirmationNew = winMain.ShowRefillConfirmation;
            AllowOfflineTransactionsNew = winMain.AllowOfflineTranactions;
            UnlimitedOfflineTransactionsNew = winMain.UnlimitedOfflineTransactions;
            CartProductsShowQuantityNew = winMain.CartProductsShowQuantity;
            PrinterButtonEnableNew = winMain.PrinterButtonEnable;
            FingerprintsEnabledNew = winMain.FingerprintsEnabled;
            LoyaltyCardNameNew = winMain.LoyaltyCardName;
            LoyaltyCardWebsiteNew = winMain.LoyaltyCardWebsite;

            // Today's date plus the current hour with minutes and seconds cut off, so at 14:37
            // this gives today at 14:00.
            DefaultDexTime = System.DateTime.Now.Date + new TimeSpan(System.DateTime.Now.Hour, 0, 0);

            //hide save button by default
            btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Hidden;

            // Right after the copy the loyalty values match winMain, so UpdateUI will not re-show
            // the save button just hidden.
            UpdateUI();
        }
        /// <summary>
        /// Repaints the whole screen. Staged settings come from the "New" fields, while serials,
        /// logo, alert email, kiosk name and location are read straight from winMain. Every click
        /// handler that repaints also passes through the ResetGlobalTimer call at the end.
        /// </summary>
        public void UpdateUI()
        {
            string serial = winMain.GetMagStripeReaderSerial();
            string teamviewer = winMain.GetTeamViewerID();

            // A result of length 0 or 1 counts as no reader. A longer result is shown as is, in
            // yellow only for the exact not-ready message and in green otherwise.
            if (serial.Length > 1)
            {
                tbCCSerialNumber.Text = serial;

                if (serial == "Reader Not Ready: Run Setup")
                {
                    tbCCSerialNumber.Foreground = (System.Windows.Media.Brush)Brushes.Yellow;
                }
                else
                {
                    tbCCSerialNumber.Foreground = (System.Windows.Media.Brush)Brushes.LightGreen;
                }
                
            }
            else
            {
                tbCCSerialNumber.Text = "Reader Disconnected!";
                tbCCSerialNumber.Foreground = (System.Windows.Media.Brush)Brushes.Yellow;
            }
            // Same length rule as the reader serial: length 0 or 1 shows TVID Unknown.
            if (teamviewer.Length > 1)
            {
                tbTVID.Text = teamviewer;
                tbTVID.Foreground = (System.Windows.Media.Brush)Brushes.LightGreen;
            }
            else
            {
                tbTVID.Text = "TVID Unknown";
                tbTVID.Foreground = (System.Windows.Media.Brush)Brushes.Yellow;
            }
            
            tbKioskSerial.Text = winMain.KioskSerialID;
            lblCurrentLogo.Background = winMain.logo;
            // Cents to dollars by string slicing. 1000 gives "$10.00", 45 gives "$0.45", and 5
            // gives "$0.05". Values of 9 or less get a "0.0" prefix and values from 10 to 99 get a
            // "0." prefix.
            string tmpString = KioskFeeNew.ToString();
            if (KioskFeeNew > 99)
            {
                tbKioskFee.Text = "$" + tmpString.Substring(0, tmpString.Length - 2) + "." + tmpString.Substring(tmpString.Length - 2, 2);
            }
            else if (KioskFeeNew > 9)
            {
                tbKioskFee.Text = "$0." + tmpString;
            }
            else
            {
                tbKioskFee.Text = "$0.0" + tmpString;
            }
            // Same cents-to-dollars slicing as the fee, applied to the offline purchase limit.
            tmpString = MaxOfflinePurchaseNew.ToString();
            if (MaxOfflinePurchaseNew > 99)
            {
                tbMaxOfflinePurchase.Text = String.Format("${0}.{1}", tmpString.Substring(0, tmpString.Length - 2), tmpString.Substring(tmpString.Length - 2, 2));
            }
            else if (MaxOfflinePurchaseNew > 9)
            {
                tbMaxOfflinePurchase.Text = String.Format("$0.{0}", tmpString);
            }
            else
            {
                tbMaxOfflinePurchase.Text = String.Format("$0.0{0}", tmpString);
            }
            // Only the Minutes and Seconds parts are shown, so whole hours are dropped. The add
            // button stops at 3590 seconds, which shows "59 MIN 50 SEC".
            TimeSpan tmpTS = TimeSpan.FromSeconds(GlobalTimeoutNew);
            tbGlobalTimeout.Text = tmpTS.Minutes.ToString() + " MIN " + tmpTS.Seconds.ToString() + " SEC";

            tmpTS = TimeSpan.FromSeconds(ReceiptTimeoutNew);
            tbReceiptTimeout.Text = tmpTS.Minutes.ToString() + " MIN " + tmpTS.Seconds.ToString() + " SEC";

            // Only the empty string counts as unset. The literal text NOT SET stored by
            // btnClearAlertEmail_Click is shown in black like a real address.
            if (winMain.AlertEmail != string.Empty)
            {
                tbAlertEmail.Text = winMain.AlertEmail;
                tbAlertEmail.Foreground = (System.Windows.Media.Brush)Brushes.Black;
            }
            else
            {
                tbAlertEmail.Text = "NOT SET";
                tbAlertEmail.Foreground = System.Windows.Media.Brushes.Gray;
            }
            if (EmailAlertIntervalNew != null)
            {
                tbAlertInterval.Text = EmailAlertIntervalNew.Keyword;
            }
            else
            {
                tbAlertInterval.Text = "NOT SET";
            }

            if (winMain.KioskName != string.Empty)
            {
                tbKioskName.Text = winMain.KioskName;
                tbKioskName.Foreground = (System.Windows.Media.Brush)Brushes.Black;
            }
            else
            {
                tbKioskName.Text = "NOT SET";
                tbKioskName.Foreground = (System.Windows.Media.Brush)Brushes.Gray;
            }
            if (winMain.KioskLocation != string.Empty)
            {
                tbKioskLocation.Text = winMain.KioskLocation;
                tbKioskLocation.Foreground = (System.Windows.Media.Brush)Brushes.Black;
            }
            else
            {
                tbKioskLocation.Text = "NOT SET";
                tbKioskLocation.Foreground = (System.Windows.Media.Brush)Brushes.Gray;
            }

            // Any difference from the saved value reveals the options save button. A match leaves
            // the current visibility alone, so this never hides the button.
            if(LoyaltyCardNameNew != winMain.LoyaltyCardName)
            {
                btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
            }
            tbLoyaltyCardName.Text = LoyaltyCardNameNew;

            if(LoyaltyCardWebsiteNew != winMain.LoyaltyCardWebsite)
            {
                btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
            }
            tbLoyaltyCardWebsite.Text = LoyaltyCardWebsiteNew;
            if (ShowCreditConfirmationNew == true)
            {
                btnShowCreditConfirm.Background = (System.Windows.Media.Brush)buttonON;
                btnShowCreditConfirm.Foreground = (System.Windows.Media.Brush)buttonFGON;
                btnShowCreditConfirm.Content = "ENABLED";
            }
            else
            {
                btnShowCreditConfirm.Background = (System.Windows.Media.Brush)buttonOFF;
                btnShowCreditConfirm.Foreground = (System.Windows.Media.Brush)buttonFGOFF;
                btnShowCreditConfirm.Content = "DISABLED";
            }
            if (ShowRefillConfirmationNew == true)
            {
                btnShowRefillConfirm.Background = (System.Windows.Media.Brush)buttonON;
                btnShowRefillConfirm.Foreground = (System.Windows.Media.Brush)buttonFGON;
                btnShowRefillConfirm.Content = "ENABLED";
            }
            else
            {
                btnShowRefillConfirm.Background = (System.Windows.Media.Brush)buttonOFF;
                btnShowRefillConfirm.Foreground = (System.Windows.Media.Brush)buttonFGOFF;
                btnShowRefillConfirm.Content = "DISABLED";
            }
            // With offline transactions off, the unlimited button is drawn off and disabled, but
            // UnlimitedOfflineTransactionsNew keeps its value and is still saved as is.
            if (AllowOfflineTransactionsNew == true)
            {
                btnOfflineTransactions.Background = (System.Windows.Media.Brush)buttonON;
                btnOfflineTransactions.Foreground = (System.Windows.Media.Brush)buttonFGON;
                btnOfflineTransactions.Content = "ENABLED";
                btnUnlimitedOfflineTransactions.IsEnabled = true;
                if (UnlimitedOfflineTransactionsNew == true)
                {
                    btnUnlimitedOfflineTransactions.Foreground = (System.Windows.Media.Brush)buttonFGON;
                    btnUnlimitedOfflineTransactions.Background = (System.Windows.Media.Brush)buttonON;
                    btnUnlimitedOfflineTransactions.Content = "ENABLED";
                }
                else
                {
                    btnUnlimitedOfflineTransactions.Foreground = (System.Windows.Media.Brush)buttonFGOFF;
                    btnUnlimitedOfflineTransactions.Background = (System.Windows.Media.Brush)buttonOFF;
                    btnUnlimitedOfflineTransactions.Content = "DISABLED";
                }
            }
            else
            {
                btnOfflineTransactions.Background = (System.Windows.Media.Brush)buttonOFF;
                btnOfflineTransactions.Foreground = (System.Windows.Media.Brush)buttonFGOFF;
                btnOfflineTransactions.Content = "DISABLED";
                btnUnlimitedOfflineTransactions.Foreground = (System.Windows.Media.Brush)buttonFGOFF;
                btnUnlimitedOfflineTransactions.Background = (System.Windows.Media.Brush)buttonOFF;
                btnUnlimitedOfflineTransactions.Content = "DISABLED";
                btnUnlimitedOfflineTransactions.IsEnabled = false;
            }
            // Paired buttons: the one matching the current state gets the ON look and wording that
            // describes the state, and the other offers the opposite action.
            if (CartProductsShowQuantityNew == true)
            {
                btnShowProductQty.Background = (System.Windows.Media.Brush)buttonON;
                btnShowProductQty.Foreground = (System.Windows.Media.Brush)buttonFGON;
                btnShowProductQty.Content = "Quantity Shown";
                btnHideProductQty.Background = (System.Windows.Media.Brush)buttonOFF;
                btnHideProductQty.Foreground = (System.Windows.Media.Brush)buttonFGOFF;
                btnHideProductQty.Content = "Hide Quantity";
            }
            else
            {
                btnShowProductQty.Background = (System.Windows.Media.Brush)buttonOFF;
                btnShowProductQty.Foreground = (System.Windows.Media.Brush)buttonFGOFF;
                btnShowProductQty.Content = "Show Quantity";
                btnHideProductQty.Background = (System.Windows.Media.Brush)buttonON;
                btnHideProductQty.Foreground = (System.Windows.Media.Brush)buttonFGON;
                btnHideProductQty.Content = "Quantity Hidden";
            }
            if (PrinterButtonEnableNew == true)
            {
                btnPrinterShow.Background = (System.Windows.Media.Brush)buttonON;
                btnPrinterShow.Foreground = (System.Windows.Media.Brush)buttonFGON;
                btnPrinterShow.Content = "Printer Enabled";
                btnPrinterHide.Background = (System.Windows.Media.Brush)buttonOFF;
                btnPrinterHide.Foreground = (System.Windows.Media.Brush)buttonFGOFF;
                btnPrinterHide.Content = "Disable Printer";
            }
            else
            {
                btnPrinterShow.Background = (System.Windows.Media.Brush)buttonOFF;
                btnPrinterShow.Foreground = (System.Windows.Media.Brush)buttonFGOFF;
                btnPrinterShow.Content = "Enable Printer";
                btnPrinterHide.Background = (System.Windows.Media.Brush)buttonON;
                btnPrinterHide.Foreground = (System.Windows.Media.Brush)buttonFGON;
                btnPrinterHide.Content = "Printer Disabled";
            }
            if (FingerprintsEnabledNew == true)
            {
                btnFingerprintEnable.Background = (System.Windows.Media.Brush)buttonON;
                btnFingerprintEnable.Foreground = (System.Windows.Media.Brush)buttonFGON;
                btnFingerprintEnable.Content = "Scanner Enabled";
                btnFingerprintDisable.Background = (System.Windows.Media.Brush)buttonOFF;
                btnFingerprintDisable.Foreground = (System.Windows.Media.Brush)buttonFGOFF;
                btnFingerprintDisable.Content = "Disable Scanner";
            }
            else
            {
                btnFingerprintEnable.Background = (System.Windows.Media.Brush)buttonOFF;
                btnFingerprintEnable.Foreground = (System.Windows.Media.Brush)buttonFGOFF;
                btnFingerprintEnable.Content = "Enable Scanner";
                btnFingerprintDisable.Background = (System.Windows.Media.Brush)buttonON;
                btnFingerprintDisable.Foreground = (System.Windows.Media.Brush)buttonFGON;
                btnFingerprintDisable.Content = "Scanner Disabled";
            }

            // All three fee buttons are reset to OFF first, so the switch below lights at most
            // one. A FeeModeNew outside the three cases leaves all of them off.
            btnFeeApplyCC.Foreground = (System.Windows.Media.Brush)buttonFGOFF;
            btnFeeApplyCC.Background = (System.Windows.Media.Brush)buttonOFF;
            btnFeeApplyLoyalty.Foreground = (System.Windows.Media.Brush)buttonFGOFF;
            btnFeeApplyLoyalty.Background = (System.Windows.Media.Brush)buttonOFF;
            btnFeeApplyBoth.Foreground = (System.Windows.Media.Brush)buttonFGOFF;
            btnFeeApplyBoth.Background = (System.Windows.Media.Brush)buttonOFF;

            // The refresh button always gets the ON look, whatever the reader state.
            btnRefreshCCReader.Foreground = (System.Windows.Media.Brush)buttonFGON;
            btnRefreshCCReader.Background = (System.Windows.Media.Brush)buttonON;
            tbRefreshCCReader.Text = "Refresh CC Reader";

            switch (FeeModeNew)
            {
                case KioskFeeMode.CREDIT:
                    btnFeeApplyCC.Foreground = (System.Windows.Media.Brush)buttonFGON;
                    btnFeeApplyCC.Background = (System.Windows.Media.Brush)buttonON;
                    break;
                case KioskFeeMode.LOYALTY:
                    btnFeeApplyLoyalty.Foreground = (System.Windows.Media.Brush)buttonFGON;
                    btnFeeApplyLoyalty.Background = (System.Windows.Media.Brush)buttonON;
                    break;
                case KioskFeeMode.BOTH:
                    btnFeeApplyBoth.Foreground = (System.Windows.Media.Brush)buttonFGON;
                    btnFeeApplyBoth.Background = (System.Windows.Media.Brush)buttonON;
                    break;
            }
            winMain.ResetGlobalTimer();
        }
        //*** CLICK EVENT BELOW
        #region CLICK EVENTS
        private void btnUpdateLogo_Click(object sender, RoutedEventArgs e)
        {
            // Any failure in the dialog, URI, copy or image load ends in a message box with the
            // exception text and is not passed on.
            try
            {
                Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                // Two folders above the working directory, then Images. For a working directory of
                // C:\App\bin\Debug this gives C:\App\Images\.
                string parentFolder = System.IO.Directory.GetParent(Environment.CurrentDirectory).Parent.FullName + @"\Images\";
                ofd.Title = "Select A New Logo";
                ofd.Filter = "PNG Only|*.png";

                Nullable<bool> result = ofd.ShowDialog();
                if (result.HasValue && result.Value == true)
                {
                    // The dialog filter limits the choices, and this check repeats it
                    // case-insensitively on the chosen path.
                    if (ofd.FileName.ToUpper().EndsWith(".PNG"))
                    {
                        Image img = new Image();
                        img.Source = new BitmapImage(new Uri(ofd.FileName));
                        // The target is always logo.png in that folder, whatever the chosen file
                        // is called, and an existing logo.png is overwritten.
                        String stringPath = parentFolder + Path.GetFileName("logo.png");
                        System.IO.File.Copy(ofd.FileName, System.IO.Path.Combine(stringPath), true);

                        // OnLoad reads the whole image during EndInit, so the bitmap does not keep
                        // reading from the chosen file afterward. The shared logo brush points at
                        // the chosen file, not the copy.
                        BitmapImage src = new BitmapImage();
                        src.BeginInit();
                        src.CacheOption = BitmapCacheOption.OnLoad;
                        src.UriSource = new Uri(ofd.FileName);
                        src.EndInit();

                        winMain.logo.ImageSource = src;
                        winMain.UpdateImages();
                    }
                    else
                    {
                        // Reached only when the chosen path does not end in .png.
                        MessageBox.Show("Filename MUST BE logo.png!");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A value off the 10-second grid is first rounded down instead of increased. From 125, the
        /// first click gives 120 and the next gives 130. At 3590 or above nothing changes, yet the
        /// timer save button is still shown.
        /// </summary>
        private void btnAddGlobalTime_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalTimeoutNew < 3590)
            {
                if (GlobalTimeoutNew % 10 > 0)
                {
                    GlobalTimeoutNew = (GlobalTimeoutNew / 10) * 10;
                }
                else
                {
                    GlobalTimeoutNew += 10;
                }
                UpdateUI();
            }
            btnSaveTimerChanges.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Mirrors the add handler. 125 becomes 120, then 110, and the count stops at 10 because
        /// only values above 10 change.
        /// </summary>
        private void btnSubtractGlobalTime_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalTimeoutNew > 10)
            {
                if (GlobalTimeoutNew % 10 > 0)
                {
                    GlobalTimeoutNew = (GlobalTimeoutNew / 10) * 10;
                }
                else
                {
                    GlobalTimeoutNew -= 10;
                }
                UpdateUI();
            }
            btnSaveTimerChanges.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Below 5 the timeout moves in 1-second steps; from 5 upward it snaps down to the 5-second
        /// grid or adds 5. Traced: 3, 4, 5, 10; and 12 becomes 10, then 15. The largest value
        /// reached by clicking is 3595.
        /// </summary>
        private void btnAddReceiptTime_Click(object sender, RoutedEventArgs e)
        {
            if (ReceiptTimeoutNew < 3595 && ReceiptTimeoutNew >= 5)
            {
                if (ReceiptTimeoutNew % 5 > 0)
                {
                    ReceiptTimeoutNew = (ReceiptTimeoutNew / 5) * 5;
                }
                else
                {
                    ReceiptTimeoutNew += 5;
                }
                UpdateUI();
            }
            else if (ReceiptTimeoutNew < 5)
            {
                ReceiptTimeoutNew += 1;
                UpdateUI();
            }
            btnSaveTimerChanges.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// From 10 up it snaps down to the 5-second grid or subtracts 5. From 5 down to 2 it
        /// subtracts 1, so the floor is 1. Values 6 to 9 match neither branch and stay unchanged.
        /// </summary>
        private void btnSubtractReceiptTime_Click(object sender, RoutedEventArgs e)
        {
            if (ReceiptTimeoutNew >= 10)
            {
                if (ReceiptTimeoutNew % 5 > 0)
                {
                    ReceiptTimeoutNew = (ReceiptTimeoutNew / 5) * 5;
                }
                else
                {
                    ReceiptTimeoutNew -= 5;
                }
                UpdateUI();
            }
            else if (ReceiptTimeoutNew <= 5 && ReceiptTimeoutNew >= 2)
            {
                ReceiptTimeoutNew -= 1;
                UpdateUI();
            }
            btnSaveTimerChanges.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Moves to the interval whose Value is one higher. When none exists it wraps to Value 0,
        /// so with Values 0 to 3, a click at 3 goes back to 0.
        /// </summary>
        private void btnAddEmailAlertInterval_Click(object sender, RoutedEventArgs e)
        {
            AlertInterval ai = winMain.AllEmailIntervals.Where(x => x.Value == EmailAlertIntervalNew.Value + 1).FirstOrDefault();
            if (ai == null)
            {
                EmailAlertIntervalNew = winMain.AllEmailIntervals.Where(x => x.Value == 0).FirstOrDefault();
            }
            else
            {
                EmailAlertIntervalNew = ai;
            }
            tbAlertInterval.Text = EmailAlertIntervalNew.Keyword;
            btnSaveTimerChanges.Visibility = System.Windows.Visibility.Visible;
            UpdateUI();
        }

        /// <summary>
        /// Moves to the interval whose Value is one lower. At 0 it wraps to Value Count-1, which
        /// relies on the Values running from 0 to Count-1 without gaps. With four intervals, 0
        /// wraps to 3.
        /// </summary>
        private void btnSubtractAlertInterval_Click(object sender, RoutedEventArgs e)
        {
            if (EmailAlertIntervalNew.Value > 0)
            {
                AlertInterval ai = winMain.AllEmailIntervals.Where(x => x.Value == EmailAlertIntervalNew.Value - 1).FirstOrDefault();
                if (ai == null)
                {
                    EmailAlertIntervalNew = winMain.AllEmailIntervals.Where(x => x.Value == 0).FirstOrDefault();
                }
                else
                {
                    EmailAlertIntervalNew = ai;
                }
            }
            else
            {
                EmailAlertIntervalNew = winMain.AllEmailIntervals.Where(x => x.Value == winMain.AllEmailIntervals.Count - 1).FirstOrDefault();
            }

            tbAlertInterval.Text = EmailAlertIntervalNew.Keyword;

            btnSaveTimerChanges.Visibility = System.Windows.Visibility.Visible;
            UpdateUI();
        }
        /// <summary>
        /// Steps of 5 cents. From a multiple of 5 the top is 1000 ($10.00): 995 becomes 1000, and
        /// further clicks keep it there.
        /// </summary>
        private void btnAddKioskFee_Click(object sender, RoutedEventArgs e)
        {
            if (KioskFeeNew < 1000)
            {
                KioskFeeNew += 5;
            }
            else
            {
                KioskFeeNew = 1000;
            }
            UpdateUI();
            btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Steps down by 5 cents while above zero, and a value of 0 stays 0.
        /// </summary>
        private void btnSubtractKioskFee_Click(object sender, RoutedEventArgs e)
        {
            if (KioskFeeNew > 0)
            {
                KioskFeeNew -= 5;
            }
            else
            {
                KioskFeeNew = 0;
            }
            UpdateUI();
            btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// Prepares the shared keypad in MONEY mode with empty text before asking the host to show
        /// it. The amount typed there is not read in this method.
        /// </summary>
        private void btnMaxOfflinePurchase_Click(object sender, RoutedEventArgs e)
        {
            winMain.keypadPopupWindow.UpdateUI(KeypadMode.MONEY);
            winMain.keypadPopupWindow.PresetText("");
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.KEYPAD_POPUP));
        }
        /// <summary>
        /// The values are assigned before ApplyNewTimers so that it sees the new ones, and then
        /// UpdateOptions runs. Only these three staged values are written here; the rest wait for
        /// the options save.
        /// </summary>
        private void btnSaveTimerChanges_Click(object sender, RoutedEventArgs e)
        {
            winMain.GlobalTimeout = GlobalTimeoutNew;
            winMain.ReceiptTimeout = ReceiptTimeoutNew;
            winMain.EmailAlertEmailInterval = EmailAlertIntervalNew;
            winMain.ApplyNewTimers();
            winMain.UpdateOptions();
            btnSaveTimerChanges.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <summary>
        /// Writes every staged value except the two timeouts and the alert interval, then calls
        /// UpdateOptions. The fingerprint scanner check runs only after saving, and only when the
        /// scanner is being enabled.
        /// </summary>
        private void btnSaevtaVanOptions_Click(object sender, RoutedEventArgs e)
        {
            winMain.ShowCreditConfirmation = ShowCreditConfirmationNew;
            winMain.ShowRefillConfirmation = ShowRefillConfirmationNew;
            winMain.AllowOfflineTranactions = AllowOfflineTransactionsNew;
            winMain.UnlimitedOfflineTransactions = UnlimitedOfflineTransactionsNew;
            winMain.CartProductsShowQuantity = CartProductsShowQuantityNew;
            winMain.PrinterButtonEnable = PrinterButtonEnableNew;
            winMain.FingerprintsEnabled = FingerprintsEnabledNew;
            winMain.LoyaltyCardName = LoyaltyCardNameNew;
            winMain.LoyaltyCardWebsite = LoyaltyCardWebsiteNew;

            winMain.KioskFee = KioskFeeNew;
            winMain.MaxOfflinePurchase = MaxOfflinePurchaseNew;
            winMain.FeeMode = FeeModeNew;
            winMain.UpdateOptions();

            if(FingerprintsEnabledNew)
            {
                winMain.VerifyFingerprintScanner();
            }
            btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <summary>
        /// Plain toggle. Each click flips the staged flag and marks options as unsaved, even if a
        /// second click restores the saved value.
        /// </summary>
        private void btnShowCreditConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (ShowCreditConfirmationNew == true)
            {
                ShowCreditConfirmationNew = false;
            }
            else
            {
                ShowCreditConfirmationNew = true;
            }
            UpdateUI();
            btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
        }
        private void btnShowRefillConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (ShowRefillConfirmationNew == true)
            {
                ShowRefillConfirmationNew = false;
            }
            else
            {
                ShowRefillConfirmationNew = true;
            }
            UpdateUI();
            btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// Turning this off does not clear the staged unlimited flag; UpdateUI only draws that
        /// button off and disables it.
        /// </summary>
        private void btnOfflineTransactions_Click(object sender, RoutedEventArgs e)
        {
            if (AllowOfflineTransactionsNew == true)
            {
                AllowOfflineTransactionsNew = false;
            }
            else
            {
                AllowOfflineTransactionsNew = true;
            }
            UpdateUI();
            btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Changes nothing while offline transactions are off. Switching unlimited on also zeroes
        /// the staged limit, and switching it off again does not bring the old limit back.
        /// </summary>
        private void btnUnlimitedOfflineTransactions_Click(object sender, RoutedEventArgs e)
        {
            if (AllowOfflineTransactionsNew == true)
            {
                if (UnlimitedOfflineTransactionsNew == true)
                {
                    UnlimitedOfflineTransactionsNew = false;
                }
                else
                {
                    UnlimitedOfflineTransactionsNew = true;
                    MaxOfflinePurchaseNew = 0;
                }
            }
            UpdateUI();
            btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// This and the following show/hide pairs act only when the state actually changes.
        /// Clicking the already active side neither repaints nor reveals the save button.
        /// </summary>
        private void btnShowProductQty_Click(object sender, RoutedEventArgs e)
        {
            if (CartProductsShowQuantityNew == false)
            {
                CartProductsShowQuantityNew = true;
                UpdateUI();
                btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void btnHideProductQty_Click(object sender, RoutedEventArgs e)
        {
            if (CartProductsShowQuantityNew == true)
            {
                CartProductsShowQuantityNew = false;
                UpdateUI();
                btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void btnPrinterShow_Click(object sender, RoutedEventArgs e)
        {
            if (PrinterButtonEnableNew == false)
            {
                PrinterButtonEnableNew = true;
                UpdateUI();
                btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
            }
        }
        private void btnPrinterHide_Click(object sender, RoutedEventArgs e)
        {
            if (PrinterButtonEnableNew == true)
            {
                PrinterButtonEnableNew = false;
                UpdateUI();
                btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void btnFingerprintEnable_Click(object sender, RoutedEventArgs e)
        {
            if (FingerprintsEnabledNew == false)
            {
                FingerprintsEnabledNew = true;
                UpdateUI();
                btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void btnFingerprintDisable_Click(object sender, RoutedEventArgs e)
        {
            if (FingerprintsEnabledNew == true)
            {
                FingerprintsEnabledNew = false;
                UpdateUI();
                btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// The fee mode buttons always mark options as unsaved, even when the mode chosen is
        /// already the current one.
        /// </summary>
        private void btnFeeApplyCC_Click(object sender, RoutedEventArgs e)
        {
            FeeModeNew = KioskFeeMode.CREDIT;
            UpdateUI();
            btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
        }

        private void btnFeeApplyLoyalty_Click(object sender, RoutedEventArgs e)
        {
            FeeModeNew = KioskFeeMode.LOYALTY;
            UpdateUI();
            btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
        }

        private void btnFeeApplyBoth_Click(object sender, RoutedEventArgs e)
        {
            FeeModeNew = KioskFeeMode.BOTH;
            UpdateUI();
            btnSaevtaVanOptions.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Topmost is turned off so this window no longer stays above the keyboard popup, and
        /// nothing here turns it back on. The return type tells the popup which value it is
        /// editing, and the preset text is the saved winMain value, not a staged copy.
        /// </summary>
        private void btnUpdateAlertEmail_Click(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;
            winMain.keyboardPopupWindow.UpdateUI();
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.KEYBOARD_POPUP, KeyboardReturnType.ALERT_EMAIL));
            winMain.keyboardPopupWindow.PresetText(winMain.AlertEmail);
        }
        /// <summary>
        /// Stores the literal NOT SET as the address and saves at once, with no save button
        /// involved. Because it is not empty, UpdateUI later treats it like a set address.
        /// </summary>
        private void btnClearAlertEmail_Click(object sender, RoutedEventArgs e)
        {
            tbAlertEmail.Text = "NOT SET";
            winMain.AlertEmail = "NOT SET";
            winMain.UpdateOptions();
        }
        /// <summary>
        /// Same keyboard sequence as the alert email, here for the kiosk name and then the
        /// location.
        /// </summary>
        private void btnUpdateKioskName_Click(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;
            winMain.keyboardPopupWindow.UpdateUI();
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.KEYBOARD_POPUP, KeyboardReturnType.KIOSK_NAME));
            winMain.keyboardPopupWindow.PresetText(winMain.KioskName);
        }

        private void btnUpdateKioskLocation_Click(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;
            winMain.keyboardPopupWindow.UpdateUI();
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.KEYBOARD_POPUP, KeyboardReturnType.KIOSK_LOCATION));
            winMain.keyboardPopupWindow.PresetText(winMain.KioskLocation);
        }

        /// <summary>
        /// Same keyboard sequence for the loyalty fields. The popup is preset from the saved
        /// winMain value, not from the staged copy.
        /// </summary>
        private void btnLoyaltyCardName_Click(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;
            winMain.keyboardPopupWindow.UpdateUI();
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.KEYBOARD_POPUP, KeyboardReturnType.LOYALTY_CARD_NAME));
            winMain.keyboardPopupWindow.PresetText(winMain.LoyaltyCardName);
        }

        private void btnLoyaltyCardWebsite_Click(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;
            winMain.keyboardPopupWindow.UpdateUI();
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.KEYBOARD_POPUP, KeyboardReturnType.LOYALTY_CARD_WEBSITE));
            winMain.keyboardPopupWindow.PresetText(winMain.LoyaltyCardWebsite);
        }
        /// <summary>
        /// The host handles the event first. UpdateOptions then runs for every operation except the
        /// keyboard popup, and it only sees values already on winMain, so unsaved staged edits are
        /// not included.
        /// </summary>
        private void gotoScreen(WindowOperationArgs args)
        {
            if (changeScreen != null)
                changeScreen(this, args);

            if (args.WindowOperation != WindowOperationArgs.Operations.KEYBOARD_POPUP)
            {
                winMain.UpdateOptions();
            }
        }
        #endregion

        //************************************
        //---------SIDE BUTTON EVENTS----------
        //************************************
        #region SIDE BUTTONS
        private void btnDex_Click(object sender, RoutedEventArgs e)
        {
            // The side buttons only request navigation. Leaving the screen does not save the
            // staged edits.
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
        }

        private void btnRestartKiosk_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.RESTART_KIOSK));
        }

        private void btnDashboard_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.OPERATOR_DASHBOARD));
        }
        #endregion

        /// <summary>
        /// Only asks winMain to retry the reader. The serial label changes on the next UpdateUI,
        /// not here.
        /// </summary>
        private void btnRefreshCCReader_Click(object sender, RoutedEventArgs e)
        {
            winMain.RetryCCReader();
        }

    }
}
