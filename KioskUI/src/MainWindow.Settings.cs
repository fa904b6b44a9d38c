/*
 * Loads, applies and saves the kiosk's settings, and connects the window to its payment, sound,
 * image, fingerprint and door-sensor devices. LoadDefaults adds any missing option rows from a
 * built-in default list, reads the table again and copies each row into window properties.
 * UpdateOptions writes those properties back to the rows that already exist. Both methods use the
 * same canonical names and the exact "TRUE"/"FALSE" text for flags. InitCreditHandler picks a
 * payment handler from the stored financial credential and subscribes the window to its events; it
 * must run before LoadDefaults or UpdateOptions, because both push the offline spending cap into
 * that handler. Work that can arrive from other threads, such as sound playback and door events,
 * is sent through the application dispatcher.
 */
using DBDataLayerV2;

using DBLayerV2Utilities.Utilities;

using KioskMiddleware.Webservice.Client;
using NLog;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Application = System.Windows.Application;

using SeltaDor;


namespace KioskUI
{
    public partial class MainWindow
    {
        #region METHODS

        /// <summary>
        /// Builds a new brush from LOGO.png in an Images folder two directory levels above the
        /// working directory and paints rectLogo with it. The brush is also kept in the logo field,
        /// which UpdateImages reuses later without reading the disk again.
        /// </summary>
        public void LoadImages()
        {
            logo = new ImageBrush();
            // Worked example: a working directory of C:\kiosk\bin\Release gives C:\kiosk\bin from
            // GetParent and C:\kiosk from Parent, so the file read is C:\kiosk\Images\LOGO.png.
            // The working directory must be at least two levels below the drive root; otherwise
            // one of these steps returns null and the chain throws.
            string currentPath = Directory.GetParent(Environment.CurrentDirectory).Parent.FullName;
            //Load logo, in case of being changed.
            currentPath = currentPath + "\\Images\\";
            BitmapImage myResourceImage = new BitmapImage();
            myResourceImage.BeginInit();
            // OnLoad decodes the whole file during EndInit and keeps the pixels in memory. The
            // file is therefore not held open afterward and can be replaced on disk before the
            // next LoadImages call.
            myResourceImage.CacheOption = BitmapCacheOption.OnLoad;
            myResourceImage.UriSource = new Uri(currentPath + "LOGO.png");
            // With OnLoad the file is read here, so a missing or unreadable LOGO.png raises an
            // exception at this point. This method does not catch it.
            myResourceImage.EndInit();
            logo.ImageSource = myResourceImage;
            rectLogo.Fill = logo;
        }

        /// <summary>
        /// Stores relative URIs for the four clips in fields that PlaySound reads. This method has
        /// to run before the first sound is requested so that those fields are set.
        /// </summary>
        public void LoadSounds()
        {
            bcSoundURI = new Uri("Sounds/Barcode.wav", UriKind.Relative);
            erSoundURI = new Uri("Sounds/Error.wav", UriKind.Relative);
            tySoundURI = new Uri("Sounds/ThankYou.wav", UriKind.Relative);
            tcSoundURI = new Uri("Sounds/TransactionCanceled.wav", UriKind.Relative);
        }

