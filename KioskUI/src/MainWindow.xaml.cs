/*
 * Code-behind for the kiosk's main window. It owns the hardware devices (bill validator, card
 * reader, sensor board, camera), the popup windows, and the session, payment and configuration
 * state that those windows read and write. The constructor runs in a fixed order: it builds the
 * data layer, then starts the devices, the credit handler and an offline-transaction worker, then
 * loads defaults, images, sounds and the camera, and finally starts the timers and the middleware
 * worker. InitProperties seeds every session value and builds the fixed lookup lists. The
 * loyalty-amount and cash-amount properties hand each stored value out only once, and a separate
 * label property keeps a copy for display.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using KioskUI.Types;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using System.Data.SqlClient;
using System.Windows.Threading;
using RestSharp;
using System.Windows.Media.Animation;
using VEDEXEngine;
using Talmemex.FinancialManagement;
using WebcamControl;
using Microsoft.Expression.Encoder.Devices;

using SeltaDor;
using DBLayerV2Utilities.Utilities;
using Talmemex.Devices.Readers.FingerprintScanner;
using Talmemex.Devices.Readers.MagStripeReader;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public DigitalPersonaFingerprintScanner scanner { get; set; }

        /// <summary>
        /// Planogram products shown by the kiosk. The constructor starts this as an empty list and
        /// sets ProductsLastUpdated to DateTime.MinValue, which is earlier than any real refresh
        /// time.
        /// </summary>
        public List<KioskPlanogramProduct> Products { get; set; }
        public DateTime ProductsLastUpdated { get; set; }

        public string TestPassword { get; set; }

        public string KioskSerialID { get; set; }

        #region Camera
        public Webcam camKioskCamera;

        public EncoderDevice cameraDevice;
        public EncoderDevice audioDevice;
        #endregion

        #region Sounds
        public Uri bcSoundURI;
        public Uri erSoundURI;
        public Uri tySoundURI;
        public Uri tcSoundURI;
        public MediaPlayer VEMediaPlayer;
        #endregion

        #region Windows
        public CardSwipeAnimation cardSwipeAnimationWindow;
        public CashPaymentWarning cashPaymentWarningWindow;
        public CashContinue cashContinueWindow;
        public CashReady cashReadyWindow;
        public ConfigureKiosk configureKioskWindow;
        public CreditApproved creditApprovedWindow;
        public CreditDeclined creditDeclinedWindow;
        public DebuggerView debuggerViewWindow;
        public DexVirtualMachines dexVMsWindow;
        public EmailReceipt emailReceiptWindow;
        public GenericPopup genericPopupWindow;
        public KeyboardPopup keyboardPopupWindow;
        public KeypadPopup keypadPopupWindow;
        public LoyaltyCardCarrier LoyaltyCardCarrierWindow;
        public LoyaltyCardCommSelect LoyaltyCardCommSelectWindow;
        public LoyaltyCardCompleted LoyaltyCardCompletedWindow;
        public LoyaltyCardConfirmation LoyaltyCardConfirmationWindow;
        public LoyaltyCardDirector LoyaltyCardDirectorWindow;
        public LoyaltyCardLookupWait LoyaltyCardLookupWaitWindow;
        public LoyaltyDeclined loyaltyDeclinedWindow;
        public LoyaltyFundsAdded loyaltyFundsAddedWindow;
        public LoyaltyInfo loyaltyInfoWindow;
        public LoyaltyPayment loyaltyPaymentWindow;
        public LoyaltyRequest loyaltyRequestWindow;
        public LoyaltyWindow loyaltyRefillWindow;
        public ManagePlanograms managePlanogramsWindow;
        public OperatorDashboard operatorDashboardWindow;
        public PaymentProcessing paymentProcessingWindow;
        public PaymentSelect paymentSelectWindow;
        public ReceiptView receiptViewWindow;
        public RestartKiosk restartKioskWindow;
        public ScanFingerPrint scanFPWindow;
        public SearchWindow searchWindow;
        public ShoppingCart shoppingCartWindow;
        public TemperatureAlerts temperatureAlertsWindow;
        public TransactionsProcessing transactionsProcessingWindow;
        public TransactionCanceled transactionCanceledWindow;
        public UpdateRunning updateRunningWindow;

        /// <summary>
        /// Shared database wrapper. The constructor creates it before any device, because the bill
        /// validator, card reader, sensor board port and device ID are all obtained through it.
        /// </summary>
        private DBDataLayerV2Wrapper dataLayerAccess;
        #endregion

        /// <summary>
        /// Cart lines for the current purchase. It is created empty with the window and is not
        /// reset by InitProperties.
        /// </summary>
        private List<KioskUI.Types.ShoppingListItem> _shoppingCart = new List<ShoppingListItem>();
        /// <summary>
        /// Virtual vending machines. The constructor replaces this with a new empty list.
        /// </summary>
        private List<VirtualVendingMachine> _machines;
        public iFinancialManager creditHandler;

        public SensorBoardMonitor sensorBoard;

        /// <summary>
        /// Ticks every second into TimerDone. It is the only one of these four timers, together
        /// with InactivityTimer, that the constructor starts.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();
        DispatcherTimer InactivityTimer = new DispatcherTimer();
        /// <summary>
        /// Half-second timers. The constructor sets their intervals and handlers but does not start
        /// them.
        /// </summary>
        DispatcherTimer hideTimer = new DispatcherTimer();
        DispatcherTimer Keywatcher = new DispatcherTimer();

        DateTime LogsCleared;

        List<Window> hideList = new List<Window>();

        public ImageBrush logo;
        private bool dataLoaded = false;

        private NetworkConnectionManager NetworkMonitor = new NetworkConnectionManager();
        private VEJobList jobQueue = new VEJobList();

        private bool buttonsEnabled = true;
        private int timerTime = 0;
        private int processingTime = 0;
        /// <summary>
        /// Same value that InitProperties assigns again, so the field holds 300 both before and
        /// after InitProperties runs.
        /// </summary>
        private int PurchaseTimeout = 300;
        private bool genericMessageWait = false;
        private int genericMessageTime = 0;

        private int printCharWidth = 7;

        #region UI Display

        public string ReleaseBuildDate { get; set; }
        public double CurrentLoyaltyAmount { get; set; }
        public long CurrentConsumerID { get; set; }
        public long CurrentCardID { get; set; }
        /// <summary>
        /// Single-slot queue behind LoyaltySelected. It holds at most one value, because every set
        /// clears it before enqueuing.
        /// </summary>
        Queue<decimal> _loyaltySelected = new Queue<decimal>();

        /// <summary>
        /// Read-once selected loyalty amount. Setting a non-zero value stores it in the queue and
        /// copies it into LabelLoyaltySelected. Reading dequeues it, so only the first read returns
        /// it and later reads get zero until a new value is set. For example, after setting 5.00
        /// the first read gives 5.00, a second read gives 0, and LabelLoyaltySelected still shows
        /// 5.00. Setting zero clears the queue and sets the label to zero.
        /// </summary>
        public decimal LoyaltySelected
        {
            get
            {
                if (_loyaltySelected.Count > 0)
                {
                    return (_loyaltySelected.Dequeue());
                }
                else return (decimal.Zero);
            }
            set
            {
                if (value == decimal.Zero)
                {
                    LabelLoyaltySelected = value;
                    _loyaltySelected.Clear();
                }
                else
                {
                    LabelLoyaltySelected = value;
                    _loyaltySelected.Clear();
                    _loyaltySelected.Enqueue(value);
                }
            }
        }
        /// <summary>
        /// Display copy of the last value set on LoyaltySelected. Reads do not consume it, so UI
        /// code can show the amount after it has been taken.
        /// </summary>
        public decimal LabelLoyaltySelected { get; set; }
        
        /// <summary>
        /// Single-slot queue behind InsertedCashAmount. Like _loyaltySelected, it never holds more
        /// than one entry.
        /// </summary>
        Queue<int> _insertedCashAmount = new Queue<int>();
        /// <summary>
        /// Read-once inserted cash amount, with the same behaviour as LoyaltySelected. A non-zero
        /// set replaces any pending value and updates LabelInsertedCashAmount, the first read
        /// returns it, and later reads return 0. Setting 0 discards a pending amount and sets the
        /// label to 0.
        /// </summary>
        public int InsertedCashAmount
        {
            get
            {
                if (_insertedCashAmount.Count > 0)
                {
                    return (_insertedCashAmount.Dequeue());
                }
                else return (0);
            }
            set
            {
                if (value == 0)
                {
                    LabelInsertedCashAmount = 0;
                    _insertedCashAmount.Clear();
                }
                else
                {
                    LabelInsertedCashAmount = value;
                    _insertedCashAmount.Clear();
                    _insertedCashAmount.Enqueue(value);
                }
            }
        }
        /// <summary>
        /// Display copy of the inserted cash amount. It keeps its value after InsertedCashAmount
        /// has been read.
        /// </summary>
        public int LabelInsertedCashAmount { get; set; }
        public bool CashRefillMode { get; set; }
        public bool EscrowMode { get; set; }
        public double RunningTotal { get; set; }
        public int KioskFee { get; set; }
        public int KioskFeeTax { get; set; }
        public KioskFeeMode FeeMode { get; set; }
        public bool KioskFeeApplied { get; set; }

        public double LoyaltyCardBalance { get; set; }
        public string LoyaltyCardName { get; set; }

        /// <summary>
        /// Purchase totals. InitProperties sets GrandTotal to zero but leaves
        /// GrandTotalWithKioskFee at its default.
        /// </summary>
        public double GrandTotal { get; set; }
        public double GrandTotalWithKioskFee { get; set; }
        public long LastTransactionID { get; set; }
        public string LastReceiptTimestamp { get; set; }

        public int GlobalTimeout { get; set; }
        //This is the amount of time before apps timeout
        public int MaxDuplicatesInCart { get; set; }
        public int ReceiptTimeout { get; set; }
        //This is the amount of time the receipt view is displayed for

        public string ReceiptEmail { get; set; }
        public string LoyaltyEmail { get; set; }

        public string LoyaltyCardNumber { get; set; }
        public string LoyaltyCardCSV { get; set; }
        public string LoyaltyCardFirstname { get; set; }
        public string LoyaltyCardLastname { get; set; }
        public string LoyaltyCardEmail { get; set; }
        public string LoyaltyCardCell { get; set; }
        public CellPhoneCarrier LoyaltyCardCarrier { get; set; }
        public string LoyaltyCardPassword { get; set; }
        public string LoyaltyCardWebsite { get; set; }
        public bool LoyaltyIsNewUser { get; set; }
        public List<CellPhoneCarrier> Carriers { get; set; }
        public List<CustomerOption> MoreCardOptions { get; set; }
        public List<USATMoreCardAPI.PSConsumerSetting> MoreCardSettings { get; set; }

        public string AlertEmail { get; set; }
        public bool ShowCreditConfirmation { get; set; }
        public bool ShowRefillConfirmation { get; set; }

        public bool AllowOfflineTranactions { get; set; }
        public bool UnlimitedOfflineTransactions { get; set; }
        public bool CartProductsShowQuantity { get; set; }
        public bool PrinterButtonEnable { get; set; }
        public bool FingerprintsEnabled { get; set; }
        public bool TokenBalanceRequested { get; set; }

        public string KioskName { get; set; }
        public string KioskLocation { get; set; }

        /// <summary>
        /// Selectable alert intervals. They have private setters and are rebuilt by each call to
        /// InitProperties.
        /// </summary>
        public List<AlertInterval> AllEmailIntervals { get; private set; }
        public List<AlertInterval> AllPOGIntervals { get; private set; }
        public AlertInterval EmailAlertEmailInterval { get; set; }
        /// <summary>
        /// Alert schedule. InitProperties sets NextAlert one minute after the current time and sets
        /// LastAlert to the current time.
        /// </summary>
        private DateTime NextAlert;
        private DateTime LastAlert;
        public DateTime LastRestart { get; set; }
        private DateTime LastGoodEmail;
        private bool EmailFault;

        /// <summary>
        /// Screen flags. InitProperties starts with the home page in view and the config pages out
        /// of view. ConfigPagesInView controls whether card reader connection changes refresh the
        /// configuration window.
        /// </summary>
        private bool HomePageInView;
        private bool ConfigPagesInView;
        private bool ProcessingPayment;
        private bool ProcessMoreCard;
        

        /// <summary>
        /// Current screen mode. Only this class can change it, and InitProperties starts it at
        /// HOME.
        /// </summary>
        public DisplayMode CurrentDisplayMode { get; private set; }

        public bool KioskOnline { get; set; }
        public bool TransactionsEnabled { get; set; }
        public int MaxOfflinePurchase { get; set; }

        #endregion

        #region MagStripe Reader

        /// <summary>
        /// Second name for KioskOnline. Reading or writing either one affects the same value.
        /// </summary>
        public bool isOnline
        {
            get { return KioskOnline; }
            set { KioskOnline = value; }
        }

        /// <summary>
        /// Second name for TransactionsEnabled, sharing its storage. It is separate from
        /// AllowOfflineTranactions.
        /// </summary>
        public bool OfflineTransactionsAllowed
        {
            get { return TransactionsEnabled; }
            set { TransactionsEnabled = value; }
        }

        /// <summary>
        /// Separate from MaxOfflinePurchase; the two properties do not share storage.
        /// </summary>
        public int MaxOfflineSpending { get; set; }
        public iMagstripeReader MagStripeReader { get; set; }


        /// <summary>
        /// Fixed customer-facing texts for credit, loyalty and general transactions that cannot be
        /// completed while offline.
        /// </summary>
        string CreditReplenishWasOfflineMessage = "Temporarily unable to process credit card transactions. Please insert cash or try again later.";
        string CreditOfflinePurchaseMessage = "Temporarily unable to process credit card transactions.  Please try an alternate payment method.";
        string LoyaltyOfflinePurchaseMaxReachedMessage = "Unable to authorize any further purchases for this loyalty card at this time.  Please use a different loyalty card or try again later.";
        string OfflineTransactionsDisabledMessage = "Temporarily unable to process transactions at this time.  Please try again later.";

        /// <summary>
        /// Returns the ID reported by the card reader, or a setup prompt when the reader does not
        /// match the recorded hardware. A database access object is opened and disposed around the
        /// lookup. If no hardware record is found, the polled ID is returned unchanged.
        /// </summary>
        public string GetMagStripeReaderSerial()
        {
            string serialNum = "";
            using(DBDataLayerV2.DatabaseDataAccessV2 access =  new DBDataLayerV2.DatabaseDataAccessV2()){
                // Polling happens outside the try block, so an exception thrown here reaches the
                // caller. Only the lookup and the logging are guarded.
                serialNum = MagStripeReader.PollDeviceForID();
                try
                {
                    var info = access.GetHardwareInfo("MagStripeReader");
                    if (info != null)
                    {
                        // The check is a substring match, not an equality test. For example, a
                        // stored serial of "AB12-X" with a polled "AB12" keeps "AB12", while a
                        // polled "CD34" is replaced by the setup message.
                        if (!info.SerialNumber.Contains(serialNum)) serialNum = "Reader Not Ready: Run Setup";
                    }
                    logger.Info("Serial Read from CC Reader: {0}, GetMagStripeReaderSerial()", serialNum);
                }
                catch (Exception ex)
                {
                    // When the lookup fails, the error is logged and the method still returns the
                    // polled ID.
                    logger.Error(ex, "There was an error retrieving the CC reader serial from the DB", "GetMagStripeReaderSerial()");
                }
            }
            return serialNum;
        }

        /// <summary>
        /// Handles card reader connection changes. The configuration window is refreshed only while
        /// the config pages are showing. Dispatcher.Invoke runs the update on the UI thread and
        /// waits for it, because this event may be raised outside that thread.
        /// </summary>
        void MagStripeReader_MagstripeConnectionChanged(object sender, EventArgs e)
        {
            if (ConfigPagesInView)
            {
                Application.Current.Dispatcher.Invoke(() => configureKioskWindow.UpdateUI());
            }
        }

        /// <summary>
        /// Asks the card reader to reconnect. Any resulting connection change comes back through
        /// MagStripeReader_MagstripeConnectionChanged.
        /// </summary>
        public void RetryCCReader()
        {
            MagStripeReader.ReconnectReader();
        }
        #endregion

        #region Bill Validator

        public iBillValidator BillValidator { get; set; }
        #endregion

        string filename = @"C:\EvtaVanUI\EvtaVan\bin\Release\ResourceFiles\default.resx";
        /// <summary>
        /// DEX engine typed over kiosk products and planogram products. It is created together with
        /// the window.
        /// </summary>
        VEDEXEngine.DexEngine<KioskProduct, KioskPlanogramProduct> dext = new DexEngine<KioskProduct, KioskPlanogramProduct>();

        /// <summary>
        /// Builds the window and brings the kiosk up. The order matters: the data layer must exist
        /// before the devices that are read through it, and the credit handler must exist before
        /// the offline worker that receives it.
        /// </summary>
        public MainWindow()
        {
            // Must run first, so that named XAML elements such as tbMoreCardMessage exist before
            // they are used further down.
            InitializeComponent();

            ResourceFileExists();
            LastRestart = DateTime.Now;

            _machines = new List<VirtualVendingMachine>();
            dataLayerAccess = new DBDataLayerV2Wrapper();
            this.Products = new List<KioskPlanogramProduct>();
            this.ProductsLastUpdated = DateTime.MinValue;
            // The failure handler is attached before the first database write on the next line. A
            // failure event raised during that write is therefore already handled.
            dataLayerAccess.SQLConnectionFailure += new EventHandler<SQLFailureArgs>(DataLayerAccess_SQLConnectionFailure);
            dataLayerAccess.AddDEXEvent("START", DateTime.Now, 0);
            // The validator comes from the data layer and may be null. In that case it is not
            // started, and BillValidator stays null for the rest of the window's code.
            BillValidator = dataLayerAccess.getBillValidator();
            
            if (BillValidator != null)
            {
                BillValidator.Start();
            }

            // The card reader is given the shared data layer. Its mask mode is set before the
            // connection handler is attached.
            MagStripeReader = new MagTekMagnePrintScanner(dataLayerAccess);
            MagStripeReader.MaskMode = ReaderSettings.ReaderMaskMode.Mask_6_star_4;
            MagStripeReader.MagstripeConnectionChanged += MagStripeReader_MagstripeConnectionChanged;
            // The sensor board port is read from the data layer. Door open and close events are
            // wired right after it is created.
            sensorBoard = new SensorBoardMonitor(dataLayerAccess.getSensorBoardPort());
            sensorBoard.DoorOpen += new EventHandler<EventArgs>(SensorBoardMonitor_DoorOpen);
            sensorBoard.DoorClose += new EventHandler<EventArgs>(SensorBoardMonitor_DoorClose);

            // Sets creditHandler. The offline worker below receives it, so this call has to come
            // first.
            InitCreditHandler();
            // The worker shares the same network monitor that is marked online later in the
            // constructor.
            RunOfflineTransactionsWorker rotw = new RunOfflineTransactionsWorker(creditHandler, NetworkMonitor);
            rotw.Start();

            this.KeyUp += new System.Windows.Input.KeyEventHandler(MainWindow_KeyUp);
            // InitProperties seeds the baseline state. The loading and setup calls that follow run
            // after it, in this order, before the windows are configured.
            InitProperties();
            LoadImages();
            LoadSounds();
            LoadDefaults();
            setupCamera();
            showCamera();
            getBarcodeScanner();
            configureWindows();

            // FingerprintsEnabled is read only after InitProperties and LoadDefaults have run.
            // InitProperties alone leaves it false, which would skip the token password update.
            if (FingerprintsEnabled) creditHandler.UpdateTokenPassword();
            // Uses LoyaltyCardName, which InitProperties sets to "Loyalty", so the prompt reads
            // with that name unless it has been changed since.
            this.tbMoreCardMessage.Text = String.Format(String.Format("Have a new {0} card?", LoyaltyCardName));
            
            NetworkMonitor.setOnline();

            //1 second timer

            timer.Interval = new TimeSpan(0, 0, 1);
            // TimerDone runs on the UI thread once per second.
            timer.Tick += new EventHandler(TimerDone);                    
            timer.Start();

            //1 hour activity timer
            InactivityTimer.Interval = new TimeSpan(0, 1, 0,0,0);
            // The interval is constructed as days 0, hours 1, so InactivityTimerDone fires once an
            // hour.
            InactivityTimer.Tick += new EventHandler(InactivityTimerDone);
            InactivityTimer.Start();

            //1/2 second timer
            hideTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            hideTimer.Tick += new EventHandler(HideTimerDone);

            //1/2 second key watch
            Keywatcher.Interval = new TimeSpan(0, 0, 0, 0, 500);
            Keywatcher.Tick += new EventHandler(Keywatcher_Tick);

            // Starts the middleware worker after every device, handler and timer above has been
            // set up.
            KioskMiddlewareWorker.Start();

            // Brings the main window forward and gives it focus once construction is complete.
            Activate();
        }

        private void Keywatcher_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs on each hourly InactivityTimer tick and logs a message while that timer is enabled.
        /// </summary>
        private void InactivityTimerDone(object sender, EventArgs e)
        {
            if (InactivityTimer.IsEnabled)
            {
                logger.Info("Inactivity for 1 hour logged, No Activity for 1 hour");
            } 
        }

        /// <summary>
        /// Resets the session and configuration values to fixed starting values and rebuilds the
        /// alert-interval, carrier and loyalty-option lists. It is public, so calling it again
        /// resets the purchase state and replaces the lists with new ones.
        /// </summary>
        public void InitProperties()
        {
            Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            ReleaseBuildDate = String.Format("Build: {0}.{1}.{2}.{3}", v.Major, v.Minor, v.Build, v.Revision);
            // Records today's date with the time set to midnight, not the current time.
            LogsCleared = DateTime.Now.Date;

            KioskSerialID = dataLayerAccess.getDeviceID();
            CurrentLoyaltyAmount = 0;
            CurrentConsumerID = 0;
            CurrentCardID = 0;
            // Setting zero through these properties also empties their single-slot queues, so no
            // earlier amount is left to be read.
            LoyaltySelected = 0;
            InsertedCashAmount = 0;
            CashRefillMode = false;
            EscrowMode = false;
            RunningTotal = 0;
            KioskFee = 0;
            KioskFeeTax = 0;
            FeeMode = KioskFeeMode.BOTH;
            LoyaltyCardBalance = 0;
            LoyaltyCardName = "Loyalty";
            KioskFeeApplied = false;

            // GlobalTimeout and ReceiptTimeout start at 0, and the cart allows up to 9 duplicates.
            GrandTotal = 0;
            LastTransactionID = 0;
            LastReceiptTimestamp = "";
            GlobalTimeout = 0;
            PurchaseTimeout = 300;
            ReceiptTimeout = 0;
            MaxDuplicatesInCart = 9;

            LoyaltyCardNumber = "";
            LoyaltyCardCSV = "";
            LoyaltyCardFirstname = "FirstName";
            LoyaltyCardLastname = "LastName";
            LoyaltyCardEmail = "";
            LoyaltyCardCell = "";
            LoyaltyCardPassword = "";
            LoyaltyCardWebsite = "getmore.usatech.com";
            LoyaltyIsNewUser = false;

            LoyaltyEmail = "";
            AlertEmail = "";

            ShowCreditConfirmation = true;
            ShowRefillConfirmation = true;

            CartProductsShowQuantity = true;
            PrinterButtonEnable = false;
            FingerprintsEnabled = false;
            TokenBalanceRequested = false;

            KioskName = "";
            KioskLocation = "";

            // Eleven email alert choices, indexed 0 to 10 in increasing length from one minute to
            // seven days.
            AllEmailIntervals = new List<AlertInterval>();
            AllEmailIntervals.Add(new AlertInterval(0, "1 MINUTE", "1 Minute", new TimeSpan(0, 1, 0)));
            AllEmailIntervals.Add(new AlertInterval(1, "5 MINUTES", "5 Minutes", new TimeSpan(0, 5, 0)));
            AllEmailIntervals.Add(new AlertInterval(2, "10 MINUTES", "10 Minutes", new TimeSpan(0, 10, 0)));
            AllEmailIntervals.Add(new AlertInterval(3, "15 MINUTES", "15 Minutes", new TimeSpan(0, 15, 0)));
            AllEmailIntervals.Add(new AlertInterval(4, "30 MINUTES", "30 Minutes", new TimeSpan(0, 30, 0)));
            AllEmailIntervals.Add(new AlertInterval(5, "1 HOUR", "1 Hour", new TimeSpan(1, 0, 0)));
            AllEmailIntervals.Add(new AlertInterval(6, "4 HOURS", "4 Hours", new TimeSpan(4, 0, 0)));
            AllEmailIntervals.Add(new AlertInterval(7, "8 HOURS", "8 Hours", new TimeSpan(8, 0, 0)));
            AllEmailIntervals.Add(new AlertInterval(8, "12 HOURS", "12 Hours", new TimeSpan(12, 0, 0)));
            AllEmailIntervals.Add(new AlertInterval(9, "1 DAY", "1 Day", new TimeSpan(1, 0, 0, 0)));
            AllEmailIntervals.Add(new AlertInterval(10, "7 DAYS", "7 Days", new TimeSpan(7, 0, 0, 0)));
            // Picks the entry whose Value is 10. FirstOrDefault returns null if no entry has that
            // Value.
            this.EmailAlertEmailInterval = AllEmailIntervals.Where(x => x.Value == 10).FirstOrDefault();

            // Nine planogram alert choices. The 2 and 5 minute entries are appended last with
            // indices 7 and 8, so the list is not ordered by duration.
            AllPOGIntervals = new List<AlertInterval>();
            AllPOGIntervals.Add(new AlertInterval(0, "30 MINUTES", "30 Minutes", new TimeSpan(0, 30, 0)));
            AllPOGIntervals.Add(new AlertInterval(1, "1 HOUR", "1 Hour", new TimeSpan(1, 0, 0)));
            AllPOGIntervals.Add(new AlertInterval(2, "2 HOURS", "2 Hours", new TimeSpan(2, 0, 0)));
            AllPOGIntervals.Add(new AlertInterval(3, "4 HOURS", "4 Hours", new TimeSpan(4, 0, 0)));
            AllPOGIntervals.Add(new AlertInterval(4, "8 HOURS", "8 Hours", new TimeSpan(8, 0, 0)));
            AllPOGIntervals.Add(new AlertInterval(5, "12 HOURS", "12 Hours", new TimeSpan(12, 0, 0)));
            AllPOGIntervals.Add(new AlertInterval(6, "24 HOURS", "24 Hours", new TimeSpan(1, 0, 0, 0)));
            AllPOGIntervals.Add(new AlertInterval(7, "2 MINUTES", "2 Minutes", new TimeSpan(0, 2, 0)));
            AllPOGIntervals.Add(new AlertInterval(8, "5 MINUTES", "5 Minutes", new TimeSpan(0, 5, 0)));

            // The first alert becomes due one minute after initialization.
            NextAlert = DateTime.Now.Add(new TimeSpan(0, 1, 0));
            LastAlert = DateTime.Now;

            // The kiosk starts as online, with no email fault and the last good email time set to
            // the current time.
            KioskOnline = true;
            LastGoodEmail = DateTime.Now;
            EmailFault = false;
            
            HomePageInView = true;
            ConfigPagesInView = false;
            // Loyalty card processing starts enabled, and the display starts in home mode to match
            // HomePageInView.
            ProcessMoreCard = true;
            CurrentDisplayMode = DisplayMode.HOME;

            // Creates a new media player on every call. Any player created by an earlier call is
            // replaced.
            VEMediaPlayer = new MediaPlayer();

            // Sixty-two carriers with IDs 1 to 62. After the sort each ID stays with its name, so
            // lookups by ID still work, but list positions no longer match the IDs.
            Carriers = new List<CellPhoneCarrier>();
            Carriers.Add(new CellPhoneCarrier(1, "3 River Wireless"));
            Carriers.Add(new CellPhoneCarrier(2, "ACS Wireless"));
            Carriers.Add(new CellPhoneCarrier(3, "Alltel"));
            Carriers.Add(new CellPhoneCarrier(4, "AT&T"));
            Carriers.Add(new CellPhoneCarrier(5, "Bell Canada"));
            Carriers.Add(new CellPhoneCarrier(6, "Bell Mobility"));
            Carriers.Add(new CellPhoneCarrier(7, "Blue Sky Frog"));
            Carriers.Add(new CellPhoneCarrier(8, "Bluegrass Cellular"));
            Carriers.Add(new CellPhoneCarrier(9, "Boost Mobile"));
            Carriers.Add(new CellPhoneCarrier(10, "BPL Mobile"));
            Carriers.Add(new CellPhoneCarrier(11, "Carolina West Wireless"));
            Carriers.Add(new CellPhoneCarrier(12, "Cellular One"));
            Carriers.Add(new CellPhoneCarrier(13, "Cellular South"));
            Carriers.Add(new CellPhoneCarrier(14, "Centennial Wireless"));
            Carriers.Add(new CellPhoneCarrier(15, "CenturyTel"));
            Carriers.Add(new CellPhoneCarrier(16, "Cingular (Now AT&T)"));
            Carriers.Add(new CellPhoneCarrier(17, "Clearnet"));
            Carriers.Add(new CellPhoneCarrier(18, "Comcast"));
            Carriers.Add(new CellPhoneCarrier(19, "Corr Wireless Communications"));
            Carriers.Add(new CellPhoneCarrier(20, "Dobson"));
            Carriers.Add(new CellPhoneCarrier(21, "Edge Wireless"));
            Carriers.Add(new CellPhoneCarrier(22, "Fido"));
            Carriers.Add(new CellPhoneCarrier(23, "Golden Telecom"));
            Carriers.Add(new CellPhoneCarrier(24, "Helio"));
            Carriers.Add(new CellPhoneCarrier(25, "Houston Cellular"));
            Carriers.Add(new CellPhoneCarrier(26, "Idea Cellular"));
            Carriers.Add(new CellPhoneCarrier(27, "Illinois Valley Cellular"));
            Carriers.Add(new CellPhoneCarrier(28, "Inland Cellular Telephone"));
            Carriers.Add(new CellPhoneCarrier(29, "MCI"));
            Carriers.Add(new CellPhoneCarrier(30, "Metrocall"));
            Carriers.Add(new CellPhoneCarrier(31, "Metrocall 2-way"));
            Carriers.Add(new CellPhoneCarrier(32, "Metro PCS"));
            Carriers.Add(new CellPhoneCarrier(33, "Microcell"));
            Carriers.Add(new CellPhoneCarrier(34, "Midwest Wireless"));
            Carriers.Add(new CellPhoneCarrier(35, "Mobilcomm"));
            Carriers.Add(new CellPhoneCarrier(36, "MTS"));
            Carriers.Add(new CellPhoneCarrier(37, "Nextel"));
            Carriers.Add(new CellPhoneCarrier(38, "OnlineBeep"));
            Carriers.Add(new CellPhoneCarrier(39, "PCS One"));
            Carriers.Add(new CellPhoneCarrier(40, "President's Choice"));
            Carriers.Add(new CellPhoneCarrier(41, "Public Service Cellular"));
            Carriers.Add(new CellPhoneCarrier(42, "Qwest"));
            Carriers.Add(new CellPhoneCarrier(43, "Rogers AT&T Wireless"));
            Carriers.Add(new CellPhoneCarrier(44, "Rogers Canada"));
            Carriers.Add(new CellPhoneCarrier(45, "Satellink"));
            Carriers.Add(new CellPhoneCarrier(46, "Southwestern Bell"));
            Carriers.Add(new CellPhoneCarrier(47, "Sprint"));
            Carriers.Add(new CellPhoneCarrier(48, "Sumcom"));
            Carriers.Add(new CellPhoneCarrier(49, "Surewest Communications"));
            Carriers.Add(new CellPhoneCarrier(50, "T-Mobile"));
            Carriers.Add(new CellPhoneCarrier(51, "Telus"));
            Carriers.Add(new CellPhoneCarrier(52, "Tracfone"));
            Carriers.Add(new CellPhoneCarrier(53, "Triton"));
            Carriers.Add(new CellPhoneCarrier(54, "Unicel"));
            Carriers.Add(new CellPhoneCarrier(55, "US Cellular"));
            Carriers.Add(new CellPhoneCarrier(56, "Solo Mobile"));
            Carriers.Add(new CellPhoneCarrier(57, "US West"));
            Carriers.Add(new CellPhoneCarrier(58, "Verizon"));
            Carriers.Add(new CellPhoneCarrier(59, "Virgin Mobile"));
            Carriers.Add(new CellPhoneCarrier(60, "Virgin Mobile Canada"));
            Carriers.Add(new CellPhoneCarrier(61, "West Central Wireless"));
            Carriers.Add(new CellPhoneCarrier(62, "Western Wireless"));
            // Sorted by name through string.CompareTo, which is culture-sensitive. With these
            // names, "AT&T" lands after "ACS Wireless" and "Alltel".
            Carriers.Sort(delegate(CellPhoneCarrier a, CellPhoneCarrier b)
            {
                return a.CarrierName.CompareTo(b.CarrierName);
            });

            // Ten loyalty card options with IDs 1 to 10. Option 8 is a list choice and all the
            // others are true/false. Every option is created with 0 as its final argument.
            MoreCardOptions = new List<CustomerOption>();
            MoreCardSettings = new List<USATMoreCardAPI.PSConsumerSetting>();
            CustomerOption temp;
            temp = new CustomerOption(1, "Receive Promotions", "Determines if Consumer will be notified of promotions.", OptionDataType.TRUE_FALSE, 0);
            this.MoreCardOptions.Add(temp);
            temp = new CustomerOption(2, "Contact Me When Replenish Is Disabled", "Determines if Consumer will be notified when a replenishment is disabled.", OptionDataType.TRUE_FALSE, 0);
            this.MoreCardOptions.Add(temp);
            temp = new CustomerOption(3, "Contact Me When I Earn Bonus Cash", "Determines if Consumer will be notified when receiving bonus cash.", OptionDataType.TRUE_FALSE, 0);
            this.MoreCardOptions.Add(temp);
            temp = new CustomerOption(4, "Contact Me When I Earn a Replenish Bonus", "Determines if Consumer will be notified when receiving a replenishment bonus.", OptionDataType.TRUE_FALSE, 0);
            this.MoreCardOptions.Add(temp);
            temp = new CustomerOption(5, "Send Me Purchase Receipt", "Determines if Consumer will be sent a purchase receipt.", OptionDataType.TRUE_FALSE, 0);
            this.MoreCardOptions.Add(temp);
            temp = new CustomerOption(6, "Contact Me When A Replenishment Is Declined", "Determines if Consumer will be notified when a replenishment is declined.", OptionDataType.TRUE_FALSE, 0);
            this.MoreCardOptions.Add(temp);
            temp = new CustomerOption(7, "Contact Me When a Card Is Replenished", "Determines if Consumer will be notified when a card is replenished.", OptionDataType.TRUE_FALSE, 0);
            this.MoreCardOptions.Add(temp);
            temp = new CustomerOption(8, "Contact Me When My Balance Falls Below:", "Determines if Consumer will be notified when a card balance falls below the specified value.", OptionDataType.LIST, 0);
            this.MoreCardOptions.Add(temp);
            temp = new CustomerOption(9, "Donate % of replenishment bonus to charity", "Determines percentage of replenishment bonus to donate to charity.", OptionDataType.TRUE_FALSE, 0);
            this.MoreCardOptions.Add(temp);
            temp = new CustomerOption(10, "Contact Me When Replenish Credit Card is about to expire", "Determines whether Consumer will be notified about an upcoming replenishment credit card expiration.", OptionDataType.TRUE_FALSE, 0);
            this.MoreCardOptions.Add(temp);

            // Creates one consumer setting per option, in the same order, so ten options give ten
            // settings. Each setting holds the option ID and its current value as strings.
            foreach (var item in MoreCardOptions)
            {
                var temp2 = new USATMoreCardAPI.PSConsumerSetting();
                temp2.settingId = item.OptionID.ToString();
                temp2.editor = item.Value.ToString();
                this.MoreCardSettings.Add(temp2);
            }
        }
    }
}
