/*
 * Runs the kiosk main window's shopping cart and the housekeeping around it. Scanned barcodes are
 * matched against the cached Products list. A matched product is refused while its refrigeration
 * area reports a shutdown; otherwise it is added or its quantity is raised. Every add or remove
 * through addItemToCart or removeItemFromCart recomputes the card reader's authorization in
 * checkCart, and an empty cart returns the reader to IDLE. Other methods refresh the product
 * cache, prune stored logs, read a registry client ID, open the fingerprint manager and read
 * messages from an XML resource file, creating that file on first use. Small argument and value
 * types follow for window switching, sounds, alert intervals, phone carriers and customer options.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using DBDataLayerV2;
using DBLayerV2Utilities.Utilities;
using KioskUI.Types;
using KioskUI.Views;
using Microsoft.Win32;
using NLog;
using SeltaDor;
using Talmemex.Devices.Readers.BarcodeScanner;
using Talmemex.Devices.Readers.FingerprintScanner;
using Talmemex.FinancialManagement;

namespace KioskUI
{
    public partial class MainWindow : Window
    {
        #region Click events

        /// <summary>
        /// The application closes only when the CloseOnHome option exists and its value is exactly
        /// the string "True", compared case-sensitively. A missing option or any other value leaves
        /// the Home button doing nothing.
        /// </summary>
        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            using (var db = new DatabaseDataAccessV2())
            {
                var option = db.GetOption("CloseOnHome");

                if(option != null)
                {
                    if(option.OptionValue == "True")
                    {
                        Application.Current.Shutdown();
                    }
                }
            }
        }

        /// <summary>
        /// Clicks are ignored while buttonsEnabled is false, so the cart cannot be opened
        /// mid-operation.
        /// </summary>
        private void btnCartCheckout_Click(object sender, RoutedEventArgs e)
        {
            if (buttonsEnabled)
            {
                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.SHOPPING_CART));
            }
        }

        private void btnLoyalty_Click(object sender, RoutedEventArgs e)
        {
            if (buttonsEnabled)
            {
                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_REQUEST));
            }
        }

        #endregion

        #region Shopping List Controls
        /// <summary>
        /// Returns the live list, not a copy. Code that changes it directly skips ResetGlobalTimer
        /// and checkCart, so the reader's authorization amount is not recomputed.
        /// </summary>
        public List<ShoppingListItem> CurrentShoppingCart
        {
            get { return _shoppingCart; }
            private set { _shoppingCart = value; }
        }

        /// <summary>
        /// Passes straight through to creditHandler; this window keeps no separate copy of the
        /// flag.
        /// </summary>
        public bool HasPendingOfflineTransactions
        {
            get { return creditHandler.HasPendingOfflineTransactions; }
            set { creditHandler.HasPendingOfflineTransactions = value; }
        }

        public bool OfflineTransactionsInProgress { get; set; }

        /// <summary>
        /// Appends without merging, so the caller must check for an existing line with the same
        /// product. The barcode handler does this before calling. Afterwards the idle timer
        /// restarts and the authorization is recomputed.
        /// </summary>
        public void addItemToCart(ShoppingListItem item)
        {
            _shoppingCart.Add(item);
            ResetGlobalTimer();
            checkCart();
        }

        /// <summary>
        /// Matches by product ID, not by reference, so every line for that product is removed. This
        /// is why the barcode handler can pass a freshly built item to drop an existing cart line.
        /// </summary>
        public void removeItemFromCart(ShoppingListItem item)
        {
            _shoppingCart.RemoveAll(x => x.CartItem.Product.ID == item.CartItem.Product.ID);
            ResetGlobalTimer();
            checkCart();
        }

        /// <summary>
        /// Sets the reader to IDLE directly, which is the same result checkCart would give for an
        /// empty list. The idle timer is not reset and no sound is played.
        /// </summary>
        public void emptyCart()
        {
            _shoppingCart.Clear();
            creditHandler.Mode = OperationMode.IDLE;

        }

        /// <summary>
        /// Same as emptyCart, but it also plays the cancel sound and logs the cancellation.
        /// </summary>
        public void emptyCartWithSound()
        {
            _shoppingCart.Clear();
            creditHandler.Mode = OperationMode.IDLE;
            PlaySound(new SoundPlayArgs(Sound.TRANSACTION_CANCELED));
            logger.Info($"Cart was emptied and transaction canceled");
        }

        /// <summary>
        /// Rebuilds the total from the whole cart on each call rather than adjusting it, so
        /// repeated calls after any change give the same amount.
        /// </summary>
        public void checkCart()
        {
            if (CurrentShoppingCart.Count() > 0)
            {
                int cost = 0;
                foreach (ShoppingListItem item in CurrentShoppingCart)
                {
                    // Prices are summed in whole cents: price 1.25 plus tax 0.10 at quantity 2
                    // gives 270. Each line is rounded to the cent, so 1.99 + 0.08 gives 207 even
                    // though the double lands just under it.
                    cost += ((item.CartItem.Price + item.CartItem.TaxAmount) * item.Quantity).DollarsToCents();
                }
                // The amount is in cents, as summed above; the fee is set separately below.
                creditHandler.AuthAmount = cost;
                // Kiosk fee amount + Kiosk fee tax amount
                creditHandler.AuthFee = KioskFeeApplied ? KioskFee + KioskFeeTax : 0;
                // The reader is switched to AUTHORIZE only while the cart holds at least one item. An
                // empty cart always sends it back to IDLE, so it is never authorised for zero.
                creditHandler.Mode = OperationMode.AUTHORIZE;
            }
            else
            {
                creditHandler.Mode = OperationMode.IDLE;
            }
        }
        #endregion

        #region Barcode Handling
        /// <summary>
        /// Handlers are attached before Start so that no connection or scan event raised during
        /// start-up is missed. The COM port comes from the data layer.
        /// </summary>
        private void getBarcodeScanner()
        {
            ComPortScanner scanner = new ComPortScanner(dataLayerAccess.getBarcodePort());
            scanner.BarcodeConnected += Scanner_BarcodeConnected;
            scanner.BarcodeConnectionFailed += Scanner_BarcodeConnectionFailed;
            scanner.BarcodeDisconnected += Scanner_BarcodeDisconnected;
            scanner.BarcodeScanned += Scanner_BarcodeScanned;

            scanner.Start();
        }

        // Refresh the cache and apply new products.
        public void GetAllKioskPlanogramProductsCached(TimeSpan? timeToLive = null)
        {
            // With the default one-minute lifetime, a cache filled at 10:00:00 is reused for a
            // call at 10:00:30 and reloaded on a call at 10:01:01.
            timeToLive = timeToLive ?? new TimeSpan(0,1,0); // 1 minute;

            if (DateTime.Now > ProductsLastUpdated + timeToLive)
            {
                // The timestamp is set before the fetch, so if the fetch throws, the next attempt
                // still waits a full lifetime.
                ProductsLastUpdated = DateTime.Now;
                Products = KioskProductPlanogramHelper.GetAllKioskPlanogramProducts();
            }
        }

        public void RemoveOldLogs(TimeSpan? delay = null)
        {
            // Defaults to one hour between prune runs.
            delay = delay ?? new TimeSpan(0, 1, 0, 0);  // 1 hour;

            try
            {

                // Pruning runs only while the display is IDLE and at least the delay has passed
                // since the last run. The identity line is logged first, so each run leaves a
                // record of which kiosk it was.
                if (CurrentDisplayMode == DisplayMode.IDLE && DateTime.Now > LogsCleared + delay)
                {
                    logger.Info($"Kiosk Name: {KioskName}, Kiosk Location: {KioskLocation}, Teamviewer ID: {GetTeamViewerID()}, Kiosk ID: {KioskSerialID}");

                    // Updated before the delete, so a failed delete is not retried until the next
                    // interval.
                    LogsCleared = DateTime.Now;
                    // Keeps the last 24 hours: a run at 12:00 deletes entries older than 12:00 the
                    // previous day.
                    DateTime deleteDate = DateTime.Now.Subtract(new TimeSpan(24, 0, 0));

                    using (var db = new DatabaseDataAccessV2())
                    {
                        db.DeleteLogsFromDate(deleteDate);
                    }

                    logger.Info($"Removed Logs older than {deleteDate.ToString()}");
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so the caller's loop keeps running.
                logger.Error(ex, "There was an error removing old logs");
            }

        }


        /// <summary>
        /// Scans are acted on only in CHECKOUT, IDLE or SEARCH modes and while no payment window is
        /// open. Otherwise the scan is only logged and the idle timer is reset. An unknown barcode
        /// still plays the scan sound and opens the cart view.
        /// </summary>
        private void Scanner_BarcodeScanned(object sender, BarcodeScannerEventArgs e)
        {
            logger.Info($"Barcode Scanner Scanned, Current Operating Mode: {CurrentDisplayMode}");
            if (CurrentDisplayMode == DisplayMode.CHECKOUT ||
                CurrentDisplayMode == DisplayMode.IDLE ||
                CurrentDisplayMode == DisplayMode.SEARCH)
            {
                if (paymentProcessingWindow == null)
                {
                    // Takes the first product whose barcode list contains the scanned string; if
                    // several share it, list order decides.
                    KioskPlanogramProduct item = Products.Where(a => a.Product.Barcodes.Contains(e.BarcodeString)).FirstOrDefault();

                    // Only proceed when a matching product is found.
                    if (item != null)
                    {
                        // A quantity-one line used either to add the product or, in the shutdown
                        // branch, as the key for removing it by product ID.
                        ShoppingListItem tempItem = new ShoppingListItem(1, item);
                        ShoppingListItem cartItem = CurrentShoppingCart.FirstOrDefault(y => y.CartItem.Product.ID == item.Product.ID);

                        // Check if frozen product is in a shutdown area
                        var temperature = sensorBoard.GetTemperatures().Where(x => x.AreaId == item.AreaId).FirstOrDefault();
                        // An AreaId of 0, or no temperature reading for the area, skips the
                        // shutdown check, and the product is added normally.
                        if (item.AreaId != 0 && temperature != null && temperature.IsShutdown)
                        {
                            // The message goes through the application dispatcher. The
                            // three-second wait runs inside that call, so it holds the dispatcher
                            // before the handler logs and continues.
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                ShowMessage("Unable to add product! This product has been blocked due to high temperature in the containing refrigeration unit!");
                                Task.Delay(3000).Wait();
                            });
                            logger.Warn("Unable to add product {0} to cart - Blocked due to high temperature in Area#{1}", item.Product.Name, item.AreaId);

                            // If the product was already in the cart, every line for it is
                            // removed, so a blocked item cannot remain in the purchase.
                            if (cartItem != null)
                            {
                                removeItemFromCart(tempItem);
                            }
                        }
                        else
                        {
                            // A new product gets one line. A repeat scan raises that line's
                            // quantity by one, up to MaxDuplicatesInCart; further scans at the
                            // limit change nothing.
                            if (cartItem == null)
                            {
                                addItemToCart(tempItem);
                            }
                            else if (cartItem.Quantity < MaxDuplicatesInCart)
                            {
                                cartItem.setNewQuantity(cartItem.Quantity + 1);
                            }
                        }
                    }

                    // Plays and switches to the cart whether or not a product matched, as long as
                    // the mode and payment checks above passed.
                    PlaySound(new SoundPlayArgs(Sound.BARCODE));

                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.SHOPPING_CART));
                    });
                }
            }

            // Runs for every scan, including those ignored because of mode or an open payment
            // window.
            ResetGlobalTimer();
        }

        private void Scanner_BarcodeDisconnected(object sender, BarcodeScannerEventArgs e)
        {

        }

        private void Scanner_BarcodeConnectionFailed(object sender, BarcodeScannerEventArgs e)
        {

        }

        private void Scanner_BarcodeConnected(object sender, BarcodeScannerEventArgs e)
        {

        }

        #endregion

        #region Outstanding event handlers

        private void btnSetupMoreCard_Click(object sender, RoutedEventArgs e)
        {
            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_CARD_DIRECTOR));
        }

        /// <summary>
        /// One static NLog logger shared by all MainWindow instances and by every part of this
        /// partial class.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();


        private void btnFingerprintManager_Click(object sender, RoutedEventArgs e)
        {
            ShowfingerprintManager(new FingerprintOperation(FingerprintMode.NORMAL));
        }
        #endregion

        #region Loyalty section management

        /// <summary>
        /// Opens the keyboard popup tagged as the first-name step of loyalty signup, then blanks
        /// every signup field. The carrier is reset to ID 0 with an empty name.
        /// </summary>
        private void StartLoyaltyCardSignup()
        {
            keyboardPopupWindow.UpdateUI();
            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.KEYBOARD_POPUP, KeyboardReturnType.LOYALTY_CARD_FIRSTNAME));
            LoyaltyCardFirstname = "";
            LoyaltyCardLastname = "";
            LoyaltyCardNumber = "";
            LoyaltyCardCSV = "";
            LoyaltyCardEmail = "";
            LoyaltyCardCarrier = new CellPhoneCarrier(0, "");
            LoyaltyCardCell = "";
            LoyaltyCardPassword = "";
        }

        #endregion

        #region Teamviewer

        // Returns Teamviewer ID from registry
        public string GetTeamViewerID()
        {
            // Stays empty when the key is missing or any step throws; the empty catch below
            // returns it unchanged.
            string id = string.Empty;
            string registryKeyPath = @"SOFTWARE\TeamViewer";
            try
            {
                RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKeyPath);
                if (registryKey != null)
                {
                    registryKey.GetAccessControl();

                    var value = registryKey.GetValue("ClientID");
                    id = "";

                    // A missing ClientID value makes ToString throw, which the catch turns into an
                    // empty result.
                    char[] arr = value.ToString().ToCharArray();

                    // Inserts a space before every third character after the first, so 123456789
                    // becomes "123 456 789".
                    for (int i = 0; i < arr.Length; i++)
                        if (i % 3 == 0 && i > 0)
                            id += " " + arr[i];
                        else
                            id += arr[i];

                    registryKey.Close();
                }
            }
            catch
            {
            }

            return id;
        }


        #endregion

        #region Other Events or Event Handlers

        /// <summary>
        /// Closing this window ends the whole application, not just the window.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            btnProductSearch.Focus();
        }
        #endregion
        #region Fingerprint Methods

        /// <summary>
        /// The scanner and the fingerprint window are created once and then reused. Each call
        /// resets the window's state before starting the requested operation, and then shows it on
        /// top.
        /// </summary>
        public void ShowfingerprintManager(FingerprintOperation operation)
        {
            if (scanner == null)
                scanner = new DigitalPersonaFingerprintScanner();

            if (scanFPWindow == null)
            {
                scanFPWindow = new ScanFingerPrint(this, scanner, creditHandler, dataLayerAccess);
            }

            scanFPWindow.ResetVariablesAndViews();
            scanFPWindow.Start(operation);
            scanFPWindow.Show();
            scanFPWindow.Topmost = true;
        }
        #endregion

        #region Resource File Management

        /// <summary>
        /// Returns the text at Messages/name/value in the resource file. The file is created with
        /// defaults first if it is missing. A missing node throws inside the try, which is logged,
        /// and an empty string is returned.
        /// </summary>
        private string GetMessage(string name)
        {
            string value = String.Empty;
            XmlDocument doc = new XmlDocument();
            // With no resolver, the document resolves no external DTDs or entities while loading.
            doc.XmlResolver = null;
            if (ResourceFileExists())
            {
                try
                {
                    doc.Load(filename);
                    value = doc.SelectSingleNode("Messages").SelectSingleNode(name).SelectSingleNode("value").InnerText;
                }
                catch (Exception ex)
                {
                    logger.Error("Unable to load " + name + " from resource file: " + ex.Message);
                }
            }
            return value;
        }

        /// <summary>
        /// Returns true at once if the file exists, without checking its contents. Otherwise it
        /// writes a default file and returns false only if that write fails.
        /// </summary>
        private bool ResourceFileExists()
        {
            bool returnval = true;

            XmlDocument doc = new XmlDocument();

            if (!File.Exists(filename))
            {
                try
                {
                    // Builds a Messages root with one child per message, each holding a value
                    // element whose text is the matching property's current value. These are the
                    // paths GetMessage reads.
                    XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
                    doc.AppendChild(xmldecl);

                    XmlElement root = doc.CreateElement("Messages");

                    XmlElement creditReplenishWasOfflineMessage = doc.CreateElement("CreditReplenishWasOfflineMessage");
                    XmlElement creditReplenishWasOfflineMessageValue = doc.CreateElement("value");
                    creditReplenishWasOfflineMessageValue.InnerText = CreditReplenishWasOfflineMessage;
                    root.AppendChild(creditReplenishWasOfflineMessage);
                    creditReplenishWasOfflineMessage.AppendChild(creditReplenishWasOfflineMessageValue);

                    XmlElement creditOfflinePurchaseMessage = doc.CreateElement("CreditOfflinePurchaseMessage");
                    XmlElement creditOfflinePurchaseMessageValue = doc.CreateElement("value");
                    creditOfflinePurchaseMessageValue.InnerText = CreditOfflinePurchaseMessage;
                    root.AppendChild(creditOfflinePurchaseMessage);
                    creditOfflinePurchaseMessage.AppendChild(creditOfflinePurchaseMessageValue);

                    XmlElement loyaltyOfflinePurchaseMaxReachedMessage = doc.CreateElement("LoyaltyOfflinePurchaseMaxReachedMessage");
                    XmlElement loyaltyOfflinePurchaseMaxReachedMessageValue = doc.CreateElement("value");
                    loyaltyOfflinePurchaseMaxReachedMessageValue.InnerText = LoyaltyOfflinePurchaseMaxReachedMessage;
                    root.AppendChild(loyaltyOfflinePurchaseMaxReachedMessage);
                    loyaltyOfflinePurchaseMaxReachedMessage.AppendChild(loyaltyOfflinePurchaseMaxReachedMessageValue);

                    XmlElement offlineTransactionsDisabledMessage = doc.CreateElement("OfflineTransactionsDisabledMessage");
                    XmlElement offlineTransactionsDisabledMessageValue = doc.CreateElement("value");
                    offlineTransactionsDisabledMessageValue.InnerText = OfflineTransactionsDisabledMessage;
                    root.AppendChild(offlineTransactionsDisabledMessage);
                    offlineTransactionsDisabledMessage.AppendChild(offlineTransactionsDisabledMessageValue);

                    doc.AppendChild(root);

                    var fileinfo = new FileInfo(filename);

                    fileinfo.Directory.Create(); // If the directory already exists, this method does nothing.

                    // Saving after the directory is created lets a first run succeed even when the
                    // folder does not exist yet.
                    doc.Save(filename);
                }
                catch (Exception ex)
                {
                    logger.Error("Unable to load resource file: " + ex.Message);
                    returnval = false;
                }
            }

            return returnval;
        }

        #endregion
    }  // END PARTIAL

    #region Public Enums
        /// <summary>
        /// Carries which view to show and its context to showWindow. The properties have private
        /// setters, so they change only through the constructors or setAllOperations.
        /// </summary>
        public class WindowOperationArgs : EventArgs
    {
        /// <summary>
        /// Each value names a view or action that a WindowOperationArgs can request.
        /// </summary>
        public enum Operations
        {
            CARD_SWIPE_ANIMATION,
            CASH_CONTINUE,
            CASH_PAYMENT,
            CASH_READY,
            CONFIGURE_KIOSK,
            CREDIT_APPROVED,
            CREDIT_DECLINED,
            DEBUGGER_VIEW,
            DEX_VIRTUAL_MACHINES,
            EMAIL_RECEIPT,
            GENERIC_POPUP,
            KEYBOARD_POPUP,
            KEYPAD_POPUP,
            LOYALTY_CARD_CARRIER,
            LOYALTY_CARD_COMM_SELECT,
            LOYALTY_CARD_COMPLETED,
            LOYALTY_CARD_CONFIRMATION,
            LOYALTY_CARD_DIRECTOR,
            LOYALTY_CARD_EMAIL,
            LOYALTY_CARD_PASSWORD,
            LOYALTY_DECLINED,
            LOYALTY_FUNDS,
            LOYALTY_INFO,
            LOYALTY_PAYMENT,
            LOYALTY_REQUEST,
            LOYALTY_REFILL,
            MANAGE_PLANOGRAMS,
            OPERATOR_DASHBOARD,
            PAYMENT_PROCESSING,
            PAYMENT_SELECT,
            RECEIPT,
            RESTART_KIOSK,
            PRODUCT_SEARCH,
            SHOPPING_CART,
            TEMPERATURE_ALERTS,
            TRANSACTION_CANCELED,
            RESET_CART,
            EMPTY_CART,
            HOME
        }

        private Operations _windowOperation;
        public Operations WindowOperation
        {
            get
            {
                return _windowOperation;
            }
            private set
            {
                _windowOperation = value;
            }
        }

        private PaymentMode _payMode;
        public PaymentMode PayMode
        {
            get
            {
                return _payMode;
            }
            private set
            {
                _payMode = value;
            }
        }

        private CardSwipeDetectionType _detectedCardType;
        public CardSwipeDetectionType DetectedCardType
        {
            get
            {
                return _detectedCardType;
            }
            private set
            {
                _detectedCardType = value;
            }
        }

        private double _approvedAmount;
        public double ApprovedAmount
        {
            get
            {
                return _approvedAmount;
            }
            private set
            {
                _approvedAmount = value;
            }
        }

        private KeyboardReturnType _kbReturnType;
        public KeyboardReturnType KBReturnType
        {
            get
            {
                return _kbReturnType;
            }
            private set
            {
                _kbReturnType = value;
            }
        }

        /// <summary>
        /// Overwrites operation, payment mode, card type and amount at once; the keyboard return
        /// type is left as it was.
        /// </summary>
        public void setAllOperations(Operations op, PaymentMode paymentType, CardSwipeDetectionType cardType, double amount)
        {
            this.WindowOperation = op;
            this.PayMode = paymentType;
            this.DetectedCardType = cardType;
            this.ApprovedAmount = amount;
        }

        /// <summary>
        /// Constructors fill any value not passed with the defaults: CARDS_ONLY payment, CREDIT
        /// card type, RECEIPT_EMAIL keyboard return and a zero amount.
        /// </summary>
        public WindowOperationArgs(Operations op)
        {
            this.WindowOperation = op;
            this.PayMode = PaymentMode.CARDS_ONLY;
            this.DetectedCardType = CardSwipeDetectionType.CREDIT;
            this.KBReturnType = KeyboardReturnType.RECEIPT_EMAIL;
            this.ApprovedAmount = 0.0;
        }

        public WindowOperationArgs(Operations op, PaymentMode paymentType)
        {
            this.WindowOperation = op;
            this.PayMode = paymentType;
            this.DetectedCardType = CardSwipeDetectionType.CREDIT;
            this.KBReturnType = KeyboardReturnType.RECEIPT_EMAIL;
            this.ApprovedAmount = 0.0;
        }

        public WindowOperationArgs(Operations op, PaymentMode paymentType, double amount)
        {
            this.WindowOperation = op;
            this.PayMode = paymentType;
            this.DetectedCardType = CardSwipeDetectionType.CREDIT;
            this.KBReturnType = KeyboardReturnType.RECEIPT_EMAIL;
            this.ApprovedAmount = amount;
        }

        public WindowOperationArgs(Operations op, CardSwipeDetectionType cardType)
        {
            this.WindowOperation = op;
            this.PayMode = PaymentMode.CARDS_ONLY;
            this.DetectedCardType = cardType;
            this.KBReturnType = KeyboardReturnType.RECEIPT_EMAIL;
            this.ApprovedAmount = 0.0;
        }

        public WindowOperationArgs(Operations op, KeyboardReturnType rType)
        {
            this.WindowOperation = op;
            this.PayMode = PaymentMode.CARDS_ONLY;
            this.DetectedCardType = CardSwipeDetectionType.CREDIT;
            this.KBReturnType = rType;
            this.ApprovedAmount = 0.0;
        }
    }

    /// <summary>
    /// Carries the single sound a PlaySound call should play.
    /// </summary>
    public class SoundPlayArgs : EventArgs
    {
        private Sound _playSound;
        public Sound PlaySound
        {
            get
            {
                return _playSound;
            }
            set
            {
                _playSound = value;
            }
        }

        public SoundPlayArgs(Sound soundToPlay)
        {
            PlaySound = soundToPlay;
        }
    }

    /// <summary>
    /// An immutable entry pairing a numeric key, a keyword and a description with its delay.
    /// </summary>
    public class AlertInterval
    {
        public int Value { get; private set; }
        public string Keyword { get; private set; }
        public string Description { get; private set; }
        public TimeSpan Delay { get; private set; }
        public AlertInterval(int key, string keyword, string description, TimeSpan time)
        {
            Value = key;
            Keyword = keyword;
            Description = description;
            Delay = time;
        }
    }

    /// <summary>
    /// Immutable carrier ID and name; signup uses ID 0 with an empty name as the cleared value.
    /// </summary>
    public class CellPhoneCarrier
    {
        public int CarrierID { get; private set; }
        public string CarrierName { get; private set; }

        public CellPhoneCarrier(int ID, string name)
        {
            this.CarrierID = ID;
            this.CarrierName = name;
        }
    }

    /// <summary>
    /// Immutable option record set entirely through the constructor.
    /// </summary>
    public class CustomerOption
    {
        public int OptionID { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public OptionDataType Type { get; private set; }
        public int Value { get; private set; }

        public CustomerOption(int ID, string name, string desc, OptionDataType type, int value)
        {
            OptionID = ID;
            Name = name;
            Description = desc;
            Type = type;
            Value = value;
        }
    }
    #endregion
}