        /// <summary>
        /// Maps the requested Sound to the URI that LoadSounds cached, then opens and plays that
        /// clip on the dispatcher thread. Any failure is logged instead of being passed to the
        /// caller.
        /// </summary>
        public void PlaySound(SoundPlayArgs args)
        {
            // Fallback for a Sound value outside the four cases below: the barcode clip plays,
            // using a freshly built URI rather than the cached field.
            Uri soundFile = new Uri("Sounds/Barcode.wav", UriKind.Relative);
            switch (args.PlaySound)
            {
                case Sound.BARCODE:
                    soundFile = bcSoundURI;
                    break;

                case Sound.ERROR:
                    soundFile = erSoundURI;
                    break;

                case Sound.THANK_YOU:
                    soundFile = tySoundURI;
                    break;

                case Sound.TRANSACTION_CANCELED:
                    soundFile = tcSoundURI;
                    break;
            }

            try
            {
                // Invoke runs the delegate synchronously on the dispatcher thread that owns the
                // media player. It rethrows any exception from the delegate on the calling thread,
                // so a failed Open or Play ends up in the catch below.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    VEMediaPlayer.Open(soundFile);
                    VEMediaPlayer.Play();
                }));
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so a clip that fails to play never interrupts
                // the caller's flow.
                logger.Error(ex, "There was an error playing file {0}", soundFile.AbsoluteUri);
            }
        }

        /// <summary>
        /// Re-applies the logo brush cached by LoadImages, refreshes the configuration window and
        /// rebuilds the loyalty-card prompt. For example, a LoyaltyCardName of "Club" produces
        /// "Have a new Club card?".
        /// </summary>
        public void UpdateImages()
        {
            rectLogo.Fill = logo;
            configureKioskWindow.UpdateUI();
            tbMoreCardMessage.Text = string.Format(string.Format("Have a new {0} card?", LoyaltyCardName));
        }

        /// <summary>
        /// Writes the current in-memory settings into every option row the table already holds, and
        /// applies some of them immediately. Rows that GetAllOptions does not return are never
        /// created here; LoadDefaults adds them. IDs without a case below, such as RECEIPT_EMAIL,
        /// POG_UPDATE_INTERVAL, AUTO_POG_ENABLE and REMOTE_DEX_TIMES, keep whatever value they
        /// already have stored.
        /// </summary>
        public void UpdateOptions()
        {
            // Opens one data-access object per call; the using block disposes it at the end, even
            // if an update throws partway through the loop.
            using (DatabaseDataAccessV2 dataLayerAccess = new DatabaseDataAccessV2())
            {
                foreach (Option option in dataLayerAccess.GetAllOptions())
                {
                    switch (option.OptionID)
                    {
                        case (int)Options.GLOBAL_TIMEOUT:
                            // The canonical name is written back with every value. This matters
                            // because LoadDefaults treats a row whose name differs from the
                            // expected one as damaged and overwrites it with the default.
                            option.OptionName = "GLOBAL_TIMEOUT";
                            option.OptionValue = GlobalTimeout.ToString();
                            dataLayerAccess.UpdateOption(option);
                            break;

                        case (int)Options.RECEIPT_TIMEOUT:
                            option.OptionName = "RECEIPT_TIMEOUT";
                            option.OptionValue = ReceiptTimeout.ToString();
                            dataLayerAccess.UpdateOption(option);
                            break;

                        case (int)Options.ALERT_EMAIL:
                            option.OptionName = "ALERT_EMAIL";
                            option.OptionValue = AlertEmail;
                            dataLayerAccess.UpdateOption(option);
                            break;

                        case (int)Options.ALERT_INTERVAL:
                            option.OptionName = "ALERT_INTERVAL";
                            // Stores the numeric Value of the selected interval, which
                            // LoadDefaults later looks up in AllEmailIntervals.
                            // EmailAlertEmailInterval must not be null here, or reading its Value
                            // throws.
                            option.OptionValue = EmailAlertEmailInterval.Value.ToString();
                            dataLayerAccess.UpdateOption(option);
                            break;

                        case (int)Options.KIOSK_NAME:
                            option.OptionName = "KIOSK_NAME";
                            option.OptionValue = KioskName;
                            dataLayerAccess.UpdateOption(option);
                            break;

                        case (int)Options.KIOSK_LOCATION:
                            option.OptionName = "KIOSK_LOCATION";
                            option.OptionValue = KioskLocation;
                            dataLayerAccess.UpdateOption(option);
                            break;

                        case (int)Options.KIOSK_FEE:
                            option.OptionName = "KIOSK_FEE";
                            option.OptionValue = KioskFee.ToString();
                            dataLayerAccess.UpdateOption(option);
                            break;

                        case (int)Options.CREDIT_CONFIRM:
                            option.OptionName = "CREDIT_CONFIRM";
                            // Flags are saved as the exact upper-case text "TRUE" or "FALSE".
                            // LoadDefaults reads only an exact "TRUE" as true, so any other
                            // spelling would load as false.
                            if (ShowCreditConfirmation) option.OptionValue = "TRUE";
                            else option.OptionValue = "FALSE";
                            dataLayerAccess.UpdateOption(option);
                            break;

                        case (int)Options.CART_QUANTITIES:
                            option.OptionName = "CART_QUANTITIES";
                            if (CartProductsShowQuantity) option.OptionValue = "TRUE";
                            else option.OptionValue = "FALSE";
                            dataLayerAccess.UpdateOption(option);
                            break;

                        case (int)Options.PRINTER_ENABLE:
                            option.OptionName = "PRINTER_ENABLE";
                            if (PrinterButtonEnable) option.OptionValue = "TRUE";
                            else option.OptionValue = "FALSE";
                            dataLayerAccess.UpdateOption(option);
                            break;

                        case (int)Options.KIOSK_FEE_MODE:
                            option.OptionName = "KIOSK_FEE_MODE";
                            // Stores the enum name, for example KioskFeeMode.LOYALTY becomes
                            // "LOYALTY". This is the text that LoadDefaults parses back into the
                            // enum.
                            option.OptionValue = FeeMode.ToString();
                            dataLayerAccess.UpdateOption(option);
                            break;

                        case (int)Options.LOYALTY_CARD_NAME:
                            option.OptionName = "LOYALTY_CARD_NAME";
                            option.OptionValue = LoyaltyCardName;
                            dataLayerAccess.UpdateOption(option);
                            break;

                        case (int)Options.REFILL_CONFIRM:
                            option.OptionName = "REFILL_CONFIRM";
                            if (ShowRefillConfirmation) option.OptionValue = "TRUE";
                            else option.OptionValue = "FALSE";
                            dataLayerAccess.UpdateOption(option);
                            break;

                        case (int)Options.LOYALTY_CARD_WEBSITE:
                            option.OptionName = "LOYALTY_CARD_WEBSITE";
                            option.OptionValue = LoyaltyCardWebsite;
                            dataLayerAccess.UpdateOption(option);
                            break;

                        case (int)Options.LAST_EMAIL_ALERT:
                            option.OptionName = "LAST_EMAIL_ALERT";
                            // Uses the current culture's default DateTime format, which is the
                            // format DateTime.TryParse in LoadDefaults expects.
                            option.OptionValue = LastAlert.ToString();
                            dataLayerAccess.UpdateOption(option);
                            break;

                        case (int)Options.OFFLINE_TRANSACTIONS_ENABLE:
                            option.OptionName = "OFFLINE_TRANSACTIONS_ENABLE";
                            // Besides saving the flag, this branch switches offline support on the
                            // network monitor and sets the window's own flag right away, so the
                            // change takes effect as soon as it is saved.
                            if (AllowOfflineTranactions)
                            {
                                option.OptionValue = "TRUE";
                                NetworkMonitor.EnableOfflineTransactionSupport();
                                OfflineTransactionsAllowed = true;
                            }
                            else
                            {
                                option.OptionValue = "FALSE";
                                NetworkMonitor.DisableOfflineTransactionSupport();
                                OfflineTransactionsAllowed = false;
                            }
                            dataLayerAccess.UpdateOption(option);
                            break;

                        case (int)Options.MAX_OFFLINE_PURCHASE:
                            option.OptionName = "MAX_OFFLINE_PURCHASE";
                            // The cap is both saved and pushed into the live credit handler.
                            // creditHandler must already have been set by InitCreditHandler; if it
                            // is null, the cast yields null and the assignment throws.
                            option.OptionValue = MaxOfflinePurchase.ToString();
                            ((SeltaDor.iOfflineOperation)creditHandler).MaxOfflineSpending = MaxOfflinePurchase;
                            dataLayerAccess.UpdateOption(option);
                            break;

                        case (int)Options.FINGERPRINT_SCANNER_ENABLE:
                            option.OptionName = "FINGERPRINT_SCANNER_ENABLE";
                            if (FingerprintsEnabled)
                            {
                                option.OptionValue = "TRUE";
                                // The operator's fingerprint button follows the flag. Hidden,
                                // unlike Collapsed, keeps the button's layout space.
                                btnFingerprintManager.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                option.OptionValue = "FALSE";
                                btnFingerprintManager.Visibility = Visibility.Hidden;
                            }
                            dataLayerAccess.UpdateOption(option);
                            break;

                        // Option IDs not listed above are left exactly as stored.
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the payment handler. If a credential stored for "Financial_Login" has an
        /// endpoint URL, the networked handler is built; otherwise the mock handler is built and
        /// the window background changes. Either handler then starts out online with offline
        /// transactions allowed, is registered with NetworkMonitor, is set to AUTHORIZE mode and
        /// has every event connected to this window's handlers.
        /// </summary>
        public void InitCreditHandler()
        {
            using (DatabaseDataAccessV2 databaseAccess = new DatabaseDataAccessV2())
            {
                // GetServiceID finds the service by name and GetServiceCredential loads its
                // credential. A null credential and an empty EndpointURL both lead to the mock
                // branch below.
                ServiceCredential serviceCredential = databaseAccess.GetServiceCredential(
                    databaseAccess.GetServiceID("Financial_Login"));

                // INSTANTIATE AND INIT CREDIT HANDLERS
                if (serviceCredential != null &&
                    !string.IsNullOrEmpty(serviceCredential.EndpointURL))
                {
                    //>= Rel8.8 Credit Handling 
                    creditHandler = new Talmemex.FinancialManagement.USATCreditHandler(MagStripeReader, BillValidator,
                                dataLayerAccess, jobQueue, dataLayerAccess);

                }
                else
                {

                    // The mock handler receives the same card reader and bill validator but fewer
                    // of the other dependencies that the networked handler is given.
                    creditHandler = new Talmemex.FinancialManagement.MockCreditHandler(MagStripeReader, BillValidator, dataLayerAccess);
                    // Replaces the window background with a separate image whenever the mock
                    // handler is in use, so that mode can be seen on screen.
                    ImageBrush myBackgroundImage = new ImageBrush();
                    myBackgroundImage.ImageSource = new BitmapImage(
                            new Uri("../../Images/backgroundV1_MockCreditHandler.png", UriKind.Relative));
                    Background = myBackgroundImage;
                }
            }

            // initializing network operation parameter 
            ((SeltaDor.iOfflineOperation)creditHandler).isOnline = true;
            ((SeltaDor.iOfflineOperation)creditHandler).OfflineTransactionsAllowed = true;
            // Registers the handler with NetworkMonitor. The isOnline and
            // OfflineTransactionsAllowed values set just above are only starting values at the
            // point of registration.
            NetworkMonitor.AddSubscriber(creditHandler);

            //initialize operational mode
            creditHandler.Mode = Talmemex.FinancialManagement.OperationMode.AUTHORIZE;


            ((SeltaDor.iOfflineOperation)creditHandler).NetworkFailure += CreditHandler_NetworkFailure;
            // Events are connected once for each handler instance this method builds.
            // NetworkFailure and SuccessfulNetworkComm come through the offline-operation
            // interface; the rest belong to the handler's own type.
            creditHandler.SaleCompleted += CreditHandler_SaleCompleted;
            ((SeltaDor.iOfflineOperation)creditHandler).SuccessfulNetworkComm += CreditHandler_SuccessfulNetworkComm;
            creditHandler.UnexpectedCardScanned += CreditHandler_UnexpectedCardScanned;
            creditHandler.ReplenishReady += CreditHandler_ReplenishReady;
            creditHandler.RefillCompleted += CreditHandler_RefillCompleted;
            creditHandler.ExpectedCardScanned += CreditHandler_ExpectedCardScanned;
            creditHandler.CardScanned += CreditHandler_CardScanned;
            creditHandler.CardInfoAcquired += CreditHandler_CardInfoAcquired;
            creditHandler.CardAuthorizationComplete += CreditHandler_CardAuthorizationComplete;
            creditHandler.BillInserted += CreditHandler_BillInserted;
            creditHandler.BillEscrowed += CreditHandler_BillEscrowed;
            creditHandler.ValidatorStateChanged += CreditHandler_ValidatorStateChanged;
            creditHandler.PaymentProcessingError += CreditHandler_PaymentProcessingError;
            creditHandler.PaymentNetworkRequestStarted += CreditHandler_PaymentNetworkRequestStarted;


        }

        /// <summary>
        /// Makes sure every known option row exists, then loads each row into its property. When
        /// the stored name matches, the value is parsed and an unreadable value falls back to the
        /// default in memory only, leaving the stored text unchanged. When the name does not match,
        /// the default is used in memory and the row is overwritten with the default entry. Some
        /// cases also apply their setting at once, for example to the network monitor, the credit
        /// handler or the fingerprint button.
        /// </summary>
        public void LoadDefaults()
        {
            using (DatabaseDataAccessV2 dataLayerAccess = new DatabaseDataAccessV2())
            {
                //Remember! the list is Id based as I will use the index to extract the Options
                //STRING VALUES MUST BE INCLUDED BETWEEN QUOTATION MARKS
                List<Option> option_defaults = new List<Option>();
                // Shared out target for every int.TryParse below; its value matters only when
                // TryParse returns true.
                int output;

                // Each entry pairs an Options ID with its canonical name and default text. The
                // read loop compares stored names against this name, and the whole entry is
                // written back when a stored row's name disagrees.
                option_defaults.Add(new Option((int)Options.GLOBAL_TIMEOUT, "GLOBAL_TIMEOUT", "300")); //5 minutes global timeout
                option_defaults.Add(new Option((int)Options.RECEIPT_TIMEOUT, "RECEIPT_TIMEOUT", "30")); //30 seconds receipt_displayed_timeout 
                option_defaults.Add(new Option((int)Options.RECEIPT_EMAIL, "RECEIPT_EMAIL", "kioskreceipt@company.com")); //Default email for sending receipts
                option_defaults.Add(new Option((int)Options.ALERT_EMAIL, "ALERT_EMAIL", "NOT SET"));
                option_defaults.Add(new Option((int)Options.ALERT_INTERVAL, "ALERT_INTERVAL", "10")); //Alert interval Value 10 (7 days)
                option_defaults.Add(new Option((int)Options.KIOSK_NAME, "KIOSK_NAME", "NOT SET")); //Kiosk name to be registered on FMDB
                option_defaults.Add(new Option((int)Options.KIOSK_LOCATION, "KIOSK_LOCATION", "NOT SET")); //Location of the kiosk to be registered on FMDB
                // This row is only added here if missing, like RECEIPT_EMAIL, AUTO_POG_ENABLE and
                // REMOTE_DEX_TIMES. The read loop below has no case for it, so this method never
                // loads it into a property.
                option_defaults.Add(new Option((int)Options.POG_UPDATE_INTERVAL, "POG_UPDATE_INTERVAL", "6")); //6 hours interval 
                option_defaults.Add(new Option((int)Options.AUTO_POG_ENABLE, "AUTO_POG_ENABLE", "FALSE")); //Disabled by default automatic update of the db from FMDB
                option_defaults.Add(new Option((int)Options.KIOSK_FEE, "KIOSK_FEE", "0")); //Default kiosk fee. 0 for no fee.
                option_defaults.Add(new Option((int)Options.CREDIT_CONFIRM, "CREDIT_CONFIRM", "TRUE")); //Default credit confirmation needed
                option_defaults.Add(new Option((int)Options.CART_QUANTITIES, "CART_QUANTITIES", "TRUE"));
                option_defaults.Add(new Option((int)Options.PRINTER_ENABLE, "PRINTER_ENABLE", "FALSE"));
                option_defaults.Add(new Option((int)Options.KIOSK_FEE_MODE, "KIOSK_FEE_MODE", "BOTH"));
                option_defaults.Add(new Option((int)Options.LOYALTY_CARD_NAME, "LOYALTY_CARD_NAME", "Loyalty"));
                option_defaults.Add(new Option((int)Options.REMOTE_DEX_TIMES, "REMOTE_DEX_TIMES", ""));
                option_defaults.Add(new Option((int)Options.REFILL_CONFIRM, "REFILL_CONFIRM", "TRUE")); //Default refill confirmation needed
                option_defaults.Add(new Option((int)Options.LOYALTY_CARD_WEBSITE, "LOYALTY_CARD_WEBSITE", "getmore.usatech.com"));
                // The default is the time of this call, formatted with the current culture. It is
                // used only when the row is missing or misnamed.
                option_defaults.Add(new Option((int)Options.LAST_EMAIL_ALERT, "LAST_EMAIL_ALERT", DateTime.Now.ToString()));
                option_defaults.Add(new Option((int)Options.OFFLINE_TRANSACTIONS_ENABLE, "OFFLINE_TRANSACTIONS_ENABLE", "FALSE")); //Disabled by default offline transactions
                option_defaults.Add(new Option((int)Options.MAX_OFFLINE_PURCHASE, "MAX_OFFLINE_PURCHASE", "0"));
                option_defaults.Add(new Option((int)Options.FINGERPRINT_SCANNER_ENABLE, "FINGERPRINT_SCANNER_ENABLE", "FALSE"));
                // Snapshot of the rows that exist before any are added, used only to decide which
                // defaults to insert.
                Option[] options = dataLayerAccess.GetAllOptions();

                //Add the default values to the table
                //This is done when the table has less rows than the one it should
                foreach (Option option in option_defaults)
                {
                    // Inserts a default only when no row has its ID. An existing row, even with a
                    // wrong name or bad value, is left for the loop below, so values already saved
                    // are never overwritten at this step. On a first run with an empty table, all
                    // 22 defaults are inserted.
                    if (options.Where(m => (m.OptionID == option.OptionID)).FirstOrDefault() == null)
                        dataLayerAccess.AddOption(option.OptionID, option.OptionName, option.OptionValue);
                }
                //Fresh read the defaults
                options = dataLayerAccess.GetAllOptions();

                //Set the options values to the ones read from the DB
                //If there is no value then set to default
                //And update the value in the DB
                foreach (Option option in options)
                {
                    // Each default entry looked up by ID below exists, because every case in this
                    // switch has a matching entry in option_defaults, so the row written back is
                    // never null.
                    switch (option.OptionID)
                    {
                        case (int)Options.GLOBAL_TIMEOUT:
                            // Example: the value "abc" under the correct name fails TryParse, so
                            // GlobalTimeout becomes 300 while the row keeps "abc". A row with this
                            // ID but the name "TIMEOUT" also gives 300, and the row is rewritten
                            // as ("GLOBAL_TIMEOUT", "300").
                            if (option.OptionName == "GLOBAL_TIMEOUT")
                                GlobalTimeout = int.TryParse(option.OptionValue, out output) ? output : 300;
                            else
                            {
                                GlobalTimeout = 300;
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());
                            }
                            break;

                        case (int)Options.RECEIPT_TIMEOUT:
                            if (option.OptionName == "RECEIPT_TIMEOUT")
                                ReceiptTimeout = int.TryParse(option.OptionValue, out output) ? output : 30;
                            else
                            {
                                ReceiptTimeout = 30;
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());

                            }
                            break;

                        case (int)Options.ALERT_EMAIL:
                            // An address that CheckEmailAddress rejects becomes "NOT SET" in
                            // memory only; the stored text is not changed.
                            if (option.OptionName == "ALERT_EMAIL")
                                AlertEmail = CheckEmailAddress(option.OptionValue) ? option.OptionValue : "NOT SET";
                            else
                            {
                                AlertEmail = "NOT SET";
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());
                            }
                            break;

                        case (int)Options.ALERT_INTERVAL:
                            if (option.OptionName == "ALERT_INTERVAL")
                            {
                                // Example: a stored "abc" parses to the fallback 10; a stored 3
                                // with no interval whose Value is 3 selects the interval with
                                // Value 10 instead. If no interval has Value 10, FirstOrDefault
                                // leaves EmailAlertEmailInterval null.
                                int interval = int.TryParse(option.OptionValue, out output) ? output : 10;
                                AlertInterval i;
                                if ((i = AllEmailIntervals.Where(a => (a.Value == interval)).FirstOrDefault()) != null)
                                    EmailAlertEmailInterval = i;
                                else
                                    EmailAlertEmailInterval = AllEmailIntervals.Where(a => (a.Value == 10)).FirstOrDefault();
                            }
                            else
                            {
                                EmailAlertEmailInterval = AllEmailIntervals.Where(a => (a.Value == 10)).FirstOrDefault();
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());
                            }
                            break;

                        case (int)Options.KIOSK_NAME:
                            // The name and location are copied exactly as stored, with no checks,
                            // so an empty string is accepted.
                            if (option.OptionName == "KIOSK_NAME")
                                KioskName = option.OptionValue;
                            else
                            {
                                KioskName = "NOT SET";
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());
                            }
                            break;

                        case (int)Options.KIOSK_LOCATION:
                            if (option.OptionName == "KIOSK_LOCATION")
                                KioskLocation = option.OptionValue;
                            else
                            {
                                KioskLocation = "NOT SET";
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());
                            }
                            break;

                        case (int)Options.KIOSK_FEE:
                            // The fee must parse as a whole number: "1.50" fails int.TryParse and
                            // gives 0.
                            if (option.OptionName == "KIOSK_FEE")
                                KioskFee = int.TryParse(option.OptionValue, out output) ? output : 0;
                            else
                            {
                                KioskFee = 0;
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());
                            }
                            break;

                        case (int)Options.CREDIT_CONFIRM:
                            if (option.OptionName == "CREDIT_CONFIRM")
                            {
                                // Only an exact "TRUE" turns the flag on. Values such as "true" or
                                // "Yes" read as false, and because the name still matches, the row
                                // is not rewritten.
                                if (option.OptionValue == "TRUE")
                                    ShowCreditConfirmation = true;
                                else
                                    ShowCreditConfirmation = false;
                            }
                            else
                            {
                                ShowCreditConfirmation = true; //Set to default
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());
                            }
                            break;

                        case (int)Options.CART_QUANTITIES:
                            if (option.OptionName == "CART_QUANTITIES")
                            {
                                if (option.OptionValue == "TRUE")
                                    CartProductsShowQuantity = true;
                                else
                                    CartProductsShowQuantity = false;
                            }
                            else
                            {
                                CartProductsShowQuantity = true; //Set to default
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());
                            }
                            break;

                        case (int)Options.PRINTER_ENABLE:
                            if (option.OptionName == "PRINTER_ENABLE")
                            {
                                if (option.OptionValue == "TRUE")
                                    PrinterButtonEnable = true;
                                else
                                    PrinterButtonEnable = false;
                            }
                            else
                            {
                                PrinterButtonEnable = false; //Set to default
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());
                            }
                            break;

                        case (int)Options.KIOSK_FEE_MODE:
                            if (option.OptionName == "KIOSK_FEE_MODE")
                            {
                                // Any value other than "CREDIT" or "LOYALTY", including an empty
                                // string, results in BOTH.
                                if (option.OptionValue == "CREDIT")
                                    FeeMode = KioskFeeMode.CREDIT;
                                else if (option.OptionValue == "LOYALTY")
                                    FeeMode = KioskFeeMode.LOYALTY;
                                else
                                    FeeMode = KioskFeeMode.BOTH;
                            }
                            else
                            {
                                FeeMode = KioskFeeMode.BOTH;
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());
                            }
                            break;

                        case (int)Options.LOYALTY_CARD_NAME:
                            if (option.OptionName == "LOYALTY_CARD_NAME")
                                LoyaltyCardName = option.OptionValue;
                            else
                            {
                                LoyaltyCardName = "Loyalty";
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());
                            }
                            break;

                        case (int)Options.REFILL_CONFIRM:
                            if (option.OptionName == "REFILL_CONFIRM")
                            {
                                if (option.OptionValue == "TRUE")
                                    ShowRefillConfirmation = true;
                                else
                                    ShowRefillConfirmation = false;
                            }
                            else
                            {
                                ShowRefillConfirmation = true; //Deault value
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());
                            }
                            break;

                        case (int)Options.LOYALTY_CARD_WEBSITE:
                            if (option.OptionName == "LOYALTY_CARD_WEBSITE")
                                LoyaltyCardWebsite = option.OptionValue;
                            else
                            {
                                LoyaltyCardWebsite = "getmore.usatech.com";
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());
                            }
                            break;

                        case (int)Options.LAST_EMAIL_ALERT:
                            // The value was written with DateTime.ToString in the current culture.
                            // DateTime.TryParse reads it back with the same culture rules.
                            if (option.OptionName == "LAST_EMAIL_ALERT")
                            {
                                DateTime parsedAlert;
                                // An unreadable timestamp falls back to the current time in
                                // memory; the stored text stays as it is.
                                LastAlert = DateTime.TryParse(option.OptionValue, out parsedAlert) ? parsedAlert : DateTime.Now;
                            }
                            else
                            {
                                LastAlert = DateTime.Now;
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());
                            }
                            break;

                        case (int)Options.OFFLINE_TRANSACTIONS_ENABLE:
                            if (option.OptionName == "OFFLINE_TRANSACTIONS_ENABLE")
                            {
                                // Loading this setting also switches offline support on the
                                // network monitor right away, not just the stored flags.
                                if (option.OptionValue == "TRUE")
                                {
                                    AllowOfflineTranactions = true;
                                    NetworkMonitor.EnableOfflineTransactionSupport();
                                    OfflineTransactionsAllowed = true;
                                }
                                else
                                {
                                    AllowOfflineTranactions = false;
                                    NetworkMonitor.DisableOfflineTransactionSupport();
                                    OfflineTransactionsAllowed = false;
                                }
                            }
                            else
                            {
                                AllowOfflineTranactions = false; //Deault value
                                NetworkMonitor.DisableOfflineTransactionSupport();
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());
                            }
                            break;

                        case (int)Options.MAX_OFFLINE_PURCHASE:
                            if (option.OptionName == "MAX_OFFLINE_PURCHASE")
                            {
                                // Whichever branch runs, the resulting cap is then pushed into the
                                // credit handler. InitCreditHandler must therefore have run before
                                // this method, because this row always exists after the insert
                                // step above.
                                MaxOfflinePurchase = int.TryParse(option.OptionValue, out output) ? output : 0;
                            }
                            else
                            {
                                MaxOfflinePurchase = 0; //Deault value
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());
                            }
                            ((SeltaDor.iOfflineOperation)creditHandler).MaxOfflineSpending = MaxOfflinePurchase;
                            break;

                        case (int)Options.FINGERPRINT_SCANNER_ENABLE:
                            if (option.OptionName == "FINGERPRINT_SCANNER_ENABLE")
                            {
                                if (option.OptionValue == "TRUE")
                                {
                                    FingerprintsEnabled = true;
                                    btnFingerprintManager.Visibility = Visibility.Visible;
                                    // The reader is checked immediately. If the check fails, the
                                    // feature is disabled and all current settings are saved
                                    // through UpdateOptions, while this method's own data-access
                                    // object is still open.
                                    VerifyFingerprintScanner();
                                }
                                else
                                {
                                    FingerprintsEnabled = false;
                                    btnFingerprintManager.Visibility = Visibility.Hidden;
                                }
                            }
                            else
                            {
                                FingerprintsEnabled = false; //Deault value
                                btnFingerprintManager.Visibility = Visibility.Hidden;
                                // A misnamed row turns the feature off without checking the
                                // reader.
                                dataLayerAccess.UpdateOption(option_defaults.Where(a => (a.OptionID == option.OptionID)).FirstOrDefault());
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Restarts the global timer and schedules the next email alert from the currently selected
        /// interval.
        /// </summary>
        public void ApplyNewTimers()
        {
            ResetGlobalTimer();

            // Example: a one-day Delay applied at 09:00 sets NextAlert to 09:00 the following day.
            // LastAlert changes only in memory; UpdateOptions is what saves it.
            NextAlert = DateTime.Now.Add(EmailAlertEmailInterval.Delay);
            LastAlert = DateTime.Now;
        }

        #region fingerprint


        /// <summary>
        /// Creates the scanner object on first use and reuses it on later calls. Any exception,
        /// whether from construction or from the status check, turns off fingerprint use and saves
        /// settings.
        /// </summary>
        public void VerifyFingerprintScanner()
        {
            try
            {
                if (scanner == null)
                {
                    scanner = new Talmemex.Devices.Readers.FingerprintScanner.DigitalPersonaFingerprintScanner();
                }
                // The check reports a disconnected or faulted reader by throwing, which leads to
                // the catch below.
                scanner.CheckReaderStatus();                                 //see if the reader is even still connected.
            }
            catch (Exception e)
            {
                logger.Error(e, "Fingerprint scanner disconnected or faulted!  Reader can be re-enabled in the operator dashboard.");
                DisableFingerprintScanner();
                // UpdateOptions saves every current setting, not just the fingerprint flag. It
                // also reapplies offline support and the credit handler's spending cap.
                UpdateOptions();
            }
        }

        /// <summary>
        /// Changes only the in-memory flag and the button. Saving the change is left to the caller,
        /// as VerifyFingerprintScanner does.
        /// </summary>
        public void DisableFingerprintScanner()
        {
            FingerprintsEnabled = false;
            btnFingerprintManager.Visibility = Visibility.Hidden;
        }

        #endregion FINGERPRINT

        #region HELPERS
        /// <summary>
        /// Accepts a string only if MailAddress can parse it and the parsed address equals the
        /// whole input.
        /// </summary>
        private bool CheckEmailAddress(string email)
        {
            try
            {
                System.Net.Mail.MailAddress m = new System.Net.Mail.MailAddress(email);
                // Input with a display name and angle brackets parses, but the bare Address
                // differs from the input, so it is rejected.
                return m.Address == email;
            }
            catch
            {
                // The MailAddress constructor throws for null, empty or malformed input; every
                // such case returns false here.
                return false;
            }
        }

        #endregion HELPERS

        #region SENSOR BOARD METHODS

        /// <summary>
        /// Runs on the dispatcher because the sensor event may arrive on another thread. Closing
        /// the door only moves the display from SETUP to HOME; in any other mode the event does
        /// nothing.
        /// </summary>
        private void SensorBoardMonitor_DoorClose(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (CurrentDisplayMode == DisplayMode.SETUP)
                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.HOME));
            }));
        }

        /// <summary>
        /// Opening the door switches to the operator dashboard only from HOME; in any other mode
        /// the event is ignored.
        /// </summary>
        private void SensorBoardMonitor_DoorOpen(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (CurrentDisplayMode == DisplayMode.HOME)
                {
                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.OPERATOR_DASHBOARD));
                    // Restarts the global timer as the dashboard appears, so its timeout is
                    // counted from this point.
                    ResetGlobalTimer();
                }
            }));
        }
        #endregion SENSOR BOARD METHODS

        #endregion METHODS
    }
}
