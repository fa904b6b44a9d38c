/*
 * Runs the kiosk's fingerprint workflow in one window: the user gives a phone number, a finger is
 * captured and compared with the templates stored for that number, and the result leads either to
 * a menu for managing a stored card or to charging the stored payment token. Each view swapped
 * into spContent raises FingerPrintEvent, and that one handler picks the next step from FPAction
 * and the sender's type. Credit-handler callbacks arrive off the UI thread and are marshalled back
 * through the dispatcher. The phone, zipcode, fingerprint ID, tokens and captured template are
 * shared fields that Start clears, and Start must run before any path that reads Operation.Mode.
 * Adding a card runs in this order: NEXT sets REGISTER_TOKEN, a card swipe raises
 * RegisterTokenReady, GenerateToken builds CurrentPaymentToken, and YES stores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NLog;
using KioskUI.Views;
using SeltaDor;
using Talmemex.Devices.Readers.FingerprintScanner;
using Talmemex.FinancialManagement;
using DBLayerV2Utilities.Utilities;
using DBDataLayerV2;
using System.Configuration;
using System.ComponentModel;

namespace KioskUI
{
    /// <summary>
    /// Carries a view's request into FingerPrintEvent. It is a plain class, not an EventArgs
    /// subclass, and each constructor sets the strings it does not take to empty rather than null.
    /// Of its fields, FingerPrintEvent reads Zipcode only in the NEXT branch and PhoneNumber only
    /// in the SCAN branch.
    /// </summary>
    public class FingerPrintEventArgs
    {
        public string PhoneNumber { get; set; }
        public string CardNumber { get; set; }
        public string Zipcode { get; set; }
        /// <summary>
        /// Selects the branch taken in FingerPrintEvent; the parameterless constructor leaves it as
        /// NONE, which matches no case there.
        /// </summary>
        public FingerPrintAction FPAction { get; set; }

        public FingerPrintEventArgs()
        {
            PhoneNumber = string.Empty;
            CardNumber = string.Empty;
            Zipcode = string.Empty;
            FPAction = FingerPrintAction.NONE;
        }

        public FingerPrintEventArgs(FingerPrintAction fpAction)
        {
            PhoneNumber = string.Empty;
            CardNumber = string.Empty;
            Zipcode = string.Empty;
            FPAction = fpAction;
        }

        public FingerPrintEventArgs(string zipcode, FingerPrintAction fpAction)
        {
            PhoneNumber = string.Empty;
            CardNumber = string.Empty;
            Zipcode = zipcode;
            FPAction = fpAction; ;
        }

        public FingerPrintEventArgs(string phone, string card, FingerPrintAction fpAction)
        {
            PhoneNumber = phone;
            CardNumber = card;
            Zipcode = string.Empty;
            FPAction = fpAction; ;
        }
    }

    /// <summary>
    /// Wraps the mode that Start stores in Operation; LoadFPView and the TIMEOUT and CANCEL
    /// branches read Mode to decide between the payment paths and the registration and management
    /// paths.
    /// </summary>
    public class FingerprintOperation
    {
        public FingerprintMode Mode { get; set; }

        public FingerprintOperation(FingerprintMode mode)
        {
            Mode = mode;
        }
    }

    /// <summary>
    /// Interaction logic for ScanFingerPrint.xaml
    /// </summary>
    public partial class ScanFingerPrint : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// DelayTimer and CurrentAction together form a one-shot deferred call, armed by
        /// StartDelayTimer and run by StepTimerDone.
        /// </summary>
        private DispatcherTimer DelayTimer;
        private Action CurrentAction;
        /// <summary>
        /// Built by GenerateToken from the generated token and written to the database only when
        /// the user answers YES.
        /// </summary>
        private PaymentTokenRecord CurrentPaymentToken;
        /// <summary>
        /// Zero means no matched record; LoadFPView resets it before matching, and GenerateToken
        /// refuses to build a token while it is zero.
        /// </summary>
        private long CurrentFingerprintID;
        private FingerprintOperation Operation;
        /// <summary>
        /// Set by VerifyScanner; CaptureFingerprint returns without capturing while it is true.
        /// </summary>
        private bool scannerFaulted;

        private DigitalPersonaFingerprintScanner Scanner;
        private MainWindow winMain;

        private iFinancialManager creditHandler;
        private DBDataLayerV2Wrapper db;

        /// <summary>
        /// Serialized template from the latest capture, set in FingerprintScanner_CaptureAdded and
        /// persisted by SaveFingerprintToDB; ResetVariablesAndViews sets it to empty.
        /// </summary>
        public String CurrentFMD { get; set; }
        public TokenData CurrentToken { get; set; }
        private String phone = String.Empty;
        private String card = String.Empty;
        private String zipcode = String.Empty;

        /// <summary>
        /// Both event sources are injected, so the constructor subscribes to them and
        /// Window_Closing unsubscribes. winMain is assigned before SetupScanner because
        /// SetupScanner's error path calls it. Operation stays null until Start is called.
        /// </summary>
        public ScanFingerPrint(MainWindow win, DigitalPersonaFingerprintScanner Scanner,
            iFinancialManager fmgr,  DBDataLayerV2Wrapper dblayer)
        {
            InitializeComponent();
            this.DelayTimer = new DispatcherTimer();
            this.DelayTimer.Tick += StepTimerDone;
            this.winMain = win;
            this.CurrentToken = null;
            this.CurrentFMD = null;

            //Credit Handler Event Handler
            this.creditHandler = fmgr;
            creditHandler.RegisterTokenReady += CreditHandler_RegisterTokenReady;
            creditHandler.ImproperTokenPaymentMethod += CreditHandler_ImproperTokenPaymentMethod;

            //DB Layer Setup
            this.db = dblayer;

            //Fingerprint Event Handlers
            SetupScanner(Scanner);

            LoadFirstView();
        }

        /// <summary>
        /// Any exception from the status check marks the scanner as faulted, shows a fault status
        /// and disables fingerprint use on the main window. A successful check clears the flag
        /// again. It runs before each capture, each comparison and each CaptureAdded notification.
        /// </summary>
        public void VerifyScanner()
        {
            try
            {
                Scanner.CheckReaderStatus();
                scannerFaulted = false;
            }
            catch (Exception ex)
            {
                scannerFaulted = true;
                logger.Error(ex, "Fingerprint scanner disconnected or faulted!  Reader can be re-enabled in the operator dashboard.");
                LoadStatusView("Fingerprint scanner disconnected or faulted!" + System.Environment.NewLine +
                        "NOTE: Configure Kiosk to re-enable reader", true, false);
                winMain.DisableFingerprintScanner();
            }
        }

        /// <summary>
        /// Central handler for every view this window creates. It always resets the main window's
        /// inactivity timer first, so any view interaction extends the session.
        /// </summary>
        private void FingerPrintEvent(object sender, FingerPrintEventArgs e)
        {
            //Resets timeout to monitor the user
            winMain.ResetGlobalTimer();

            //parse event args
            switch (e.FPAction)
            {
                // An ERROR from any view closes the window outright instead of showing a status
                // view.
                case FingerPrintAction.ERROR:
                    Close();
                    break;
                // In NORMAL mode the credit handler is returned to IDLE, which undoes the
                // REGISTER_TOKEN mode that the NEXT branch may have set. Reading Operation.Mode
                // requires that Start has run.
                case FingerPrintAction.TIMEOUT:
                    LoadStatusView("Process canceled due to timeout", false, false);

                    if (Operation.Mode == FingerprintMode.NORMAL)
                    {
                        creditHandler.Mode = OperationMode.IDLE;
                    }

                    break;
                // Stores CurrentPaymentToken, built earlier by GenerateToken, under the matched
                // fingerprint ID.
                case FingerPrintAction.YES:
                    AddPaymenToken(CurrentFingerprintID, CurrentPaymentToken);
                    break;
                // What CANCEL does depends on which view raised it. The card-registration view
                // returns to the found menu, the card-wait view also returns the credit handler to
                // IDLE in NORMAL mode, the confirmation view only reports the cancel, and any
                // other view restarts the window in NORMAL mode and hides it.
                case FingerPrintAction.CANCEL:
                    if (sender.GetType() == typeof(KioskUI.Views.FingerprintRegisterLoyaltyCard))
                    {
                        LoadFPView(LookupFingerprint(CurrentFingerprintID));
                        return;
                    }
                    else
                    if (sender.GetType() == typeof(KioskUI.Views.FingerprintCardScanWait))
                    {
                        LoadStatusView("Process canceled by user", false, false);

                        if (Operation.Mode == FingerprintMode.NORMAL)
                        {
                            creditHandler.Mode = OperationMode.IDLE;
                        }

                        break;
                    }
                    else if (sender.GetType() == typeof(KioskUI.Views.FingerprintConfirmation))
                    {
                        LoadStatusView("Process canceled by user", false, false);
                        break;
                    }

                    // Start clears every shared field, so a cancel from any other view also
                    // discards the phone, the template and the tokens gathered so far.
                    Start(new FingerprintOperation(FingerprintMode.NORMAL));
                    this.Hide();
                    break;
                case FingerPrintAction.GOBACK:
                    // Re-fetches the matched record by ID and runs it through LoadFPView again,
                    // which compares it against the current capture before rebuilding the found
                    // menu.
                    LoadFPView(LookupFingerprint(CurrentFingerprintID));
                    break;
                case FingerPrintAction.NEXT:    //Zipcode entered next
                    // REGISTER_TOKEN must be set before the card wait view appears, so the next
                    // card swipe is read as a token request and raises RegisterTokenReady.
                    zipcode = e.Zipcode;
                    creditHandler.Mode = OperationMode.REGISTER_TOKEN;
                    LoadScanCardWait();
                    break;
                case FingerPrintAction.REGISTER_CARD:
                    LoadRegisterCardView();
                    break;
                case FingerPrintAction.REGISTER_FINGERPRINT:
                    //Save fingerprint to database
                    SaveFingerprintToDB(phone);
                    LoadFPView(LookupFingerprint(phone));
                    break;
                case FingerPrintAction.SCAN:
                    // The capture is not run inside this handler; it runs 250 ms later from the
                    // DispatcherTimer tick on the UI thread, with the phone number the view
                    // supplied.
                    StartDelayTimer(() =>
                    {
                        GetFingerPrint(e.PhoneNumber);
                    }, TimeSpan.FromMilliseconds(250));
                    break;
                case FingerPrintAction.TOKEN_PAYMENT:
                    // The processing view is shown first, and AttemptPayment then performs the
                    // authorization on a worker thread.
                    LoadProcessingView();
                    AttemptPayment();
                    break;
                case FingerPrintAction.UNREGISTER_CARD:
                    // A two-step removal: coming from the found menu, it only asks for
                    // confirmation. The repeat event from the confirmation view takes the else
                    // branch and does the removal.
                    if (sender.GetType() == typeof(KioskUI.Views.FingerprintFoundMenu))
                    {
                        LoadConfirmationView("Are you sure you want to remove this payment method?", ConfirmationMode.REMOVE_PAYMENT_METHOD);
                    }
                    else 
                    {
                        // A card with pending transactions blocks removal. When CurrentToken is
                        // null, which the found-menu path leaves it, this check is skipped.
                        if (CurrentToken != null && db.TokenCardHasPendingTransactions(CurrentToken.CardID))
                        {
                            LoadStatusView(String.Format("Unable to process this request at this time.{0}{0}Unable to reach card services to remove card.",
                                Environment.NewLine), false, true);
                        }
                        else
                        {
                            // DeleteTokens receives only the fingerprint ID, and the menu is
                            // rebuilt from a fresh lookup.
                            db.DeleteTokens(CurrentFingerprintID);
                            LoadFPView(LookupFingerprint(CurrentFingerprintID));
                        }
                    }
                    break;
                case FingerPrintAction.UNREGISTER_FINGERPRINT:
                    // Uses the same confirm-then-act sequence as UNREGISTER_CARD, but deletes the
                    // whole fingerprint record.
                    if (sender.GetType() == typeof(KioskUI.Views.FingerprintFoundMenu))
                    {
                        LoadConfirmationView(String.Format("This will remove all associated payment methods as well{0}{0}Continue?",
                            Environment.NewLine), ConfirmationMode.REMOVE_FINGERPRINT);
                    }
                    else 
                    {
                        if (CurrentToken != null && db.TokenCardHasPendingTransactions(CurrentToken.CardID))
                        {
                            LoadStatusView(String.Format("Unable to process this request at this time.{0}{0}Unable to reach card services to remove card.",
                                Environment.NewLine), false, true);
                        }
                        else
                        {                            
                            RemoveFingerprintFromDB(CurrentFingerprintID);
                            LoadStatusView(String.Format("Fingerprint removed.{0}NOTE: This includes any payment information stored with this fingerprint.",
                            Environment.NewLine), false, false);
                        }
                    }
                    break;
            }
        }

        //Main function to assign a new operation for the fingerprint scanner
        public void Start(FingerprintOperation operation)
        {
            spContent.Children.Clear();

            ResetVariablesAndViews();

            LoadFirstView();

            Operation = operation;

            logger.Info(String.Format("Scanner Operating Mode: {0}", Operation.Mode.ToString()));
        }

        /// <summary>
        /// Subscribes to capture notifications. On failure it shows the fault status and disables
        /// the scanner, just as VerifyScanner does.
        /// </summary>
        private void SetupScanner(DigitalPersonaFingerprintScanner scanner)
        {
            try
            {
                this.Scanner = scanner;
                this.Scanner.CaptureAdded += FingerprintScanner_CaptureAdded;
            }
            catch(Exception ex)
            {
                logger.Error(ex, "Fingerprint scanner disconnected or faulted!  Reader can be re-enabled in the operator dashboard.");
                LoadStatusView("Fingerprint scanner disconnected or faulted!" + System.Environment.NewLine +
                        "NOTE: Configure Kiosk to re-enable reader", true, false);
                winMain.DisableFingerprintScanner();
            }
        }

        /// <summary>
        /// Stopping after the action makes each StartDelayTimer call fire once. A null action only
        /// stops the timer.
        /// </summary>
        private void StepTimerDone(object sender, EventArgs e)
        {
            if (CurrentAction != null)
            {
                CurrentAction();
            }

            DelayTimer.Stop();
        }

        /// <summary>
        /// A second call made before the tick replaces CurrentAction, so only the latest action
        /// runs.
        /// </summary>
        private void StartDelayTimer(Action action, TimeSpan delay)
        {
            DelayTimer.Interval = delay;
            CurrentAction = action;

            DelayTimer.Start();
        }

        #region Load Views
        /// <summary>
        /// The chained assignment sets phone, card, zipcode and CurrentFMD all to the empty string.
        /// Tokens and the fingerprint ID are cleared so that no later action targets the previous
        /// user's record.
        /// </summary>
        public void ResetVariablesAndViews()
        {
            spContent.Children.Clear();

            this.phone = this.card = zipcode = CurrentFMD = String.Empty;
            this.CurrentToken = null;
            this.CurrentFingerprintID = 0;
            this.CurrentToken = null;
            this.CurrentPaymentToken = null;
        }

        /// <summary>
        /// Each Load method below builds a new view, subscribes FingerPrintEvent to it and hands it
        /// to DisplayView. EnableTimeout is called only on the status, confirmation and card-wait
        /// views.
        /// </summary>
        private void LoadFirstView()
        {
            FingerprintScanStart view = new FingerprintScanStart();
            view.FingerPrintEvent += FingerPrintEvent;
            DisplayView(view);
        }
        /// <summary>
        /// IsFault and IsReturn are passed straight through to the view; every call in this class
        /// names both flags or relies on their false defaults.
        /// </summary>
        private void LoadStatusView(string message, bool IsFault = false, bool IsReturn = false)
        {
            StatusMessage view = new StatusMessage();
            view.SetText(message, IsFault, IsReturn);
            view.FingerPrintEvent += FingerPrintEvent;
            view.EnableTimeout();
            DisplayView(view);
        }

        private void LoadConfirmationView(string message, ConfirmationMode mode)
        {
            FingerprintConfirmation view = new FingerprintConfirmation(mode);
            view.SetText(message);
            view.FingerPrintEvent += FingerPrintEvent;
            view.EnableTimeout();
            DisplayView(view);
        }

        private void LoadProcessingView()
        {
            Processing view = new Processing();
            view.FingerPrintEvent += FingerPrintEvent;
            DisplayView(view);
        }

        private void LoadFoundMenu(string phone, string card)
        {
            FingerprintFoundMenu view = new FingerprintFoundMenu();
            view.UpdateUI(phone, card);
            view.FingerPrintEvent += FingerPrintEvent;
            DisplayView(view);
        }

        private void LoadNotFoundMenu()
        {
            FingerprintNotFoundMenu view = new FingerprintNotFoundMenu();
            view.FingerPrintEvent += FingerPrintEvent;
            DisplayView(view);
        }

        private void LoadRegisterCardView()
        {
            FingerprintRegisterLoyaltyCard view = new FingerprintRegisterLoyaltyCard();
            view.FingerPrintEvent += FingerPrintEvent;
            DisplayView(view);
        }

        private void LoadScanCardWait()
        {
            FingerprintCardScanWait view = new FingerprintCardScanWait();
            view.FingerPrintEvent += FingerPrintEvent;
            view.EnableTimeout();
            DisplayView(view);
        }

        /// <summary>
        /// spContent holds exactly one view; any previous view is removed before the new one is
        /// added.
        /// </summary>
        private void DisplayView(UserControl view)
        {
            spContent.Children.Clear();
            spContent.Children.Add(view);
        }

        #endregion

        #region Credit Handler Events
        /// <summary>
        /// Raised by the credit handler once a card is read in REGISTER_TOKEN mode. An empty cached
        /// card ID means the card was not usable as a loyalty card, or the kiosk is offline. For a
        /// non-empty ID, the database count decides: for example, a count of 1 means the card
        /// already belongs to another profile, -1 means the lookup failed, and 0 continues to token
        /// generation.
        /// </summary>
        private void CreditHandler_RegisterTokenReady(object sender, EventArgs e)
        {
            // The handler raises this on the card reader's thread; the views are built on the UI thread.
            if (!App.Current.Dispatcher.CheckAccess())
            {
                App.Current.Dispatcher.Invoke(() => CreditHandler_RegisterTokenReady(sender, e));
                return;
            }
            LoadProcessingView();

            // Casts to the concrete credit handler type; any other iFinancialManager
            // implementation would throw InvalidCastException here.
            String cardID = ((USATCreditHandler)creditHandler).GetCachedCardID();

            if(cardID != String.Empty)
            {
                int findCount = db.GetTokenCount(cardID);
                if (findCount > 0)
                {
                    LoadStatusView(String.Format("Unable to add this card!{0}{0}It already exists in another profile!", Environment.NewLine), false, true);
                    // Every failure branch except the online non-loyalty one returns the handler
                    // to IDLE; that one leaves the mode unchanged.
                    creditHandler.Mode = OperationMode.IDLE;
                }
                else if (findCount < 0)
                {
                    LoadStatusView("There was an error processing the request!", true, false);
                    creditHandler.Mode = OperationMode.IDLE;
                }
                else
                {
                    AttemptGenerateToken();
                }                
            }
            else if(winMain.KioskOnline)
            {
                LoadStatusView(String.Format("Card detected was not a loyalty card!{0}Please try again with a loyalty card.", Environment.NewLine), false, true);
            }
            else
            {
                LoadStatusView(String.Format("Unable to process{0}loyalty cards at this time.{1}Please try again later.", Environment.NewLine, Environment.NewLine), 
                    false, true);

                creditHandler.Mode = OperationMode.IDLE;
            }

        }

        /// <summary>
        /// Always marshals to the UI thread with Invoke, without first checking whether it is
        /// already on that thread.
        /// </summary>
        private void CreditHandler_ImproperTokenPaymentMethod(object sender, EventArgs e)
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                LoadStatusView(String.Format("Invalid card scan detected.{0}Kiosk is not processing that card type at this moment.", Environment.NewLine), false, true);
            });
        }
        #endregion

        #region Credit Actions
        private void AttemptGenerateToken()
        {
            GenerateToken();
        }

        /// <summary>
        /// Runs the authorization on a thread pool thread. Every exception, including the
        /// deliberate one for a null token, is caught inside the task, logged and shown through the
        /// dispatcher. The kiosk fee is decided as a loyalty-card fee before the grand total is
        /// converted to cents for AuthToken.
        /// </summary>
        private async void AttemptPayment()
        {
            await Task.Run(() =>
            {
                try
                {
                    if (CurrentToken != null)
                    {
                        // A token payment is a loyalty payment; its fee is authorised with it.
                        winMain.DecideKioskFee(Talmemex.Devices.Readers.MagStripeReader.CardType.Loyalty);
                        ((USATCreditHandler)creditHandler).AuthToken(CurrentToken, CurrencyUtilities.DollarsToCents(winMain.GrandTotal));
                    }
                    else
                    {
                        throw new ArgumentNullException("Authorization Token cannot be null!");
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "There was an error processing the payment token!");
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        LoadStatusView("There was an error processing the payment token!");
                    });
                }
            });
        }


        /// <summary>
        /// Switches the credit handler to INFO mode before requesting the token balance on a worker
        /// thread. An ArgumentException additionally disables the scanner and resets the main
        /// window's loyalty request screen.
        /// </summary>
        private async void AttemptLoyaltyLookup()
        {
            await Task.Run(() => {
                try
                {
                    creditHandler.Mode = OperationMode.INFO;

                    logger.Info("Instructing credit handler to lookup loyalty info via token");
                    ((USATCreditHandler)creditHandler).GetTokenBalance(CurrentToken);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "There was an error processing this request!");
                    App.Current.Dispatcher.Invoke(() => {
                        LoadStatusView(String.Format("Unable to complete this operation at this time{0}Please try again later.", Environment.NewLine));

                        if(ex is System.ArgumentException)
                        {
                            winMain.DisableFingerprintScanner();
                            winMain.ResetLoyaltyRequestScreen();
                        }
                    });
                }
            });
        }
        #endregion

        /// <summary>
        /// Generates the token on a worker thread and sets the credit handler to IDLE right after
        /// the call returns. It then requires a matched fingerprint, a non-empty entered zipcode, a
        /// non-empty token and masked track data of at least 20 characters before it asks for
        /// confirmation. Every failure is logged and shows the same generic status.
        /// </summary>
        private async void GenerateToken()
        {
            await Task.Run(() =>
            {
                try
                {
                    String serviceType = db.GetServiceEndpoint("Financial_Login");
                    String pCode = zipcode;

                    //EC-USADataServices postal code requirement:
                    if(serviceType.Contains("ec-"))
                    {
                        pCode = "77777";
                    }

                    TokenData result = ((USATCreditHandler)creditHandler).GenerateToken(pCode);
                    creditHandler.Mode = OperationMode.IDLE;

                    // This check uses the entered zipcode field, not pCode, so an empty entry
                    // fails even when the fixed postal code was sent.
                    if (CurrentFingerprintID > 0 && zipcode != String.Empty)
                    {
                        CurrentPaymentToken = new PaymentTokenRecord();
                        CurrentPaymentToken.CardID = result.CardID;
                        CurrentPaymentToken.ConsumerID = result.ConsumerID;
                        CurrentPaymentToken.FingerprintID = CurrentFingerprintID;
                        CurrentPaymentToken.MaskedTrackData = result.MaskedTrackData;
                        CurrentPaymentToken.Token = result.Token;

                        if (String.IsNullOrEmpty(CurrentPaymentToken.Token))
                        {
                            throw new ArgumentNullException("Token returned was null or empty!");
                        }

                        if (result.MaskedTrackData.Length >= 20)
                        {
                            // Takes the 19 characters starting at index 1; for example, a
                            // 20-character value yields characters 1 through 19, so the length
                            // check above keeps Substring in range.
                            String trackInfo = result.MaskedTrackData.Substring(1, 19);

                            App.Current.Dispatcher.Invoke(() =>
                            {
                                LoadConfirmationView(String.Format("Would you like to add this card{0}{1}{0}as your payment method?", Environment.NewLine, trackInfo),
                                    ConfirmationMode.ADD_PAYMENT_METHOD);
                            });
                        }
                        else
                        {
                            throw new ArgumentNullException("Masked Track number was an invalid length or null!");
                        }
                    }
                    else
                    {
                        throw new ArgumentNullException("Fingerprint ID or Zipcode null");
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Register Token attempt failed!");
                    App.Current.Dispatcher.Invoke(() => {
                        LoadStatusView("There was an error generating payment token!");
                    });
                }
            });
        }

        private void GetFingerPrint(string phoneNumber)
        {
            // The stored phone is later used by REGISTER_FINGERPRINT and validated by the ID
            // overload of LookupFingerprint.
            this.phone = phoneNumber;
            CaptureFingerprint(phoneNumber);
        }

        /// <summary>
        /// Compares each looked-up record with the current capture and acts on the first accepted
        /// match. In PAYMENTS and REPLENISHMENT modes it sets up the stored token and moves toward
        /// a charge or a balance lookup. In other modes it records the match and shows the found
        /// menu. Any null entry hides the window, and an unmatched lookup shows a no-match status
        /// or the not-found menu, depending on mode.
        /// </summary>
        private void LoadFPView(FingerPrintRecord[] result)
        {
            // Cleared first so that a pass without a match leaves no ID for later actions.
            CurrentFingerprintID = 0;
            FingerprintMode mode = this.Operation.Mode;
            var removeScanner = false;

            try
            {

                if (result != null)
                {
                    var found = false;

                    foreach (FingerPrintRecord rec in result)
                    {
                        if (rec != null)
                        {
                            int fpScore;
                            // The threshold is read for each record; a missing, non-numeric or
                            // negative setting falls back to 100000.
                            if(!int.TryParse(ConfigurationManager.AppSettings["FingerprintSensitivity"]?.ToString(), out fpScore) || fpScore < 0)
                            {
                                //// DEFAULT BASED ON TESTING
                                fpScore = 100000;
                                logger.Warn(String.Format("Unable to parse FingerprintSensitivity from config file, defaulting to {0}", fpScore));
                            }

                            // Returns -1 when the comparison cannot be made.
                            int matchResult = CompareFingerprint(rec.FingerPrint);

                            // NOTE: Low DP scores mean high match, so match is found when matchResult is <= fpScore
                            // A negative result means the comparison itself failed and never counts as a match
                            if (matchResult >= 0 && matchResult <= fpScore)
                            {
                                logger.Info(String.Format("Fingerprint comparison confidence score: {0} is within acceptable match threshold: {1}, match found", matchResult, fpScore));

                                //time stamp last used
                                DateTime fpDate = DateTime.Now.AddDays(-90);

                                //Record is too old and has past its expiration date
                                if (fpDate.CompareTo(rec.LastUsed) > 0)
                                {
                                    db.DeleteFingerprint(rec.ID);
                                    break;
                                }
                                // Update finger Print with current FMD
                                else
                                {
                                    UpdateFingerprintRecord(rec);

                                    if (mode == FingerprintMode.PAYMENTS ||
                                       mode == FingerprintMode.REPLENISHMENT)
                                    {
                                        if (rec.PaymentMethods != null)
                                        {
                                            // Only the first payment method is used; an empty
                                            // PaymentMethods array would throw
                                            // IndexOutOfRangeException, which the outer catch
                                            // reports.
                                            var token = rec.PaymentMethods[0];

                                            if (token != null)
                                            {
                                                found = true;
                                                // Writes the stored token back under this record's
                                                // ID before copying it into CurrentToken for
                                                // authorization.
                                                db.AddOrUpdateToken(token.CardID, token.Token, token.MaskedTrackData, rec.ID, token.ConsumerID);
                                                CurrentToken = new TokenData()
                                                {
                                                    CardID = token.CardID,
                                                    ConsumerID = token.ConsumerID,
                                                    MaskedTrackData = token.MaskedTrackData,
                                                    Token = token.Token
                                                };

                                                var amount = CurrencyUtilities.FormatAmount(winMain.GrandTotalWithKioskFee);
                                                // Substring(1, 19) throws
                                                // ArgumentOutOfRangeException for masked data under
                                                // 20 characters; that is an ArgumentException, so
                                                // the outer catch also disables the scanner.
                                                var conf = String.Format("{0}{1}will be charged to this card{2}{3}{2}Continue?", amount, Environment.NewLine, Environment.NewLine, token.MaskedTrackData.Substring(1, 19));

                                                // NOTE: VEND KIOSK ATTEMPTS TO PULL TRANSACTIONS
                                                // AFTER SUCCESSFUL PURCHASE
                                                // THIS ACTION MUST BY PASS THE TOKEN_PAYMENT PATH
                                                if (mode == FingerprintMode.PAYMENTS)
                                                {
                                                    // NOTE: This will fire the CreditHandler_TokenBalanceParsed, confirmation is loaded after a successful parse of the token.
                                                    // If authorization fails, OperatingMode is changed back to loyalty balance
                                                    winMain.TokenBalanceRequested = true;
                                                    logger.Info("Requesting token balance before purchase . . .");
                                                    ((USATCreditHandler)creditHandler).GetTokenBalance(CurrentToken);

                                                    // The confirmation is shown right after the balance
                                                    // request is issued, without waiting for the balance
                                                    // to return.
                                                    LoadConfirmationView(conf, ConfirmationMode.PURCHASE);
                                                }
                                                else
                                                {
                                                    LoadProcessingView();
                                                    AttemptLoyaltyLookup();
                                                }

                                                break;
                                            }
                                            else
                                            {
                                                LoadStatusView("Unable to process fingerprint payment method");
                                            }
                                        }
                                        else
                                        {
                                            LoadStatusView("No payment method associated with this fingerprint!");
                                        }

                                        // In the payment modes the first accepted match ends the
                                        // loop, even when it has no usable token.
                                        break;
                                    }

                                    // Management path: the record's PIN becomes the phone and its
                                    // first masked card becomes the menu's card line, and the
                                    // record's ID becomes the target of later unregister and token
                                    // actions.
                                    phone = rec.PIN;
                                    card = String.Empty;

                                    if (rec.PaymentMethods != null)
                                    {
                                        card = rec.PaymentMethods[0].MaskedTrackData;
                                    }

                                    CurrentFingerprintID = rec.ID;
                                    LoadFoundMenu(phone, card);

                                    found = true;
                                    break;
                                }
                            }
                            else
                            {
                                logger.Error(String.Format("Fingerprint comparison confidence score: {0} is NOT within acceptable match threshold: {1}, match not found", matchResult, fpScore));
                            }
                        }
                        else
                        {
                            // A null entry does not stop the loop, but afterwards it hides the
                            // window.
                            removeScanner = true;
                        }
                    }

                    // Because found is tested first, any null entry hides the window even when
                    // another record matched.
                    if (!found  && !removeScanner)
                    {
                        if (Operation.Mode == FingerprintMode.PAYMENTS ||
                            Operation.Mode == FingerprintMode.REPLENISHMENT)
                        {
                            LoadStatusView("No Match Found!");
                        }
                        else
                        {
                            LoadNotFoundMenu();
                        }
                    }
                    else if(removeScanner)
                    {
                        Hide();
                    }
                }
                else
                {
                    if (Operation.Mode == FingerprintMode.PAYMENTS ||
                            Operation.Mode == FingerprintMode.REPLENISHMENT)
                    {
                        LoadStatusView("No Match Found!" + Environment.NewLine + "You can register your fingerprint from the home page.");
                    }
                    else
                    {
                        LoadNotFoundMenu();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "There was an error processing this request!");
                // ArgumentException, including the ArgumentOutOfRangeException from Substring,
                // disables fingerprint use on the main window as well as showing the message.
                App.Current.Dispatcher.Invoke(() => {
                    LoadStatusView(String.Format("Unable to complete this operation at this time{0}Please try again later.", Environment.NewLine));

                    if (ex is System.ArgumentException)
                    {
                        winMain.DisableFingerprintScanner();
                    }
                });
            }
        }

        //Capture the fingerprint
        public void CaptureFingerprint(string phone)
        {
            // A faulted scanner has already shown its status view, so the method just returns.
            VerifyScanner();
            if (scannerFaulted)
            {
                return;
            }

            string status = Scanner.TryCaptureFingerprint();
            bool isTimeout = false;

            try
            {
                // Only the good-quality status leads to a lookup. The timeout status and every
                // other status throw the same exception type, and the isTimeout flag is what
                // separates them in the catch.
                if (status == "DP_QUALITY_GOOD")
                {
                    logger.Info(String.Format("Fingerprint scan successful - scanner returned: {0}", status));
                    LoadFPView(LookupFingerprint(phone));
                }
                else if (status == "DP_QUALITY_TIMED_OUT")
                {
                    isTimeout = true;
                    throw new InvalidOperationException("Fingerprint scan timed out", new Exception(String.Format("scanner returned: {0}",status)));
                }
                else
                {
                    throw new InvalidOperationException("Fingerprint scan timed out", new Exception(String.Format("scanner returned: {0}", status)));
                }
            }
            catch (ArgumentException ae)
            {
                logger.Error(ae, "Token authentication failed");
                LoadStatusView("Unable to process fingerprint payments at this time");
                winMain.DisableFingerprintScanner();
            }
            catch(Exception ex)
            {
                // A timeout only cancels the process and leaves the scanner enabled; any other
                // capture status disables it.
                if (isTimeout)
                {
                    logger.Warn(ex, String.Format("Fingerprint scan timed out - scanner returned: {0}", status));
                    LoadStatusView("Finger was not scanned in time, process canceled!");
                }
                else
                {
                    logger.Error(ex, String.Format("Fingerprint scan failed - scanner returned: {0}", status));
                    LoadStatusView(String.Format("Fingerprint scanner returned error code: {0}!", status));
                    winMain.DisableFingerprintScanner();
                }
            }
        }

        /// <summary>
        /// Runs after each capture. It stores the serialized template that SaveFingerprintToDB
        /// persists and logs the byte sizes of the current and previous captures when the info
        /// dictionaries contain them.
        /// </summary>
        private void FingerprintScanner_CaptureAdded(object sender, EventArgs e)
        {
            VerifyScanner();

            Dictionary<string, string> captureInfo = Scanner.GetCaptureInfo();
            CurrentFMD = Scanner.GetSerializedFmd();

            string bytes = string.Empty;
            if (captureInfo.TryGetValue("Bytes", out bytes))
            {
                logger.Info(String.Format("Current FMD capture from fingerprint reader: {0} bytes", bytes));
            }

            Dictionary<string, string> lastCaptureInfo = Scanner.GetLastCaptureInfo();
            bytes = string.Empty;
            if (lastCaptureInfo.TryGetValue("Bytes", out bytes))
            {
                logger.Info(String.Format("Last FMD capture from fingerprint reader: {0} bytes", bytes));
            }
        }

        /// <summary>
        /// Returns the scanner's comparison score for the stored template, or -1 when TryCompare
        /// fails; LoadFPView treats a negative score as no match.
        /// </summary>
        public int CompareFingerprint(string compareFMD)
        {
            VerifyScanner();

            int result = -1;

            if (!Scanner.TryCompare(out result, compareFMD))
            {
                logger.Error(String.Format("Fingerprint capture was unsuccessfull"));
                result = -1;
            }

            return result;
        }


        /// <summary>
        /// Saves only when the phone has at least seven digits. For example, "12-34-567" strips to
        /// "1234567" and passes, while "12-345" strips to "12345" and fails. The digit-only copy is
        /// used only for that check; the raw phone string is what gets stored with the template.
        /// Each failure shows a status view and returns false.
        /// </summary>
        public bool SaveFingerprintToDB(string phone)
        {
            bool result = false;

            if (String.IsNullOrEmpty(phone))
            {
                logger.Info(String.Format("Phone number cannot be empty!"));
                LoadStatusView("Phone number cannot be empty!");

                return result;
            }

            //Strip everything filler for saving to db
            string newPhone = new string(phone.Where(x => char.IsDigit(x)).ToArray());

            if (String.IsNullOrEmpty(newPhone) || newPhone.Length < 7)
            {
                logger.Info(String.Format("Phone number must be at least 7 digits!"));
                LoadStatusView("Phone number must be at least 7 digits!");

                return result;
            }

            try
            {
                //Save
                if (this.CurrentFMD != String.Empty)
                {
                    db.AddFingerPrint(this.CurrentFMD, phone);
                }
                else
                {
                    logger.Info(String.Format("Fingerprint save error!"));
                    LoadStatusView("Fingerprint save error!");

                    return false;
                }

                logger.Info(String.Format("Fingerprint data saved successfully!"));
                result = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Fingerprint Data Save Error");
                LoadStatusView("Fingerprint Data Save Error");
            }

            return result;
        }

        public void UpdateFingerprintRecord(FingerPrintRecord rec)
        {
            //Save
            db.UpdateFingerprint(rec);
        }

        /// <summary>
        /// Applies the same seven-digit check as SaveFingerprintToDB, then queries by the raw phone
        /// string. It returns null after validation or database errors, each of which also shows a
        /// status view, and an empty array when nothing is stored.
        /// </summary>
        public FingerPrintRecord[] LookupFingerprint(string phone)
        {
            List<FingerPrintRecord> FPs = new List<FingerPrintRecord>();

            if (String.IsNullOrEmpty(phone))
            {
                logger.Error(String.Format("Phone number was null on fingerprint lookup!"));
                LoadStatusView("Phone number cannot be empty");

                return null;
            }

            //Strip everything filler for saving to db
            string newPhone = new string(phone.Where(x => char.IsDigit(x)).ToArray());

            if (String.IsNullOrEmpty(newPhone) || newPhone.Length < 7)
            {
                logger.Error(String.Format("Phone number was too short on fingerprint lookup!"));
                LoadStatusView("Phone number must be 7 digits long!");

                return null;
            }

            try
            {

                //Return Data
                var lookup = from x in db.GetFingerPrints(phone)
                             select x;

                foreach (FingerPrintRecord r in lookup)
                {
                    FPs.Add(r);
                }

                logger.Info(String.Format("{0} fingerprints found on lookup", lookup.Count().ToString()));
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Fingerprint Lookup Error!");
                LoadStatusView("Fingerprint Lookup Error!");

                return null;
            }

            return FPs.ToArray();
        }

        /// <summary>
        /// Validates the stored phone field rather than fpID; that field is set by GetFingerPrint
        /// or by a management-mode match. It returns a one-element array holding the record for
        /// fpID, so LoadFPView re-compares just that record with the current capture. GOBACK,
        /// CANCEL, UNREGISTER_CARD and AddPaymenToken all use it.
        /// </summary>
        public FingerPrintRecord[] LookupFingerprint(long fpID)
        {
            if (String.IsNullOrEmpty(phone))
            {
                logger.Error(String.Format("Phone number was null on fingerprint lookup!"));
                LoadStatusView("Phone number cannot be empty");

                return null;
            }

            //Strip everything filler for saving to db
            string newPhone = new string(phone.Where(x => char.IsDigit(x)).ToArray());

            if (String.IsNullOrEmpty(newPhone) || newPhone.Length < 7)
            {
                logger.Error(String.Format("Phone number was too short on fingerprint lookup!"));
                LoadStatusView("Phone number must be 7 digits long!");

                return null;
            }

            try
            {
                return new FingerPrintRecord[]
                {
                   db.GetFingerprint(fpID)
                };
            }
            catch(Exception ex)
            {
                logger.Error(ex, "Fingerprint Lookup Error!");
                LoadStatusView("Fingerprint Lookup Error!");

                return null;
            }
        }

        public void RemoveFingerprintFromDB(long fpID)
        {
            db.DeleteFingerprint(fpID);
        }

        /// <summary>
        /// Removes one card for a fingerprint, whereas the UNREGISTER_CARD branch calls
        /// DeleteTokens with only the fingerprint ID.
        /// </summary>
        public void DeleteToken(long fpID, String cardID)
        {
            db.DeleteToken(fpID, cardID);
        }

        /// <summary>
        /// Stores the card under the fingerprint and rebuilds the found menu from a fresh lookup. A
        /// null card throws NullReferenceException inside the try and shows the failure status.
        /// </summary>
        public void AddPaymenToken(long fpID, PaymentTokenRecord card)
        {
            try
            {
                db.AddOrUpdateToken(card.CardID, card.Token, card.MaskedTrackData, fpID, card.ConsumerID);
                LoadFPView(LookupFingerprint(CurrentFingerprintID));
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Unable to register payment method with fingerprint");
                LoadStatusView("Unable to register payment method!");
            }
        }

        /// <summary>
        /// Detaches this window from the injected scanner and credit handler, so their later events
        /// no longer reach a closed window.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.Scanner.CaptureAdded -= FingerprintScanner_CaptureAdded;
            creditHandler.RegisterTokenReady -= CreditHandler_RegisterTokenReady;
            creditHandler.ImproperTokenPaymentMethod -= CreditHandler_ImproperTokenPaymentMethod;
        }
    }
}
