/*
 * Turns events from the credit handler, the payment-select window, the bill validator and the
 * inactivity timer into screen changes, sale records and log entries for the kiosk's main window.
 * A purchase starts with a payment choice, which sets the handler's mode and amounts. It continues
 * through card scan and card info, where the kiosk fee is decided, to authorisation, after which
 * ProcessCreditApproval finalises the sale and shows the receipt. Loyalty-card refills run in
 * REPLENISH mode, either by card through ReplenishReady and RefillCompleted or by cash through
 * CashRefillMode and inserted bills. Shared flags such as ProcessingPayment, CashRefillMode,
 * KioskOnline and KioskFeeApplied carry state between handlers, and nearly every handler calls
 * ResetGlobalTimer so that activity holds off the idle timeout checked in TimerDone.
 */
using KioskMiddleware.Webservice.Client;
using SearchResultControl;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO.Ports;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Talmemex.FinancialManagement;
using Talmemex.Devices.Readers;
using SeltaDor;
using WpfKb;
using System.ComponentModel;
using VEDEXEngine;
using System.Threading;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// F11 (operator dashboard) and F8 (shut down the application) act only on the startup
        /// screen. F10 reaches WPF as Key.System with SystemKey F10 and is handled in any mode, so
        /// the window keeps focus instead of entering menu mode.
        /// </summary>
        private void MainWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F11 && CurrentDisplayMode == DisplayMode.STARTUP)
            {
                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.OPERATOR_DASHBOARD));
                ResetGlobalTimer();
            }
            else if (e.Key == Key.F8 && CurrentDisplayMode == DisplayMode.STARTUP)
            {
                Application.Current.Shutdown();
            }
            else if (e.Key == Key.System && e.SystemKey == Key.F10)
            {
                e.Handled = true;
                this.Focus();
            }
        }

        private void RejectBill()
        {
            creditHandler.RejectBill();
        }

        /// <summary>
        /// Passes straight to the credit handler; ProcessCreditApproval calls it at the end of each
        /// approved card sale.
        /// </summary>
        public void DisableValidator()
        {
            creditHandler.DisableValidator();
        }

        #region Event Handlers

        #region Credit Handler

        /// <summary>
        /// Online state follows the credit handler's network outcomes: a successful exchange marks
        /// the kiosk online and a failure marks it offline.
        /// </summary>
        private void CreditHandler_SuccessfulNetworkComm(object sender, EventArgs e)
        {
            SetKioskOnline();
        }

        private void CreditHandler_NetworkFailure(object sender, EventArgs e)
        {
            SetKioskOffline();
        }

        /// <summary>
        /// Acts only on a change of state, so repeated failures call NetworkMonitor.setOffline and
        /// log once, until the kiosk goes online again. CreditHandler_PaymentProcessingError also
        /// calls it on network failures.
        /// </summary>
        private void SetKioskOffline()
        {
            if (KioskOnline)
            {
                NetworkMonitor.setOffline();
                logger.Info("Kiosk set into offline mode");
                KioskOnline = false;
            }
        }

        /// <summary>
        /// Mirror of SetKioskOffline: while the kiosk is already online, repeated successes do
        /// nothing.
        /// </summary>
        private void SetKioskOnline()
        {
            if (!KioskOnline)
            {
                NetworkMonitor.setOnline();
                logger.Info("Kiosk set into online mode");
                KioskOnline = true;
            }
        }

        /// <summary>
        /// Handles the outcome of a card authorisation. The fingerprint window is hidden and
        /// ProcessingPayment is cleared first, whatever the result, so TimerDone can time out
        /// again. Results that arrive while the receipt, setup or email-receipt screen is up are
        /// only logged. In AUTHORIZE mode an approval goes either to a confirmation screen or
        /// straight to ProcessCreditApproval, and a decline picks its message by card type and
        /// network state. In REPLENISH mode the result only chooses between the funds screen and
        /// the decline screen.
        /// </summary>
        private void CreditHandler_CardAuthorizationComplete(object sender, FinancialTransactionEventArgs e)
        {
            HideWindow(scanFPWindow);
            ProcessingPayment = false;
            if (CurrentDisplayMode != DisplayMode.RECEIPT && CurrentDisplayMode != DisplayMode.SETUP && CurrentDisplayMode != DisplayMode.EMAIL_RECEIPT)
            {
                // The fee is decided again from the card type that was actually authorised, so the
                // totals and ProcessCreditApproval below read a KioskFeeApplied value that matches
                // the charged card.
                if (creditHandler.Mode == OperationMode.AUTHORIZE)
                {
                    // With no fee configured, KioskFeeApplied is true, so the fee-inclusive total
                    // is shown. It is equal to GrandTotal only if GrandTotalWithKioskFee adds
                    // nothing when KioskFee is 0. The same decision was made before the card was
                    // authorised (DecideKioskFee), so the settled amount is covered.
                    DecideKioskFee(e.CardType);

                    //Credit || Loyalty = transaction success
                    if (e.ReturnCode == FinancialResult.RES_APPROVED)
                    {
                        //Show credit card approved or loyalty card balance screen
                        if (ShowCreditConfirmation)
                        {
                            // With ShowCreditConfirmation set, the sale is not finalised here. The
                            // confirmation screen gets the fee-inclusive or plain total, chosen by
                            // the KioskFeeApplied value just decided.
                            LastTransactionID = e.TransactionID;
                            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.CREDIT_APPROVED, PaymentMode.CARDS_ONLY, KioskFeeApplied ? GrandTotalWithKioskFee : GrandTotal));
                            logger.Info("Credit Card Authorized, CreditHandler_CardAuthorizationComplete");
                            if (e.CardType == Talmemex.Devices.Readers.MagStripeReader.CardType.Loyalty)
                            {
                                logger.Info("Card Name: {0} Card Balance: {1:C}", LoyaltyCardName, LoyaltyCardBalance);
                            }
                        }
                        else
                        {
                            // Without a confirmation screen the sale is finalised at once.
                            // ProcessCreditApproval adds the fee only when KioskFeeApplied is set.
                            LastTransactionID = e.TransactionID;
                            ProcessCreditApproval();
                            logger.Info("Credit Card Authorized, Detected approved amount/with fee {0:C}/{1:C}", GrandTotal, GrandTotalWithKioskFee);
                        }
                    }
                    //Credit || Loyalty= transaction declined
                    else
                    {
                        // For credit-card declines, an online kiosk uses the generic decline text,
                        // and an offline kiosk picks its text by OfflineTransactionsAllowed. The
                        // text is set on the UI thread, and the decline screen is then shown for
                        // all three cases.
                        if (e.CardType == Talmemex.Devices.Readers.MagStripeReader.CardType.CREDIT_DEBIT)
                        {
                            logger.Info("Credit Card Declined");
                            if (KioskOnline)
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    creditDeclinedWindow.ShowAddFunds(false);
                                    creditDeclinedWindow.SetText("Your card has been declined", string.Format("Please try again{0}with a different payment method", Environment.NewLine));
                                });
                            }
                            else
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    if (OfflineTransactionsAllowed == true)
                                    {
                                        // Configured messages are cut to their first 255
                                        // characters, as with each configured message in this
                                        // file; a 300-character message keeps characters 0 to 254.
                                        string response = GetMessage("CreditOfflinePurchaseMessage");

                                        if (response.Length > 255)
                                        {
                                            response = response.Substring(0, 255);
                                        }

                                        creditDeclinedWindow.ShowAddFunds(false);
                                        creditDeclinedWindow.SetText("Unable to process transaction", response);
                                        logger.Info("Credit card authorized with kiosk offline - only loyalty cards allowed.");
                                    }
                                    else
                                    {
                                        string response = GetMessage("OfflineTransactionsDisabledMessage");

                                        if (response.Length > 255)
                                        {
                                            response = response.Substring(0, 255);
                                        }

                                        creditDeclinedWindow.ShowAddFunds(false);
                                        creditDeclinedWindow.SetText("Unable to process transaction", response);
                                        logger.Info("Credit card authorized with kiosk offline - offline transactions are disabled");
                                    }
                                });
                            }
                            // Shown after the Invoke returns, for online and offline declines
                            // alike.
                            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.CREDIT_DECLINED));
                        }
                        //Loyalty
                        else if (e.CardType == Talmemex.Devices.Readers.MagStripeReader.CardType.Loyalty)
                        {
                            // For loyalty declines, the amounts are formatted once up front, for
                            // the log and for the balance screen. The purchase figure is taken
                            // from GrandTotalWithKioskFee.
                            string purchase = "";
                            string card = "";
                            string max = "";
                            purchase = CurrencyUtilities.FormatAmount(GrandTotalWithKioskFee);
                            card = CurrencyUtilities.FormatAmount(LoyaltyCardBalance);
                            // MaxOfflinePurchase is divided by 100 before formatting, like the
                            // cent values elsewhere, so a stored 5000 shows as 50 in currency
                            // form.
                            max = CurrencyUtilities.FormatAmount(MaxOfflinePurchase / 100);

                            //Offline max reached
                            if (e.ReturnCode == FinancialResult.RES_DECLINED_OVER_MAX_ONLINE)
                            {
                                logger.Info("Loyalty Card over max offline limit - Purchase amount: {0:C}, Max Offline Limit: {1:C}", purchase, max);
                                string response = GetMessage("LoyaltyOfflinePurchaseMaxReachedMessage");

                                if (response.Length > 255)
                                {
                                    response = response.Substring(0, 255);
                                }

                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    creditDeclinedWindow.ShowAddFunds(true);
                                    creditDeclinedWindow.SetText("Unable to process transaction", response);
                                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.CREDIT_DECLINED));
                                });
                            }
                            //Ixonos auth result failure
                            else if (e.ReturnCode == FinancialResult.RES_FAILED)
                            {
                                logger.Error("Loyalty card authorization returned result 'RES_FAILED', card reader password may need to be updated.");
                                // RES_FAILED reuses the offline-disabled message text and hides
                                // the add-funds button.
                                string response = GetMessage("OfflineTransactionsDisabledMessage");

                                if (response.Length > 255)
                                {
                                    response = response.Substring(0, 255);
                                }

                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    creditDeclinedWindow.ShowAddFunds(false);
                                    creditDeclinedWindow.SetText("Unable to process transaction", response);
                                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.CREDIT_DECLINED));
                                });
                            }
                            //Kiosk offline, offline net not enabled
                            else if (KioskOnline == false && OfflineTransactionsAllowed == false)
                            {
                                string response = GetMessage("OfflineTransactionsDisabledMessage");

                                if (response.Length > 255)
                                {
                                    response = response.Substring(0, 255);
                                }

                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    creditDeclinedWindow.ShowAddFunds(false);
                                    creditDeclinedWindow.SetText("Unable to process transaction", response);
                                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.CREDIT_DECLINED));
                                });
                            }
                            //Balance not enough
                            else
                            {
                                // Any other decline result lands here and is treated as a balance
                                // shortfall: the loyalty-declined screen gets the purchase and
                                // balance strings built above.
                                logger.Info("Loyalty Card Declined - Purchase amount: {} " + purchase + ", card balance: " + card, "CreditHandler_CardAuthorizationComplete");
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    loyaltyDeclinedWindow.UpdateUI(purchase, card);
                                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_DECLINED));
                                });
                            }

                        }
                    }

                }
                else if (creditHandler.Mode == OperationMode.REPLENISH)
                {
                    // The whole refill result runs on the UI thread. A decline hides the add-funds
                    // button before the decline screen is shown, and the handler mode stays
                    // REPLENISH in both cases.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (e.ReturnCode == FinancialResult.RES_APPROVED)
                        {
                            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_FUNDS));
                            logger.Info("Credit Card Authorized (REPLENISH)");
                        }
                        else
                        {
                            creditDeclinedWindow.ShowAddFunds(false);
                            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.CREDIT_DECLINED));
                            logger.Info("Credit Card Declined (REPLENISH)");
                        }
                    });
                }
            }
            else
            {
                logger.Info("Credit Card Authorization attempt on receipt page");
            }

            // The idle counter is reset even when the result was ignored on the receipt, setup or
            // email-receipt screens.
            ResetGlobalTimer();
        }

        /// <summary>
        /// Decides the kiosk fee for a payment by this card type and hands it to the credit handler
        /// before the payment is authorised, so the amount authorised covers the amount settled.
        /// </summary>
        public void DecideKioskFee(Talmemex.Devices.Readers.MagStripeReader.CardType cardType)
        {
            // Example: with KioskFee 50 and KioskFeeTax 4 (cents, as the CentsToDollars call in
            // ProcessCreditApproval shows) and a card type the fee mode applies to, AuthFee
            // becomes 54; otherwise it is 0. KioskFeeApplied is kept because the confirmation
            // total, ProcessCreditApproval and CreditHandler_SaleCompleted all read it later.
            KioskFeeApplied = FeeMode.AppliesTo(KioskFee, cardType);
            creditHandler.AuthFee = KioskFeeApplied ? KioskFee + KioskFeeTax : 0;
        }

        /// <summary>
        /// Handles the card details that arrive after a swipe. In AUTHORIZE mode the fee is first
        /// decided for this card type. The balance is stored as LoyaltyCardBalance in currency
        /// units, and a fingerprint token that doesn't match this card is dropped. Then either a
        /// pending token balance request is answered, or the card is routed by mode: INFO and
        /// REPLENISH start a loyalty refill or show the balance, while other modes only record the
        /// email.
        /// </summary>
        private void CreditHandler_CardInfoAcquired(object sender, CardDataEventArgs e)
        {
            // Raised for a swipe before the handler authorises it.
            if (creditHandler.Mode == OperationMode.AUTHORIZE)
            {
                DecideKioskFee(e.Info.Type);
            }

            // A balance of int.MinValue or below is replaced by 0 and any other value is kept. The
            // result is divided by 100.0, so 1250 becomes 12.50 and -300 becomes -3.00.
            long balance = e.Info.Balance;
            balance = balance > int.MinValue ? e.Info.Balance : 0; /// if false, something went wrong....

            LoyaltyCardBalance = balance / 100.0;

            if (scanFPWindow != null)
            {
                // If the token's card or consumer ID differs from the swiped card, the token is
                // cleared, so CreditHandler_ReplenishReady adds credit through a token only when
                // it belongs to this card. A missing token leaves CurrentToken null either way.
                if (e.Info.CardID.ToString() != scanFPWindow.CurrentToken?.CardID ||
                    e.Info.ConsumerID.ToString() != scanFPWindow.CurrentToken?.ConsumerID)
                {
                    scanFPWindow.CurrentToken = null;
                }
            }

            // When TokenBalanceRequested is set, the swipe only answers that request: the else
            // branch clears the flag and logs the balance, with no routing and no screen change.
            if (!TokenBalanceRequested)
            {
                if (creditHandler.Mode == OperationMode.INFO || creditHandler.Mode == OperationMode.REPLENISH)
                {
                    if (e.Info.Type == Talmemex.Devices.Readers.MagStripeReader.CardType.Loyalty)
                    {
                        // If the kiosk is offline and offline transactions are disabled, a loyalty
                        // card in INFO or REPLENISH mode gets the decline screen, and none of the
                        // card state below is stored.
                        if (KioskOnline == false && OfflineTransactionsAllowed == false)
                        {
                            string response = GetMessage("OfflineTransactionsDisabledMessage");

                            if (response.Length > 255)
                            {
                                response = response.Substring(0, 255);
                            }

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                creditDeclinedWindow.ShowAddFunds(false);
                                creditDeclinedWindow.SetText("Unable to process transaction", response);
                                logger.Info("Loyalty card swiped offline with offline transactions disabled");
                                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.CREDIT_DECLINED));
                            });
                        }
                        else
                        {
                            LoyaltyEmail = e.Info.Email;
                            logger.Info("Email taken from credit handler during replenish, email={0}", e.Info.Email);

                            // In cash refill, the stored balance and IDs are replaced only when a
                            // different consumer or card is swiped, so swiping the same card again
                            // keeps CurrentLoyaltyAmount as it was. The card is then registered
                            // with the handler in REPLENISH mode, the validator is enabled and the
                            // cash swipe screen is shown.
                            if (CashRefillMode)
                            {
                                if (CurrentConsumerID != e.Info.ConsumerID || CurrentCardID != e.Info.CardID)
                                {
                                    // The (int) cast relies on the range check above; balance
                                    // holds cents, so 1250 gives 12.50.
                                    CurrentLoyaltyAmount = CurrencyUtilities.CentsToDollars((int)balance);
                                    CurrentConsumerID = e.Info.ConsumerID;
                                    CurrentCardID = e.Info.CardID;
                                }

                                creditHandler.Mode = OperationMode.REPLENISH;
                                creditHandler.setLoyaltyCard(new LoyaltyCard(CurrentConsumerID, CurrentCardID));
                                creditHandler.EnableValidator();
                                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.CARD_SWIPE_ANIMATION, CardSwipeDetectionType.CASH));
                                logger.Info("Name: {0}  Detected(Cash Refill Mode)", LoyaltyCardName);
                            }
                            else if (ProcessMoreCard)
                            {
                                // Unlike the cash-refill branch, this path always takes the new
                                // card's balance and IDs. It shows the balance on the loyalty info
                                // screen together with the current online state.
                                creditHandler.Mode = OperationMode.REPLENISH;
                                CurrentLoyaltyAmount = CurrencyUtilities.CentsToDollars((int)balance);
                                CurrentConsumerID = e.Info.ConsumerID;
                                CurrentCardID = e.Info.CardID;
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    loyaltyInfoWindow.updateUI(CurrencyUtilities.FormatAmount(LoyaltyCardBalance), KioskOnline);
                                    HideWindow(scanFPWindow);
                                });
                                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_INFO));
                                logger.Info("Name: {0}  Detected, Card Info Online State: {1}", LoyaltyCardName, e.WasOnline);
                            }
                        }
                    }
                    else
                    {
                        // A non-loyalty card in INFO or REPLENISH mode clears LoyaltyEmail, so an
                        // earlier loyalty card's email is not kept.
                        logger.Info("Card info not set, Name: {0} Email: {1} should be cleared", LoyaltyCardName, e.Info.Email);
                        LoyaltyEmail = "";
                    }
                }
                else
                {
                    // In any other mode, such as AUTHORIZE, a loyalty swipe only stores the email,
                    // which the log notes may not be available offline; other card types clear it.
                    if (e.Info.Type == Talmemex.Devices.Readers.MagStripeReader.CardType.Loyalty)
                    {
                        LoyaltyEmail = e.Info.Email;

                        if (KioskOnline)
                        {
                            logger.Info("Email taken from credit handler, {0}", e.Info.Email);
                        }
                        else
                        {
                            logger.Info("Kiosk Offline, Unable to get email address");
                        }
                    }
                    else
                    {
                        if (e.Info.Type == Talmemex.Devices.Readers.MagStripeReader.CardType.CREDIT_DEBIT)
                        {
                            logger.Info("Credit Card scanned while out of purchase cycle.");
                        }
                        else if (e.Info.Type == Talmemex.Devices.Readers.MagStripeReader.CardType.Loyalty)
                        {
                            logger.Info("Loyalty Card scanned while out of purchase cycle.");
                        }
                        else
                        {
                            logger.Info("Unknown card type scanned while out of purchase cycle.");
                        }

                        LoyaltyEmail = "";
                    }
                }
            }
            else
            {
                // Because the flag is cleared here, only the next card info after a request is
                // treated as a token balance answer.
                TokenBalanceRequested = false;
                logger.Info(string.Format("Token balance acquired: {0}", CurrencyUtilities.FormatAmount(LoyaltyCardBalance)));
            }

            ResetGlobalTimer();
        }

        /// <summary>
        /// An event for when a card is scanned
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreditHandler_CardScanned(object sender, EventArgs e)
        {
            // The processing screen and ProcessingPayment are set only where a scan can start a
            // payment: not on startup, on the loyalty request screen, on config pages or during a
            // cash refill. While ProcessingPayment is true, TimerDone keeps resetting the idle
            // counter instead of timing out.
            if (CurrentDisplayMode != DisplayMode.STARTUP && CurrentDisplayMode != DisplayMode.LOYALTY_REQUEST && ConfigPagesInView == false && CashRefillMode == false)
            {
                ProcessingPayment = true;
                ShowPaymentProcessing();
            }
        }

        /// <summary>
        /// Event for when an expected card was scanned
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreditHandler_ExpectedCardScanned(object sender, CardScannedEventArgs e)
        {
            ResetGlobalTimer();

            if (e.Type == Talmemex.Devices.Readers.MagStripeReader.CardType.CREDIT_DEBIT)
            {
                logger.Info("Credit Card Scanned");
            }
            else if (e.Type == Talmemex.Devices.Readers.MagStripeReader.CardType.Loyalty)
            {
                logger.Info("Loyalty Card Scanned");
            }

            // For authorisations and refills, the payment-select window is hidden and the
            // processing window, if one exists, is made topmost. That window may already be null
            // after CreditHandler_PaymentProcessingError closed it.
            if (creditHandler.Mode == OperationMode.AUTHORIZE || creditHandler.Mode == OperationMode.REPLENISH)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (paymentProcessingWindow != null)
                    {
                        paymentProcessingWindow.Topmost = true;
                    }
                    paymentSelectWindow.Hide();
                });
            }
        }

        /// <summary>
        /// Event for when a payment network request has been initiated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreditHandler_PaymentNetworkRequestStarted(object sender, EventArgs e)
        {
            ResetGlobalTimer();
            // Windows change here only for a purchase in progress on the checkout or search
            // screen: the search window stops being topmost so the processing window can cover it.
            if (creditHandler.Mode == OperationMode.AUTHORIZE)
            {
                if (CurrentDisplayMode == DisplayMode.CHECKOUT || CurrentDisplayMode == DisplayMode.SEARCH)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        searchWindow.Topmost = false;
                        if (paymentProcessingWindow != null)
                        {
                            paymentProcessingWindow.Topmost = true;
                        }
                        paymentSelectWindow.Hide();
                    });
                }
            }
        }

        /// <summary>
        /// Event for whenever credit processing has encountered an error
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreditHandler_PaymentProcessingError(object sender, PaymentProccessingErrorEventArgs e)
        {
            ResetGlobalTimer();
            // The processing window is closed and the field nulled on the UI thread, so the null
            // checks in the scan and network-request handlers skip it afterwards.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (paymentProcessingWindow != null)
                {
                    paymentProcessingWindow.Close();
                    paymentProcessingWindow = null;
                }
            });

            // Each listed error clears ProcessingPayment so the idle timeout can run again; an
            // error type not listed leaves it unchanged. Only a network failure does more: it
            // marks the kiosk offline, and it shows a wait message only during AUTHORIZE.
            switch (e.ErrorType)
            {
                case PaymentProcessingError.BAD_CARD_DATA:
                    ProcessingPayment = false;
                    logger.Error("Bad Card Data, Credithandler Payment Processing Error");
                    break;
                case PaymentProcessingError.NETWORK_FAILURE:
                    ProcessingPayment = false;
                    logger.Error("Network Communication Failure, Credit Handler Payment Processing Error");
                    if (creditHandler.Mode == OperationMode.AUTHORIZE)
                    {
                        ShowMessage("We applogize, the process is taking longer than expected, please wait . . .");
                    }
                    SetKioskOffline();
                    break;
                case PaymentProcessingError.REMOTE_EXCEPTION:
                    ProcessingPayment = false;
                    logger.Error("Remote Server Exception, Credit Handler Payment Processing Error");
                    break;
            }
        }

        private void CreditHandler_RefillCompleted(object sender, FinancialTransactionEventArgs e)
        {
            // Outside REPLENISH mode, refill results are ignored apart from the timer reset.
            if (creditHandler.Mode == OperationMode.REPLENISH)
            {
                // RES_OK counts as a completed refill. A sale row is written
                // only for credit-card refills, while the mode is reset for every type.
                if (e.ReturnCode == FinancialResult.RES_APPROVED || e.ReturnCode == FinancialResult.RES_OK)
                {
                    // The substitute SalesTransaction, built from the transaction ID and the
                    // current time, is used when the event carries no PurchasedItems.
                    if (e.Type == TransactionType.Credit)
                    {
                        // A card refill carries no sale items: its total row holds the refilled amount.
                        dataLayerAccess.AddSaleData(e.TransactionID, e.Amount, e.PurchasedItems ?? new SalesTransaction((int)e.TransactionID, DateTime.Now), DBDataLayerV2.DatabaseDataAccessV2.ESalesType.Cashless);
                    }
                    // Mode returns to IDLE on both success and failure, so a further refill needs
                    // REPLENISH to be set again, as CreditHandler_CardInfoAcquired does.
                    creditHandler.Mode = OperationMode.IDLE;
                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_FUNDS));
                    logger.Info("Name: {0} Card Refill Complete", LoyaltyCardName);
                    PlaySound(new SoundPlayArgs(Sound.THANK_YOU));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        creditDeclinedWindow.ShowAddFunds(false);
                        creditHandler.Mode = OperationMode.IDLE;
                        showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.CREDIT_DECLINED));
                        logger.Warn("Name: {0} Card Refill Rejected", LoyaltyCardName);
                    });
                }
            }
            ResetGlobalTimer();
        }

        private void CreditHandler_ReplenishReady(object sender, ReplenishReadyEventArgs e)
        {
            // Card credit is added only outside cash refill, for a CREDIT replenish with a
            // positive LabelLoyaltySelected. During a cash refill a credit card gets a refusal
            // message, and any other type is ignored.
            if (!CashRefillMode)
            {
                if (e.Type == ReplenishType.CREDIT && LabelLoyaltySelected > 0)
                {
                    if (ShowRefillConfirmation)
                    {
                        // With confirmation on, CREDIT_APPROVED is shown for CARD_AND_CASH with
                        // LabelLoyaltySelected as the amount, and no credit is added here.
                        showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.CREDIT_APPROVED, PaymentMode.CARD_AND_CASH, (double)LabelLoyaltySelected));
                        logger.Info("Name: {0} Card Replenish Ready Event", LoyaltyCardName);
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.PAYMENT_PROCESSING));

                            // Without confirmation the refill is sent at once. LoyaltySelected is
                            // in currency units and is multiplied by 100 for cents, so 25 becomes
                            // 2500. A fingerprint token sends the credit through AddCreditToken; a
                            // token survives only if it matched the swiped card in
                            // CreditHandler_CardInfoAcquired.
                            if (scanFPWindow != null && scanFPWindow.CurrentToken != null)
                            {
                                (creditHandler as USATCreditHandler).AddCreditToken(scanFPWindow.CurrentToken, (int)(LoyaltySelected * 100));
                            }
                            else
                            {
                                creditHandler.AddCredit((int)(LoyaltySelected * 100));
                            }

                            creditApprovedWindow.ResetText();
                            logger.Info("Name: {0} Successful Replenish Completed", LoyaltyCardName);
                        });
                    }
                }
            }
            else
            {
                if (e.Type == ReplenishType.CREDIT)
                {
                    ShowMessage("Unable to process credit cards during cash refill");
                    logger.Warn("Credit Card Detected during Cash Refill");
                }
            }
            ResetGlobalTimer();
        }

        private void CreditHandler_SaleCompleted(object sender, FinancialTransactionEventArgs e)
        {
            // The sale total comes from PurchasedItems.SalesTotalCents, so the event must carry
            // items. The fee is passed in currency units: KioskFee 50 plus KioskFeeTax 4 gives
            // (decimal)54 / 100 = 0.54, or 0 when KioskFeeApplied, as set by DecideKioskFee for
            // this sale, is false.
            dataLayerAccess.AddSaleData(e.TransactionID, e.PurchasedItems.SalesTotalCents, e.PurchasedItems, DBDataLayerV2.DatabaseDataAccessV2.ESalesType.Cashless, KioskFeeApplied ? (decimal)(KioskFee + KioskFeeTax) / 100 : 0);
            logger.Info("Sale Completed");

            ResetGlobalTimer();
        }

        /// <summary>
        /// Event for whenevr an unxpected card is scanned
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreditHandler_UnexpectedCardScanned(object sender, CardScannedEventArgs e)
        {
            ResetGlobalTimer();
            logger.Info("Unexpected Card Detected");
        }

        private void CreditHandler_BillInserted(object sender, BillValidatorEventArgs e)
        {
            // InsertedCashAmount adds up bills since it was last zeroed in the payment-select
            // handlers, and the swipe animation window is told of the change on the UI thread.
            InsertedCashAmount += e.Amount;
            ResetGlobalTimer();
            logger.Info("Bill Validator {0:C} inserted", e.Amount);
            Application.Current.Dispatcher.Invoke(() =>
            {
                cardSwipeAnimationWindow.SetInsertedCashAmount();
            });

            string meter = string.Empty;

            // The DEX meter name follows the bill value, so a 20 records DEX_BILL_ADDED_20.
            // Because only one value can match, the separate ifs after the first else-if pick the
            // same name an else-if chain would.
            if (e.Amount == 1)
                meter = "DEX_BILL_ADDED_1";
            else if (e.Amount == 5)
                meter = "DEX_BILL_ADDED_5";
            if (e.Amount == 10)
                meter = "DEX_BILL_ADDED_10";
            if (e.Amount == 20)
                meter = "DEX_BILL_ADDED_20";
            if (e.Amount == 50)
                meter = "DEX_BILL_ADDED_50";

            //Here we add the corresponding DEX event
            dataLayerAccess.AddDEXEvent(meter, DateTime.Now, -1);
        }

        private void CreditHandler_BillEscrowed(object sender, BillValidatorEventArgs e)
        {
            ResetGlobalTimer();
            logger.Info("Cash Escrowed Event");
        }

        private void CreditHandler_ValidatorStateChanged(object sender, ValidatorStateEventArgs e)
        {
            // In escrow mode, each state change opens a modal MessageBox, which blocks this
            // handler until it is dismissed; the log entry and timer reset follow only after that.
            if (EscrowMode)
            {
                MessageBox.Show("Validator State: " + e.State);
            }

            logger.Info("Validator State Changed");

            ResetGlobalTimer();
        }

        #endregion

        #region Payment Select

        private void PaymentSelectWindow_MoreCardSelected(object sender, EventArgs e)
        {
            // Choosing the loyalty card only opens the swipe screen; the handler's mode and
            // amounts are left to the swipe handlers.
            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.CARD_SWIPE_ANIMATION, CardSwipeDetectionType.MORE));
            logger.Info("PaymentSelectWindow {0} Card Selected", LoyaltyCardName);
            ResetGlobalTimer();
        }

        private void PaymentSelectWindow_FingerprintSelected(object sender, EventArgs e)
        {
            ShowfingerprintManager(new FingerprintOperation(FingerprintMode.PAYMENTS));
        }

        private void PaymentSelectWindow_CreditCardSelected(object sender, EventArgs e)
        {
            // During a refill, the credit choice only moves to the refill amount screen and leaves
            // the handler in REPLENISH. For a purchase, the cents amount and the fee are set
            // before the mode becomes AUTHORIZE. The fee here uses the current KioskFeeApplied and
            // is replaced by DecideKioskFee once the card type is known.
            if (creditHandler.Mode == OperationMode.REPLENISH)
            {
                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_REFILL));
                logger.Info("Credit Card Payment Selected Credit Mode INFO");
            }
            else
            {
                creditHandler.AuthAmount = CurrencyUtilities.DollarsToCents(GrandTotal);
                creditHandler.AuthFee = KioskFeeApplied ? KioskFee + KioskFeeTax : 0;

                creditHandler.Mode = OperationMode.AUTHORIZE;

                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.CARD_SWIPE_ANIMATION, CardSwipeDetectionType.CREDIT));
                logger.Info("Credit Card Payment Selected");

            }

            // Inserted cash is zeroed on both paths, so bills counted earlier don't carry into
            // this payment.
            InsertedCashAmount = 0;
            ResetGlobalTimer();
        }

        /// <summary>
        /// Payment select window event, please ensure CASH refill mode is used for loyalty cards
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PaymentSelectWindow_CashSelected(object sender, EventArgs e)
        {
            // Cash starts a refill only in REPLENISH. The current card is registered, the
            // validator enabled and CashRefillMode set, which sends the scan, card-info and
            // replenish handlers down their cash-refill paths until ProcessCreditApproval clears
            // it. In other modes only the cash swipe screen is shown.
            if (creditHandler.Mode == OperationMode.REPLENISH)
            {
                creditHandler.setLoyaltyCard(new LoyaltyCard(CurrentConsumerID, CurrentCardID));
                creditHandler.EnableValidator();
                InsertedCashAmount = 0;
                CashRefillMode = true;
                EscrowMode = false;
            }

            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.CARD_SWIPE_ANIMATION, CardSwipeDetectionType.CASH));
            logger.Info("Cash Payment Selected");

            ResetGlobalTimer();
        }
        #endregion

        private void EndKioskSession(object sender, EventArgs e)
        {
            logger.Info("Ending session, going home");
            // Ends the session the same way an idle timeout does in TimerDone.
            GlobalTimerComplete();
        }
        #endregion

        private void ProcessCreditApproval()
        {
            // The cart is turned into a SalesTransaction once and used both for finalising and for
            // the log summary, so both show the same items.
            SalesTransaction sales = shoppingCartToSalesList(_shoppingCart);

            // The fee goes to the handler in currency units: 54 cents of fee plus tax becomes
            // 0.54, and without the fee 0.0 is sent.
            if (KioskFeeApplied)
            {
                creditHandler.creditFinalizePayment(sales, CurrencyUtilities.CentsToDollars(KioskFee + KioskFeeTax));
            }
            else
            {
                creditHandler.creditFinalizePayment(sales, 0.0);
            }

            // The summary is a single log line: the total (with the fee when it applies), one
            // segment per product and, when it applies, the fee itself.
            StringBuilder saleSummary = new StringBuilder();
            saleSummary.Append(string.Format("Total Sale: {0:C} ", KioskFeeApplied ? GrandTotalWithKioskFee : GrandTotal));
            foreach (SalesItem item in sales.Products)
            {
                saleSummary.Append(string.Format("{0} | Total Charged: {1:C} | Price: {2:C} | Tax: {3:C} | TaxRate: {4:P} | Quantity: {5} ", item.Description, item.TotalSale, item.UnitPrice, item.UnitTax, item.UnitTaxRate, item.Quantity));
            }
            if (KioskFeeApplied)
            {
                saleSummary.Append(string.Format(" Total Kiosk Fee (w/Tax): {0:C}", CurrencyUtilities.CentsToDollars(KioskFee + KioskFeeTax)));
            }

            logger.Info(saleSummary.ToString());

            PlaySound(new SoundPlayArgs(Sound.THANK_YOU));
            // Screen changes run on the UI thread, and the approved window's text is reset after
            // the receipt screen is requested.
            Application.Current.Dispatcher.Invoke(() =>
            {
                showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.RECEIPT));
                creditApprovedWindow.ResetText();
            });
            logger.Info("Continue from Successful Credit Approved");

            // After finalising, the validator is disabled and the cash-refill and escrow flags are
            // cleared, so the next session starts with neither set.
            DisableValidator();
            CashRefillMode = false;
            EscrowMode = false;
        }

        private void DataLayerAccess_SQLConnectionFailure(object sender, DBLayerV2Utilities.Utilities.SQLFailureArgs e)
        {
            // Shows the failure text in a modal box, which blocks the calling thread until it is
            // dismissed.
            MessageBox.Show(e.FailureDescription);
        }



        /// <summary>
        /// Runs on each timer tick. timerTime counts ticks since the last ResetGlobalTimer and is
        /// compared with a timeout chosen by screen: PurchaseTimeout, ReceiptTimeout or
        /// GlobalTimeout. While a payment is processing, the counter is reset instead, so TimerDone
        /// doesn't end a session mid-payment. Outside config pages the tick also loads data once,
        /// starts the background cache and log tasks, and sends an error-report email when one is
        /// due. An exception is logged and ends that tick early.
        /// </summary>
        private void TimerDone(object sender, EventArgs e)
        {
            try
            {
                //Not processing payment
                if (ProcessingPayment == false)
                {
                    //Purchase
                    if (CurrentDisplayMode == DisplayMode.PURCHASE)
                    {
                        // The check runs before the increment at the end of the tick, so with
                        // PurchaseTimeout 30 the session ends on the 31st tick after a reset, when
                        // timerTime is 30.
                        if (timerTime >= PurchaseTimeout)
                        {
                            GlobalTimerComplete();
                            logger.Info("Purchase timeout occured");
                        }
                    }

                    //Receipt
                    else if (CurrentDisplayMode == DisplayMode.RECEIPT)
                    {
                        if (timerTime >= ReceiptTimeout)
                        {
                            GlobalTimerComplete();
                            logger.Info("Receipt timeout occured");
                        }
                    }

                    //Global
                    else
                    {
                        if (timerTime >= GlobalTimeout)
                        {
                            GlobalTimerComplete();
                            logger.Info("General global timer timeout occured");
                        }
                    }
                }

                //processing payment
                else
                {
                    ResetGlobalTimer();
                }

                if (ConfigPagesInView == false)
                {
                    // Data loads on the first tick outside config pages. When machines exist, the
                    // first becomes current for dext, the full list becomes its cache and
                    // FakeProduct its only extra product. dataLoaded is set even when no machines
                    // were found, so loading is not retried.
                    if (!dataLoaded)
                    {
                        loadData();
                        if (_machines != null && _machines.Count > 0)
                        {
                            dext.ExtraProducts.Clear();
                            dext.ExtraProducts.Add(dataLayerAccess.FakeProduct);
                            dext.MachineCache = _machines.ToArray();
                            dext.Machine = _machines[0];
                        }

                        dataLoaded = true;
                    }

                    // These two tasks are started on every tick outside config pages, with no
                    // check for earlier ones still running.
                    Task.Factory.StartNew(() =>
                    {
                        GetAllKioskPlanogramProductsCached();
                    });

                    //Remove old logs Thread
                    Task.Factory.StartNew(() =>
                    {
                        RemoveOldLogs();
                    });

                    DateTime now = DateTime.Now;

                    // The alert email runs only when an address other than the NOT SET marker is
                    // configured, and only once NextAlert has passed.
                    if (!string.IsNullOrEmpty(AlertEmail) && AlertEmail != "NOT SET")
                    {
                        if (now.CompareTo(NextAlert) >= 0)
                        {
                            // After a failed send, LastAlert is moved back to LastGoodEmail and
                            // UpdateOptions is called, so the query below covers errors since
                            // LastGoodEmail.
                            if (EmailFault)
                            {
                                LastAlert = LastGoodEmail;
                                UpdateOptions();
                                EmailFault = false;
                            }

                            using (DBDataLayerV2.DatabaseDataAccessV2 access = new DBDataLayerV2.DatabaseDataAccessV2())
                            {
                                DBDataLayerV2.Log[] all = access.GetAllLogs();
                                List<string> entries = new List<string>();

                                // Only ERROR entries newer than LastAlert are reported, each as
                                // one HTML table row with level, message, note, and date and time.
                                IEnumerable<DBDataLayerV2.Log> query = from x in all where x.Timestamp > LastAlert && x.LogLevel == "ERROR" select x;

                                entries.Clear();
                                foreach (DBDataLayerV2.Log log in query)
                                {
                                    entries.Add( string.Format("<tr><td>{0}</td><td style=\"width:500px;\"><p>{1}</p></td><td><p>{2}</p></td><td>{3} {4}</td></tr>",
                                                    log.LogLevel, log.Message, log.Note, log.Timestamp.ToLongDateString(), log.Timestamp.ToLongTimeString()));
                                }

                                // No email is sent when there are no new errors, but NextAlert and
                                // LastAlert still move forward below.
                                if (entries.Count() > 0)
                                {   
                                    StringBuilder builder = new StringBuilder();
                                    builder.Append("<style>td{color:gray; text-align:center} th{font-weight:bold} h2{font-weight:bold; color:black}</style>");
                                    builder.Append("<h1>Kiosk Alerts Report " + now.ToShortDateString() + " " + now.ToShortTimeString() + "</h1>");
                                    builder.Append("<table><tr><th>Level</th><th>Message</th><th>Notes</th><th>Timestamp</th></tr>");
                                    builder.Append("<tr><td colspan=\"4\"><hr/></td></tr>");

                                    foreach (string entry in entries)
                                    {
                                        builder.Append(entry);
                                        builder.Append("<tr><td colspan=\"4\"><hr/></td></tr>");
                                    }


                                    builder.Append("</table>");

                                    KioskUI.Types.EmailMessage message = new KioskUI.Types.EmailMessage();
                                    message.From = "postmaster@mail.example";
                                    message.To = AlertEmail;
                                    message.Bcc = "alerts@mail.example";
                                    message.Subject = String.Format("Kiosk Error Report for Kiosk: {0} at {1}; KioskID: {2}, TVID: {3}", KioskName, KioskLocation, KioskSerialID, GetTeamViewerID());

                                    message.Body = builder.ToString();

                                    SendEmail(message);
                                }
                            }

                            // The next check is due one EmailAlertEmailInterval.Delay from now, so
                            // a one-hour delay puts the next report an hour later. Setting
                            // LastAlert to now starts the next report where this one ended, and
                            // UpdateOptions is called with both values.
                            NextAlert = DateTime.Now.Add(EmailAlertEmailInterval.Delay);
                            LastAlert = DateTime.Now;
                            UpdateOptions();
                        }
                    }
                }


                // The increment comes after all the work, so an exception earlier in the tick
                // leaves the counter unchanged for that tick.
                timerTime++;

                // On the setup screen, the uptime display is refreshed on each tick from
                // LastRestart.
                if (CurrentDisplayMode == DisplayMode.SETUP)
                {
                    configureKioskWindow.RefreshUpTime(LastRestart);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Timer Done Exception Thrown");
            }
        }

        public void ResetGlobalTimer()
        {

            // Zeroing the counter restarts all three timeouts in TimerDone. When the timer is
            // disabled, only the counter changes and the timer stays stopped.
            timerTime = 0;
            if (InactivityTimer.IsEnabled)
            {
                InactivityTimer.Stop();
                // Stopping and restarting restarts the interval from now, so a tick can't land
                // just after the counter is zeroed. The interval is 0 days, 1 hour by the
                // TimeSpan(days, hours, minutes, seconds, ms) overload, as set at start.
                InactivityTimer.Interval = new TimeSpan(0, 1, 0, 0, 0);
                InactivityTimer.Start();
            }
        }
    }
}
