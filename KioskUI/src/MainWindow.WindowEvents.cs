/*
 * Drives the kiosk's loyalty-card sign-up flow, its popup navigation and the continue/cancel
 * handling for payment and cash-refill screens, all as event handlers on the main window. Sign-up
 * is a chain of keyboard and keypad popups that fill shared fields (name, card number, security
 * code, email or cell, password). A lookup window then sends them to a SOAP loyalty service, and
 * Submit creates or extends the account. Continue and cancel events from many child windows funnel
 * into two handlers that branch on the exact sender type. They share state with the rest of the
 * class: the credit handler's mode, CashRefillMode, EscrowMode, the cart and the global timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NLog;
using System.Net;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Talmemex.FinancialManagement;
using DBDataLayerV2;
using SeltaDor;
using KioskUI.Types;


namespace KioskUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Loyalty Window Events

        /// <summary>
        /// Sends the collected loyalty details to the remote service with the "Loyalty_Login"
        /// credential's endpoint. LoyaltyIsNewUser, set earlier by LookupLoyaltyUser, picks between
        /// creating a user and registering another card. Either outcome is reported on the
        /// completed window; any exception returns to the home screen with an error message.
        /// </summary>
        private void LoyaltyCardConfirmationWindow_Submit(object sender, EventArgs e)
        {
            try
            {
                using (DatabaseDataAccessV2 databaseDataAccess = new DatabaseDataAccessV2())
                {
                    // The endpoint URL comes from the database, so the service address can change
                    // without a rebuild; the same key is read in LookupLoyaltyUser.
                    ServiceCredential siteCredentials = databaseDataAccess.GetServiceCredential("Loyalty_Login");

                    using (var client = new KioskUI.USATMoreCardAPI.psPortTypeClient("psHttpSoap11Endpoint", siteCredentials.EndpointURL))
                    {
                        USATMoreCardAPI.PSTokenResponse response;

                        // ServicePointManager.SecurityProtocol is process-wide, so setting it here
                        // also affects every other HTTP connection the application opens
                        // afterward. It must be set before the service calls below.
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                        // An email of zero or one characters counts as absent, so the cell number
                        // is used. For example, an email of "a" (length 1) still takes the phone
                        // branch.
                        if (LoyaltyCardEmail.Length > 1)
                        {
                            if (LoyaltyIsNewUser)
                            {
                                // The email branch sends an empty phone string and a carrier value
                                // of 0; the address fields are fixed literals, not user input. The
                                // password is passed twice to fill both password parameters.
                                response = client.createUserWithMobile(LoyaltyCardNumber, LoyaltyCardCSV, 1, LoyaltyCardEmail, "", 0, LoyaltyCardFirstname, LoyaltyCardLastname, "Your Address", "Your City", "OH", "00000", "US", LoyaltyCardPassword, LoyaltyCardPassword, MoreCardSettings.ToArray());
                            }
                            else
                            {
                                // For an existing account the email acts as the login, with the
                                // password, to attach this card and security code.
                                response = client.registerAnotherCard(LoyaltyCardEmail, LoyaltyCardPassword, LoyaltyCardNumber, LoyaltyCardCSV);
                            }
                        }
                        else
                        {
                            if (LoyaltyIsNewUser)
                            {
                                // Same call as the email branch, but with an empty email, the
                                // entered cell number and the selected carrier's ID.
                                response = client.createUserWithMobile(LoyaltyCardNumber, LoyaltyCardCSV, 2, "", LoyaltyCardCell, this.LoyaltyCardCarrier.CarrierID, LoyaltyCardFirstname, LoyaltyCardLastname, "Your Address", "Your City", "OH", "00000", "US", LoyaltyCardPassword, LoyaltyCardPassword, MoreCardSettings.ToArray());
                            }
                            else
                            {
                                // For existing phone-based accounts the cell number takes the
                                // place of the email as the login identifier.
                                response = client.registerAnotherCard(LoyaltyCardCell, LoyaltyCardPassword, LoyaltyCardNumber, LoyaltyCardCSV);
                            }
                        }

                        // Only a return code of exactly 1 is treated as success; any other code,
                        // including codes the service may use for partial outcomes, is shown as a
                        // failure with the service's own message.
                        if (response.returnCode == 1)
                        {
                            if (LoyaltyCardEmail.Length > 1)
                            {
                                logger.Info("Loyalty Card #{0} Sign Up Success, Return Code: {1} : {2}, Email:{3}", LoyaltyCardNumber, response.returnCode, response.returnMessage, LoyaltyCardEmail);
                            }
                            else
                            {
                                logger.Info("Loyalty Card #{0} Sign Up Success, Return Code: {1} : {2}, Phone:{3}", LoyaltyCardNumber, response.returnCode, response.returnMessage, LoyaltyCardCell);
                            }

                            // The completed window and the screen switch are marshalled onto the
                            // application dispatcher so the UI updates run on the UI thread.
                            Application.Current.Dispatcher.Invoke((System.Action)(() =>
                            {
                                LoyaltyCardCompletedWindow.UpdateUI(true, response.returnMessage);
                                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_CARD_COMPLETED));
                            }));
                        }
                        else
                        {
                            logger.Error("Loyalty Card #{0} Sign Up Error, Return Code: {1} : {2}", LoyaltyCardNumber, response.returnCode, response.returnMessage);

                            Application.Current.Dispatcher.Invoke((System.Action)(() =>
                            {
                                LoyaltyCardCompletedWindow.UpdateUI(false, response.returnMessage);
                                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_CARD_COMPLETED));
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the return-code paths, an exception leaves the completed window unshown
                // and sends the user home with a generic message.
                logger.Error(ex, "Loyalty Card #{0} Sign Up Error", LoyaltyCardNumber);
                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.HOME));
                ShowMessage("There was an error processing this request!");
            }
        }

        /// <summary>
        /// Refreshes the loyalty request window's display through its own updateUI.
        /// </summary>
        public void ResetLoyaltyRequestScreen()
        {
            loyaltyRequestWindow.updateUI();
        }

        /// <summary>
        /// Stores text typed on the shared keyboard popup according to the field it was opened for.
        /// The loyalty entries chain forward by retargeting the same popup: first name leads to
        /// last name, then the card keypad; email leads to the first password entry, then the
        /// second. Kiosk settings fields just store the value and hide the popup. Every path
        /// refreshes the configure window and resets the idle timer.
        /// </summary>
        private void KeyboardPopupWindow_KeyboardResponse(object sender, KeyboardInputResponse e)
        {
            switch (e.ReturnType)
            {
                // The settings fields set from here are followed by UpdateOptions so the new value
                // reaches the options that depend on it.
                case KeyboardReturnType.ALERT_EMAIL:
                    AlertEmail = e.Text;
                    keyboardPopupWindow.Hide();
                    UpdateOptions();
                    keyboardPopupWindow.UpdateUI();
                    break;

                case KeyboardReturnType.KIOSK_LOCATION:
                    KioskLocation = e.Text;
                    keyboardPopupWindow.Hide();
                    UpdateOptions();
                    keyboardPopupWindow.UpdateUI();
                    break;

                case KeyboardReturnType.KIOSK_NAME:
                    KioskName = e.Text;
                    keyboardPopupWindow.Hide();
                    UpdateOptions();
                    keyboardPopupWindow.UpdateUI();
                    break;

                case KeyboardReturnType.RECEIPT_EMAIL:
                    ReceiptEmail = e.Text;
                    keyboardPopupWindow.Hide();
                    UpdateOptions();
                    keyboardPopupWindow.UpdateUI();
                    break;

                case KeyboardReturnType.LOYALTY_CARD_NAME:
                    configureKioskWindow.LoyaltyCardNameNew = e.Text;
                    keyboardPopupWindow.Hide();
                    UpdateOptions();
                    keyboardPopupWindow.UpdateUI();
                    break;

                // The popup is not hidden; SetWinOpArgs retargets it, so the next entry it returns
                // is handled as LOYALTY_PASSWORD_1ST.
                case KeyboardReturnType.LOYALTY_EMAIL:
                    keyboardPopupWindow.UpdateUI();
                    LoyaltyCardEmail = e.Text;
                    keyboardPopupWindow.SetWinOpArgs(new WindowOperationArgs(WindowOperationArgs.Operations.KEYBOARD_POPUP, KeyboardReturnType.LOYALTY_PASSWORD_1ST));
                    break;

                // Unlike the other settings fields, the website value does not call UpdateOptions.
                case KeyboardReturnType.LOYALTY_CARD_WEBSITE:
                    configureKioskWindow.LoyaltyCardWebsiteNew = e.Text;
                    keyboardPopupWindow.Hide();
                    keyboardPopupWindow.UpdateUI();
                    break;

                // The popup stays open and is retargeted to collect the last name next.
                case KeyboardReturnType.LOYALTY_CARD_FIRSTNAME:
                    keyboardPopupWindow.UpdateUI();
                    LoyaltyCardFirstname = e.Text;
                    keyboardPopupWindow.SetWinOpArgs(new WindowOperationArgs(WindowOperationArgs.Operations.KEYBOARD_POPUP, KeyboardReturnType.LOYALTY_CARD_LASTNAME));
                    break;

                // After the last name, the flow switches from the keyboard to the numeric keypad
                // in card-number mode with an empty field.
                case KeyboardReturnType.LOYALTY_CARD_LASTNAME:
                    LoyaltyCardLastname = e.Text;
                    keypadPopupWindow.UpdateUI(KeypadMode.LOYALTY_CARD);
                    keypadPopupWindow.PresetText("");
                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.KEYPAD_POPUP));
                    break;

                // The first password entry's text is not stored; only the text from the second
                // entry becomes LoyaltyCardPassword.
                case KeyboardReturnType.LOYALTY_PASSWORD_1ST:
                    keyboardPopupWindow.UpdateUI();
                    keyboardPopupWindow.SetWinOpArgs(new WindowOperationArgs(WindowOperationArgs.Operations.KEYBOARD_POPUP, KeyboardReturnType.LOYALTY_PASSWORD_2ND));
                    break;

                // The second password entry ends keyboard input: the password is stored, the popup
                // is hidden and the lookup wait window takes over.
                case KeyboardReturnType.LOYALTY_PASSWORD_2ND:
                    keyboardPopupWindow.UpdateUI();

                    LoyaltyCardPassword = e.Text;
                    keyboardPopupWindow.Hide();

                    // A new wait window is created on each pass. Its reference is kept in
                    // LoyaltyCardLookupWaitWindow so that LookupLoyaltyUser can close it when the
                    // lookup ends.
                    LoyaltyCardLookupWaitWindow = new LoyaltyCardLookupWait(this);
                    LoyaltyCardLookupWaitWindow.Show();
                    LoyaltyCardLookupWaitWindow.WindowState = WindowState.Maximized;
                    break;
            }

            // These run after every case, including return types not listed in the switch.
            configureKioskWindow.UpdateUI();
            ResetGlobalTimer();
        }

        /// <summary>
        /// Routes keypad input by the keypad's current mode rather than by anything in the event.
        /// Card number switches the same keypad to security-code mode, security code moves on to
        /// choosing email or phone, and cell number moves on to the first password entry. Money
        /// mode sets the maximum purchase.
        /// </summary>
        private void KeypadPopupWindow_KeypadResponse(object sender, KeypadInputResponse e)
        {
            KeypadMode mode = keypadPopupWindow.Mode;

            switch (mode)
            {
                case KeypadMode.CELL_NUMBER:
                    LoyaltyCardCell = e.ReturnValue;
                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.KEYBOARD_POPUP, KeyboardReturnType.LOYALTY_PASSWORD_1ST));
                    break;

                // The keypad stays visible and is reused for the security code, preset with any
                // previously entered code so that stepping back and forward keeps it.
                case KeypadMode.LOYALTY_CARD:
                    LoyaltyCardNumber = e.ReturnValue;
                    keypadPopupWindow.UpdateUI(KeypadMode.SECURITY_CODE);
                    keypadPopupWindow.PresetText(LoyaltyCardCSV);
                    break;

                case KeypadMode.SECURITY_CODE:
                    LoyaltyCardCSV = e.ReturnValue;
                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_CARD_COMM_SELECT));
                    break;

                // Only whole integers are accepted. "25" sets a maximum of 25, but "12.50" or an
                // empty string fails TryParse and sets the maximum to 0.
                case KeypadMode.MONEY:
                    int maxAmount;

                    if (Int32.TryParse(e.ReturnValue, out maxAmount))
                    {
                        configureKioskWindow.SetMaxPurchase(maxAmount);
                    }
                    else
                    {
                        configureKioskWindow.SetMaxPurchase(0);
                    }

                    keypadPopupWindow.Hide();
                    break;
            }

            ResetGlobalTimer();
        }

        /// <summary>
        /// Checks whether the entered email or cell number and password already belong to an
        /// account and records the answer in LoyaltyIsNewUser for Submit. It then shows the
        /// confirmation screen and closes the wait window created after the second password entry.
        /// </summary>
        public void LookupLoyaltyUser()
        {
            try
            {
                using (DatabaseDataAccessV2 databaseDataAccess = new DatabaseDataAccessV2())
                {
                    ServiceCredential siteCredentials = databaseDataAccess.GetServiceCredential("Loyalty_Login");

                    using (var client = new KioskUI.USATMoreCardAPI.psPortTypeClient("psHttpSoap11Endpoint", siteCredentials.EndpointURL))
                    {
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                        USATMoreCardAPI.PSUser response;

                        // Uses the same rule as Submit: an email longer than one character wins,
                        // otherwise the cell number is the login.
                        if (LoyaltyCardEmail.Length > 1)
                        {
                            response = client.getUser(LoyaltyCardEmail, LoyaltyCardPassword);
                        }
                        else
                        {
                            response = client.getUser(LoyaltyCardCell, LoyaltyCardPassword);
                        }

                        // Any return code other than 1, not only a "not found" answer, marks the
                        // account as new, so a failed login leads to the create-user path in
                        // Submit.
                        string accountKind = response.returnCode == 1 ? "existing" : "new";

                        LoyaltyIsNewUser = (response.returnCode == 1 ? false : true);

                        if (LoyaltyCardEmail.Length > 1)
                        {
                            logger.Info("Loyalty lookup is {0} account, Return Code: {1} : {2}, Email:{3}", accountKind, response.returnCode, response.returnMessage, LoyaltyCardEmail);
                        }
                        else
                        {
                            logger.Info("Loyalty lookkup is {0} account, Return Code: {1} : {2}, Phone:{3}", accountKind, response.returnCode, response.returnMessage, LoyaltyCardCell);
                        }

                        // The confirmation window is shown before the wait window closes, so the
                        // kiosk never shows a blank moment between the two screens.
                        showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_CARD_CONFIRMATION));

                        if (LoyaltyCardLookupWaitWindow != null)
                        {
                            LoyaltyCardLookupWaitWindow.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the wait window is closed and a message shown, but no screen change
                // is requested, so whatever window lies underneath remains current.
                logger.Info(ex, "Error: Loyalty lookup fault");

                if (LoyaltyCardLookupWaitWindow != null)
                {
                    LoyaltyCardLookupWaitWindow.Close();
                }

                ShowMessage("There was an error processing this request!");
            }
        }

        /// <summary>
        /// Handles the Continue action from several child windows. Each block compares the sender's
        /// exact runtime type, so a subclass of one of these windows would match none of them. The
        /// blocks are independent ifs; only the one matching the sender runs. The idle timer is
        /// reset first for every sender.
        /// </summary>
        private void WindowContinued(object sender, EventArgs e)
        {
            ResetGlobalTimer();

            // Continuing past the cash warning opens the swipe screen in cash detection mode.
            if (sender.GetType() == typeof(CashPaymentWarning))
            {
                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.CARD_SWIPE_ANIMATION, CardSwipeDetectionType.CASH));

                logger.Warn("Cash Payment Warning");
            }

            // The credit handler's mode decides what Continue means here: in REPLENISH mode
            // approved funds are added to the loyalty account; otherwise the normal approval
            // processing runs, online or offline alike.
            if (sender.GetType() == typeof(CreditApproved))
            {
                if (this.creditHandler.Mode == OperationMode.REPLENISH)
                {
                    // Finish funding process
                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.PAYMENT_PROCESSING));
                    // With a scanned token present, funding goes through the token call on the
                    // USAT handler; otherwise the plain call is used. LoyaltySelected is scaled by
                    // 100 and truncated to int, so 25.00 becomes 2500 and 10.999 becomes 1099.
                    if (scanFPWindow != null && scanFPWindow.CurrentToken != null)
                        ((USATCreditHandler)this.creditHandler).AddCreditToken(scanFPWindow.CurrentToken, (int)(LoyaltySelected * 100));
                    else
                        this.creditHandler.AddCredit((int)(LoyaltySelected * 100));
                    creditApprovedWindow.ResetText();
                    logger.Info("Attempting to finalize credit authorization . . .");
                }
                else if (KioskOnline)
                {
                    // Both the online and offline branches call ProcessCreditApproval; they differ
                    // only in the log line.
                    ProcessCreditApproval();
                    logger.Info("Continue selected from loyalty card purchase");
                }
                else
                {
                    ProcessCreditApproval();

                    logger.Info("Continue selected from loyalty card purchase while offline");
                }
            }

            // A cart with items returns to the cart; an empty cart returns home, except in
            // non-cash REPLENISH mode, which returns to the loyalty funds screen.
            if (sender.GetType() == typeof(TransactionCanceled))
            {
                // In cash refill mode the credit handler mode is left as it is; only the non-cash
                // branch resets it to RESET_STATE.
                if (CashRefillMode)
                {
                    // We were in cash mode

                    if (CurrentShoppingCart.Count() > 0)
                    {
                        showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.SHOPPING_CART));
                    }
                    else
                    {
                        showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.HOME));
                    }

                    logger.Info("Continue from Transaction Canceled (Cash Refill Mode)");
                }
                else
                {
                    // Validator and flags are cleared here and again after the if/else; the second
                    // clearing is what covers the cash refill branch.
                    DisableValidator();
                    CashRefillMode = false;
                    EscrowMode = false;

                    if (this.creditHandler.Mode == OperationMode.REPLENISH)
                    {
                        showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_FUNDS));
                        logger.Info("Continue from Transaction Canceled (REPLENISH)");
                    }
                    else
                    {
                        if (CurrentShoppingCart.Count() > 0)
                        {
                            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.SHOPPING_CART));
                        }
                        else
                        {
                            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.HOME));
                        }

                        logger.Info("Continue from Transaction Canceled");
                    }

                    this.creditHandler.Mode = OperationMode.RESET_STATE;
                }

                // These run for both branches, so every Continue from the cancel screen leaves the
                // validator disabled and both cash flags false.
                DisableValidator();
                CashRefillMode = false;
                EscrowMode = false;
                checkCart();
            }

            // Finishes a cash refill: the inserted amount is sent to the credit handler as a cash
            // credit with an optional sales record. Whatever the result, the validator is
            // disabled, the handler returns to RESET_STATE and both flags are cleared before the
            // funds screen is shown.
            if (sender.GetType() == typeof(CashReady))
            {
                SalesTransaction sales = new SalesTransaction();
                Int32 insertedCashAmount = InsertedCashAmount;

                // When the data layer has a FakeProduct, the cash is recorded as a line item whose
                // quantity is the inserted amount; without one the transaction is sent empty.
                if (dataLayerAccess.FakeProduct != null)
                {
                    sales.addToList(new SalesItem(
                        insertedCashAmount,
                        dataLayerAccess.FakeProduct.Price,
                        dataLayerAccess.FakeProduct.TaxAmount,
                        dataLayerAccess.FakeProduct.TaxRate,
                        dataLayerAccess.FakeProduct.Selection,
                        dataLayerAccess.FakeProduct.Product.Name,
                        dataLayerAccess.FakeProduct.Product.ClientID
                        ));
                }

                // Starts as failed so that only an explicit RES_APPROVED counts as success.
                FinancialResult result = FinancialResult.RES_FAILED;

                // The amount is scaled by 100 before sending, so 20 inserted becomes 2000.
                if (scanFPWindow != null && scanFPWindow.CurrentToken != null)
                    result = ((USATCreditHandler)this.creditHandler).AddCreditCashToken(scanFPWindow.CurrentToken, insertedCashAmount * 100, sales);
                else
                    result = this.creditHandler.AddCreditCash(insertedCashAmount * 100, sales);

                // Any result other than RES_APPROVED takes the error branch.
                if (result == FinancialResult.RES_APPROVED)
                {
                    // On approval the selected loyalty amount becomes the inserted cash, so 20
                    // inserted gives LoyaltySelected 20.
                    LoyaltySelected = insertedCashAmount;

                    DisableValidator();

                    this.creditHandler.Mode = OperationMode.RESET_STATE;
                    CashRefillMode = false;
                    EscrowMode = false;

                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_FUNDS));
                        logger.Info("Cash Insert Completed with {0:C}", LabelInsertedCashAmount);
                    }));
                }
                else
                {
                    // On failure the selection is zeroed so no amount carries into the next
                    // screen.
                    LoyaltySelected = 0.00M;

                    DisableValidator();

                    this.creditHandler.Mode = OperationMode.RESET_STATE;
                    CashRefillMode = false;
                    EscrowMode = false;

                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_FUNDS));
                        ShowMessage("There was an error processing this request!");
                        logger.Error("Error Encountered on Continue from Cash Ready");
                    }));
                }
            }

            // Choosing to add funds after a decline clears cash state, rechecks the cart and
            // returns to the loyalty request screen.
            if (sender.GetType() == typeof(LoyaltyDeclined))
            {
                DisableValidator();

                CashRefillMode = false;
                EscrowMode = false;
                checkCart();

                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_REQUEST));
                logger.Warn("User chose Add Funds to Card from credit declined window");
            }

            // After a carrier is chosen the cell number is collected, preset with any earlier
            // entry so going back and forth keeps it.
            if (sender.GetType() == typeof(LoyaltyCardCarrier))
            {
                keypadPopupWindow.UpdateUI(KeypadMode.CELL_NUMBER);
                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.KEYPAD_POPUP));
                keypadPopupWindow.PresetText(LoyaltyCardCell);
                LoyaltyCardCarrierWindow.Hide();
            }

            // After picking email or phone, the flow starts card entry, preset with any card
            // number already typed.
            if (sender.GetType() == typeof(LoyaltyCardCommSelect))
            {
                LoyaltyCardCommSelectWindow.Hide();
                keypadPopupWindow.UpdateUI(KeypadMode.LOYALTY_CARD);
                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.KEYPAD_POPUP));
                keypadPopupWindow.PresetText(LoyaltyCardNumber);
            }

            // Ending from the completed screen runs the same path as the idle timer expiring.
            if (sender.GetType() == typeof(LoyaltyCardCompleted))
            {
                logger.Info("User selected continue from loyalty card completed screen");
                GlobalTimerComplete();
            }
        }

        /// <summary>
        /// Handles Cancel from child windows by exact sender type. Each matched block returns, so
        /// at most one runs. Popup cancels step the sign-up flow back one screen, while payment and
        /// cash cancels reset state. A sender matching none of the checks falls through to the
        /// generic cancel sound and the transaction-canceled screen.
        /// </summary>
        private void WindowCanceled(object sender, EventArgs e)
        {
            ResetGlobalTimer();

            // Canceling from the cancel screen means continue shopping: unlike the Continue
            // handler, the cash flags and credit handler mode are left untouched here.
            if (sender.GetType() == typeof(TransactionCanceled))
            {
                if (CurrentShoppingCart.Count() > 0)
                {
                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.SHOPPING_CART));
                }
                else
                {
                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.HOME));
                }

                logger.Info("Continue Shopping from Transaction Canceled");

                DisableValidator();

                checkCart();
                return;
            }

            // Leaving the receipt screen empties the cart after going home.
            if (sender.GetType() == typeof(ReceiptView))
            {
                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.HOME));
                logger.Info("Continue Shopping from Receipt View");
                emptyCart();
                return;
            }

            // Steps the keyboard flow back one field, reading which field the popup was last
            // targeted at. Each backward step presets the earlier value so the user can edit it.
            if (sender.GetType() == typeof(KeyboardPopup))
            {
                // Going back from first name leaves keyboard entry for the director window; going
                // back from email returns to the email-or-phone choice.
                switch (keyboardPopupWindow.args.KBReturnType)
                {
                    case KeyboardReturnType.LOYALTY_CARD_FIRSTNAME:
                        showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_CARD_DIRECTOR));
                        break;

                    case KeyboardReturnType.LOYALTY_CARD_LASTNAME:
                        keyboardPopupWindow.UpdateUI();
                        keyboardPopupWindow.SetWinOpArgs(new WindowOperationArgs(WindowOperationArgs.Operations.KEYBOARD_POPUP, KeyboardReturnType.LOYALTY_CARD_FIRSTNAME));
                        keyboardPopupWindow.PresetText(LoyaltyCardFirstname);
                        break;

                    case KeyboardReturnType.LOYALTY_EMAIL:
                        showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_CARD_COMM_SELECT));
                        break;

                    // Back from the first password returns to whichever contact method was used.
                    // If neither email nor cell is longer than one character, nothing is changed
                    // and the popup stays on the password.
                    case KeyboardReturnType.LOYALTY_PASSWORD_1ST:
                        if (LoyaltyCardEmail.Length > 1)
                        {
                            keyboardPopupWindow.UpdateUI();
                            keyboardPopupWindow.SetWinOpArgs(new WindowOperationArgs(WindowOperationArgs.Operations.KEYBOARD_POPUP, KeyboardReturnType.LOYALTY_EMAIL));
                            keyboardPopupWindow.PresetText(LoyaltyCardEmail);
                        }
                        else if (LoyaltyCardCell.Length > 1)
                        {
                            // Switches from keyboard to keypad for the cell number, hiding the
                            // keyboard after the keypad is shown.
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                keypadPopupWindow.UpdateUI(KeypadMode.CELL_NUMBER);
                                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.KEYPAD_POPUP));
                                keypadPopupWindow.PresetText(LoyaltyCardCell);
                                keyboardPopupWindow.Hide();
                            }));
                        }
                        break;

                    // Back from the second password reopens the first password entry without
                    // presetting any text.
                    case KeyboardReturnType.LOYALTY_PASSWORD_2ND:
                        keyboardPopupWindow.UpdateUI();
                        keyboardPopupWindow.SetWinOpArgs(new WindowOperationArgs(WindowOperationArgs.Operations.KEYBOARD_POPUP, KeyboardReturnType.LOYALTY_PASSWORD_1ST));
                        break;

                    // Any other return type, including the kiosk settings fields, just closes the
                    // popup without storing text.
                    default:
                        keyboardPopupWindow.Hide();
                        break;
                }

                ResetGlobalTimer();
                logger.Info("Cancel from Keyboard Popup");
                return;
            }

            // Steps the keypad flow back by its current mode, mirroring the forward order in
            // KeypadPopupWindow_KeypadResponse: card number back to last name, security code back
            // to card number, cell number back to the email-or-phone choice.
            if (sender.GetType() == typeof(KeypadPopup))
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    switch (keypadPopupWindow.Mode)
                    {
                        // Back from card number returns to the keyboard in last-name mode with the
                        // stored last name preset, and the keypad is hidden.
                        case KeypadMode.LOYALTY_CARD:
                            keyboardPopupWindow.UpdateUI();
                            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.KEYBOARD_POPUP, KeyboardReturnType.LOYALTY_CARD_LASTNAME));
                            keyboardPopupWindow.PresetText(LoyaltyCardLastname);
                            keypadPopupWindow.Hide();
                            break;

                        // The keypad stays open and switches back to card-number mode with the
                        // stored number.
                        case KeypadMode.SECURITY_CODE:
                            keypadPopupWindow.UpdateUI(KeypadMode.LOYALTY_CARD);
                            keypadPopupWindow.PresetText(LoyaltyCardNumber);
                            break;

                        case KeypadMode.CELL_NUMBER:
                            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_CARD_COMM_SELECT));
                            break;

                        default:
                            keypadPopupWindow.Hide();
                            break;
                    }
                }));

                return;
            }

            // Cancel from either cash screen resets cash state and the credit handler mode, then
            // returns to the loyalty funds screen.
            if (sender.GetType() == typeof(CashContinue) ||
                sender.GetType() == typeof(CashReady))
            {
                MessageBox.Show("Probably Shouldn't Be Here.");

                DisableValidator();
                this.creditHandler.Mode = OperationMode.RESET_STATE;
                CashRefillMode = false;
                EscrowMode = false;

                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_FUNDS));
                logger.Info("Cancel from Cash Ready/Continue");
                return;
            }

            // What Cancel does on the swipe screen depends on CashRefillMode. Outside cash refill
            // it plays the cancel sound and shows the transaction-canceled screen. In cash refill,
            // any cash already inserted is still sent to the credit handler so it is credited
            // rather than dropped.
            if (sender.GetType() == typeof(CardSwipeAnimation))
            {
                if (!CashRefillMode)
                {
                    PlaySound(new SoundPlayArgs(Sound.TRANSACTION_CANCELED));
                    logger.Info("User selected cancel from card swipe dialog");
                }

                if (CashRefillMode)
                {
                    // Reads LabelInsertedCashAmount, while the CashReady Continue path reads
                    // InsertedCashAmount.
                    int insertedCashAmount = LabelInsertedCashAmount;

                    // With cash present the same credit steps as CashReady Continue run; with zero
                    // or a negative amount, no financial call is made.
                    if (insertedCashAmount > 0)
                    {
                        // We have cash to deal with
                        SalesTransaction sales = new SalesTransaction();

                        if (dataLayerAccess.FakeProduct != null)
                        {
                            sales.addToList(new SalesItem(
                                insertedCashAmount,
                                dataLayerAccess.FakeProduct.Price,
                                dataLayerAccess.FakeProduct.TaxAmount,
                                dataLayerAccess.FakeProduct.TaxRate,
                                dataLayerAccess.FakeProduct.Selection,
                                dataLayerAccess.FakeProduct.Product.Name,
                                dataLayerAccess.FakeProduct.Product.ClientID
                                ));
                        }

                        FinancialResult result = FinancialResult.RES_FAILED;

                        if (scanFPWindow != null && scanFPWindow.CurrentToken != null)
                            result = ((USATCreditHandler)this.creditHandler).AddCreditCashToken(scanFPWindow.CurrentToken, insertedCashAmount * 100, sales);
                        else
                            result = this.creditHandler.AddCreditCash(insertedCashAmount * 100, sales);

                        if (result == FinancialResult.RES_APPROVED)
                        {
                            DisableValidator();

                            this.creditHandler.Mode = OperationMode.RESET_STATE;
                            CashRefillMode = false;
                            EscrowMode = false;

                            // On approval the label amount is copied so the funds-added window can
                            // show it; 15 inserted displays 15.
                            LabelLoyaltySelected = LabelInsertedCashAmount;

                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_FUNDS));
                                loyaltyFundsAddedWindow.updateUI();
                                logger.Info("Cash Insert Completed with {0:C}", LabelLoyaltySelected);
                            }));
                        }
                        else
                        {
                            LoyaltySelected = 0.00M;

                            DisableValidator();

                            this.creditHandler.Mode = OperationMode.RESET_STATE;
                            CashRefillMode = false;
                            EscrowMode = false;

                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_FUNDS));
                                ShowMessage("There was an error processing this request!");
                                logger.Error("Error: Encountered on Continue from Cash Ready, InsertedCash:{0:C}", LabelInsertedCashAmount);
                            }));
                        }
                    }
                    else
                    {
                        // The zero-cash path resets state and shows the funds screen inside the
                        // dispatcher call, then plays the cancel sound outside it.
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            LoyaltySelected = 0.00M;

                            DisableValidator();

                            this.creditHandler.Mode = OperationMode.RESET_STATE;
                            CashRefillMode = false;
                            EscrowMode = false;

                            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_FUNDS));
                            loyaltyFundsAddedWindow.updateUI();
                            logger.Warn("Cash Insert Completed with $0.00(Not sent to Financial Processor");
                        }));

                        PlaySound(new SoundPlayArgs(Sound.TRANSACTION_CANCELED));
                        logger.Info("User canceled from cash refill");
                    }
                }
                else
                {
                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.TRANSACTION_CANCELED));
                    logger.Info("Cancel from Card Swipe Screen");
                }

                return;
            }

            // Canceling after a decline ends the session the same way the idle timer does.
            if (sender.GetType() == typeof(LoyaltyDeclined))
            {
                GlobalTimerComplete();
                logger.Info("User chose to cancel transation from Loyalty Declined window");
                return;
            }

            // Closing the carrier picker changes no flow state; the previous screen stays current.
            if (sender.GetType() == typeof(LoyaltyCardCarrier))
            {
                LoyaltyCardCarrierWindow.Hide();
                return;
            }

            if (sender.GetType() == typeof(LoyaltyCardCommSelect))
            {
                logger.Info("User chose to cancel from loyalty card communication window");
                GlobalTimerComplete();
                return;
            }

            // Back from confirmation returns to the first password entry with the stored password
            // preset, so the lookup runs again after both entries.
            if (sender.GetType() == typeof(LoyaltyCardConfirmation))
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.KEYBOARD_POPUP, KeyboardReturnType.LOYALTY_PASSWORD_1ST));
                    keyboardPopupWindow.PresetText(LoyaltyCardPassword);
                    LoyaltyCardConfirmationWindow.Hide();
                }));

                return;
            }

            // Canceling at the director window ends the session through the idle-timer path.
            if (sender.GetType() == typeof(LoyaltyCardDirector))
            {
                logger.Info("User chose to cancel from loyalty card director window");
                GlobalTimerComplete();
                return;
            }

            // Reached only when no earlier type check matched and returned.
            PlaySound(new SoundPlayArgs(Sound.TRANSACTION_CANCELED));
            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.TRANSACTION_CANCELED));
            logger.Info("Cancel from Transaction Canceled");
        }

        /// <summary>
        /// Start Over from the canceled screen goes through the same completion routine as the idle
        /// timer.
        /// </summary>
        private void TransactionCanceledWindow_StartOver(object sender, EventArgs e)
        {
            logger.Info("Transaction canceled, returning home");
            GlobalTimerComplete();
        }

        /// <summary>
        /// Going to loyalty from the canceled screen clears the validator, credit handler mode and
        /// cash flags. The screen is shown first; the resets follow it.
        /// </summary>
        private void TransactionCanceledWindow_GoToLoyalty(object sender, EventArgs e)
        {
            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_FUNDS));
            DisableValidator();

            this.creditHandler.Mode = OperationMode.RESET_STATE;
            CashRefillMode = false;
            EscrowMode = false;
        }

        /// <summary>
        /// The status message appears before printing starts; SetReceiptTimer then starts the
        /// receipt screen's countdown.
        /// </summary>
        private void ReceiptViewWindow_PrintReceiptSelected(object sender, EventArgs e)
        {
            ShowMessage("Processing print request, please wait . . .");
            printReceipt();
            SetReceiptTimer();
        }

        /// <summary>
        /// The email window is prefilled with LoyaltyEmail and made topmost so it appears over the
        /// receipt screen.
        /// </summary>
        private void ReceiptViewWindow_EmailReceiptSelected(object sender, EventArgs e)
        {
            emailReceiptWindow.SetEmailAddress(LoyaltyEmail);
            emailReceiptWindow.Show();
            emailReceiptWindow.Topmost = true;
            emailReceiptWindow.updateUI();

            ResetGlobalTimer();
        }

        /// <summary>
        /// The email popup is hidden before sending, then the receipt countdown restarts.
        /// </summary>
        private void EmailReceiptWindow_SendMail(object sender, EmailRecipientResponse e)
        {
            emailReceiptWindow.Hide();
            sendMail(e.emailAddress);
            SetReceiptTimer();
        }

        /// <summary>
        /// Canceling email also restarts the receipt countdown, so the receipt screen still times
        /// out.
        /// </summary>
        private void EmailReceiptWindow_Canceled(object sender, EventArgs e)
        {
            emailReceiptWindow.Hide();
            SetReceiptTimer();
        }

        #endregion

        #region Global Window Events

        /// <summary>
        /// Any key press on an on-screen keyboard counts as activity and postpones the idle
        /// timeout.
        /// </summary>
        private void KeyboardKeyPressed(object sender, EventArgs e)
        {
            ResetGlobalTimer();
        }

        #endregion

        #region Misc Window Helpers

        /// <summary>
        /// Converts cart entries into a financial sales transaction, one SalesItem per entry
        /// carrying quantity, price, tax and selection. An empty cart gives an empty transaction.
        /// </summary>
        private SalesTransaction shoppingCartToSalesList(List<ShoppingListItem> cart)
        {
            SalesTransaction salesTransaction = new Talmemex.FinancialManagement.SalesTransaction();

            foreach (ShoppingListItem item in cart)
            {
                // Cart items pass Product.ID as the last argument, whereas the cash refill items
                // pass Product.ClientID.
                SalesItem newItem = new SalesItem(
                        item.Quantity,
                        item.CartItem.Price,
                        item.CartItem.TaxAmount,
                        item.CartItem.TaxRate,
                        item.CartItem.Selection,
                        item.CartItem.Product.Name,
                        item.CartItem.Product.ID
                    );

                salesTransaction.addToList(newItem);
            }

            return salesTransaction;
        }

        /// <summary>
        /// Lets child windows request a screen change through an event carrying the target
        /// operation.
        /// </summary>
        private void ChangeScreen(object sender, WindowOperationArgs e)
        {
            showWindow(e);
        }

        /// <summary>
        /// The product search button goes straight to the search screen.
        /// </summary>
        private void btnProductSearch_Click(object sender, RoutedEventArgs e)
        {
            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.PRODUCT_SEARCH));
        }

        #endregion
    }
}
