/*
 * Drives the kiosk's screen navigation. thread_showWindow takes a WindowOperationArgs and resets
 * shared session flags. It then shows the requested window, usually calls hideWindows with that
 * window to close the others, and records CurrentDisplayMode. configureWindows creates the screen
 * windows once and wires their events to shared handlers, so screens are shown and hidden rather
 * than rebuilt, and it must run before any navigation dereferences them. hideWindows either hides
 * at once or, while ConfigPagesInView is set, defers the hiding to hideTimer, whose tick runs
 * HideTimerDone; both paths keep HomePageInView in step with whether the main window is the
 * target.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Media;
using System.Drawing.Printing;
using System.Threading;
using System.Timers;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;
using VEDEXEngine;
using SeltaDor;
using SearchResultControl;
using Talmemex.FinancialManagement;
using DBLayerV2Utilities;
using KioskUI.Types;

namespace KioskUI
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{

		/// <summary>
		/// Callback thread function for handling window goto events.
		/// </summary>
		/// <param name="e">Window operation arguments</param>
		private void thread_showWindow(WindowOperationArgs e)
		{
			// These flag values are the default for every navigation, and cases that need
			// otherwise set them again: HOME restores buttonsEnabled and Topmost, LOYALTY_REFILL
			// clears ProcessMoreCard, and PAYMENT_PROCESSING sets ProcessingPayment. Topmost is
			// dropped first so the main window does not sit above the window a case shows.
			Topmost = false;
			buttonsEnabled = false;
			HomePageInView = false;
			ProcessMoreCard = true;
			ProcessingPayment = false;
            // dext is switched off on every navigation, and no case here turns it back on.
            dext.Enabled = false;
            ResetGlobalTimer();
            logger.Info("Window Operation - Navigate to {0}", e.WindowOperation.ToString());
			// Most cases show the target, refresh it, raise it to Topmost where needed, pass it to
			// hideWindows so the rest close, then set CurrentDisplayMode. Cases that skip
			// hideWindows, such as CARD_SWIPE_ANIMATION, PAYMENT_SELECT and KEYBOARD_POPUP, leave
			// the screens beneath them visible. An operation with no case gets only the reset
			// above.
			switch (e.WindowOperation)
			{
				case WindowOperationArgs.Operations.HOME:
					// The timers started by OPERATOR_DASHBOARD and TEMPERATURE_ALERTS are stopped
					// on return home, so they don't keep running while their windows are hidden.
					operatorDashboardWindow.DisableTimer();
					temperatureAlertsWindow.DisableTimer();
					resetCamera();
					buttonsEnabled = true;
					checkCart();
					// hideWindows(this) marks home in view and ends config mode. If config pages
					// were showing, this only starts hideTimer, and the hiding and flag changes
					// wait for its tick. Topmost is restored only after this call.
					hideWindows(this);
					RunGarbageCollector();
					CurrentDisplayMode = DisplayMode.HOME;
					Topmost = true;
					break;
				case WindowOperationArgs.Operations.CARD_SWIPE_ANIMATION:
					// The window was built with CREDIT in configureWindows, so the detected card
					// type from the args replaces it on every show.
					cardSwipeAnimationWindow.setCardType(e.DetectedCardType);
					cardSwipeAnimationWindow.Show();
					cardSwipeAnimationWindow.SetInsertedCashAmount();
					CurrentDisplayMode = DisplayMode.PURCHASE;
					break;
				case WindowOperationArgs.Operations.CASH_CONTINUE:
					// hideWindows is not called here, so the cash ready screen that led here is
					// hidden explicitly, and other screens stay open under this Topmost window.
					cashContinueWindow.Show();
					cashContinueWindow.Topmost = true;
					cashContinueWindow.SetCashAmounts(LabelInsertedCashAmount);
					cashReadyWindow.Hide();
					CurrentDisplayMode = DisplayMode.LOYALTY_REFILL;
					break;
				case WindowOperationArgs.Operations.CASH_PAYMENT:
					cashPaymentWarningWindow.Show();
					hideWindows(cashPaymentWarningWindow);
					CurrentDisplayMode = DisplayMode.LOYALTY_REFILL;
					break;
				case WindowOperationArgs.Operations.CASH_READY:
					cashReadyWindow.Show();
					cashReadyWindow.Topmost = true;
					cashReadyWindow.SetCashAmount(LabelInsertedCashAmount);
					CurrentDisplayMode = DisplayMode.LOYALTY_REFILL;
					break;
				case WindowOperationArgs.Operations.CONFIGURE_KIOSK:
					// The window is shown and refreshed before hideWindows, so it is already up
					// when the others are hidden. This case does not set ConfigPagesInView itself,
					// so the hide is deferred only if config pages were already marked in view.
					configureKioskWindow.Show();
					configureKioskWindow.UpdateUI();
					configureKioskWindow.LoadPresets();

					hideWindows(configureKioskWindow);
					configureKioskWindow.Topmost = true;
					CurrentDisplayMode = DisplayMode.SETUP;
					break;
				case WindowOperationArgs.Operations.CREDIT_APPROVED:
					ResetGlobalTimer();
					logger.Info("Detected amount from credit card auth: {0:C}", e.ApprovedAmount);
					// This replaces the 0.0 amount and CARDS_ONLY mode the window was constructed
					// with.
					creditApprovedWindow.SetApprovedAmount(e.ApprovedAmount, e.PayMode, LoyaltyCardName);
					creditApprovedWindow.Show();
					// The processing window is closed and the field nulled. A closed WPF window
					// cannot be shown again, and the null lets this check and the one in
					// PAYMENT_PROCESSING skip it. CREDIT_DECLINED, LOYALTY_FUNDS and RECEIPT do
					// the same.
					if (paymentProcessingWindow != null)
					{
						paymentProcessingWindow.Close();
						paymentProcessingWindow = null;
					}
					creditApprovedWindow.Topmost = true;
					CurrentDisplayMode = DisplayMode.PURCHASE;
					break;
				case WindowOperationArgs.Operations.CREDIT_DECLINED:
					creditDeclinedWindow.Show();
					if (paymentProcessingWindow != null)
					{
						paymentProcessingWindow.Close();
						paymentProcessingWindow = null;
					}
					int tPrice = 0;
					foreach (var item in CurrentShoppingCart)
					{
						// Builds the decline re-authorization total in cents from price plus tax,
						// times quantity. For example, 1.99 + 0.12 at quantity 3 gives 6.33, which
						// becomes 633. Each line is rounded to the cent, as checkCart does, and an
						// empty cart gives 0.
						tPrice += ((item.CartItem.Price + item.CartItem.TaxAmount) * item.Quantity).DollarsToCents();
					}
					// The handler is set up for another authorization of the cart total in cents.
					// The kiosk fee and its tax go into AuthFee, and only when KioskFeeApplied is
					// set; otherwise the fee is 0.
					creditHandler.AuthAmount = tPrice;
					creditHandler.AuthFee = KioskFeeApplied ? KioskFee + KioskFeeTax : 0;
					creditHandler.Mode = OperationMode.AUTHORIZE;
					creditDeclinedWindow.Topmost = true;
					hideWindows(creditDeclinedWindow);
					CurrentDisplayMode = DisplayMode.PURCHASE;
					break;
				case WindowOperationArgs.Operations.DEBUGGER_VIEW:
					debuggerViewWindow.UpdateUI();
					debuggerViewWindow.ResetIndex();
					debuggerViewWindow.Show();
					CurrentDisplayMode = DisplayMode.SETUP;
					break;
				case WindowOperationArgs.Operations.DEX_VIRTUAL_MACHINES:
					dexVMsWindow.Show();
					hideWindows(dexVMsWindow);
					dexVMsWindow.Topmost = true;
					CurrentDisplayMode = DisplayMode.SETUP;
					break;
				case WindowOperationArgs.Operations.EMAIL_RECEIPT:
					emailReceiptWindow.Show();
					emailReceiptWindow.updateUI();
					// Length > 1 treats an empty or one-character LoyaltyEmail as no address. For
					// example, "a" leaves the field blank.
					if (LoyaltyEmail.Length > 1)
						emailReceiptWindow.SetEmailAddress(LoyaltyEmail);
					else
						emailReceiptWindow.SetEmailAddress("");
					hideWindows(emailReceiptWindow);
					ResetGlobalTimer();
					CurrentDisplayMode = DisplayMode.EMAIL_RECEIPT;
					break;
				case WindowOperationArgs.Operations.GENERIC_POPUP:
					ShowMessage("Whoah, what happened???");
					hideWindows(genericPopupWindow);
					break;
				case WindowOperationArgs.Operations.KEYBOARD_POPUP:
					keyboardPopupWindow.UpdateUI();
					// The popup keeps these args, so it carries the KeyboardReturnType chosen by
					// the caller, such as LOYALTY_EMAIL from the comm select handler.
					keyboardPopupWindow.SetWinOpArgs(e);
					keyboardPopupWindow.Show();
					// The keyboard and keypad cases hide each other, so only one input pad shows
					// at a time. Neither case calls hideWindows, so the screen beneath stays
					// visible.
					keypadPopupWindow.Hide();
					break;
				case WindowOperationArgs.Operations.KEYPAD_POPUP:
					keypadPopupWindow.Show();
					keyboardPopupWindow.Hide();
					keypadPopupWindow.Topmost = true;
					break;
				case WindowOperationArgs.Operations.LOYALTY_CARD_CARRIER:
					LoyaltyCardCarrierWindow.UpdateUI();
					LoyaltyCardCarrierWindow.Show();
					break;
				case WindowOperationArgs.Operations.LOYALTY_CARD_COMM_SELECT:
					LoyaltyCardCommSelectWindow.Show();
					hideWindows(LoyaltyCardCommSelectWindow);
					break;
				case WindowOperationArgs.Operations.LOYALTY_CARD_COMPLETED:
					LoyaltyCardCompletedWindow.Show();
					LoyaltyCardCompletedWindow.Topmost = true;
					hideWindows(LoyaltyCardCompletedWindow);
					break;
				case WindowOperationArgs.Operations.LOYALTY_CARD_CONFIRMATION:
					// This passes whether an email longer than one character is held. The comm
					// select handlers clear the email when mobile is chosen and the cell number
					// when email is chosen, so the flag shows which contact route was picked.
					LoyaltyCardConfirmationWindow.UpdateUI(LoyaltyCardEmail.Length > 1);
					LoyaltyCardConfirmationWindow.Show();
					break;
				case WindowOperationArgs.Operations.LOYALTY_CARD_DIRECTOR:
					LoyaltyCardDirectorWindow.UpdateUI();
					LoyaltyCardDirectorWindow.Show();
					hideWindows(LoyaltyCardDirectorWindow);
					break;
				case WindowOperationArgs.Operations.LOYALTY_DECLINED:
					loyaltyDeclinedWindow.Show();
					hideWindows(loyaltyDeclinedWindow);
					CurrentDisplayMode = DisplayMode.PURCHASE;
					break;
				case WindowOperationArgs.Operations.LOYALTY_FUNDS:
					loyaltyFundsAddedWindow.Show();
					loyaltyFundsAddedWindow.updateUI();
					hideWindows(loyaltyFundsAddedWindow);
					CurrentDisplayMode = DisplayMode.LOYALTY_REFILL;
					if (paymentProcessingWindow != null)
					{
						paymentProcessingWindow.Close();
						paymentProcessingWindow = null;
					}
					break;
				case WindowOperationArgs.Operations.LOYALTY_INFO:
					loyaltyInfoWindow.Show();
					hideWindows(loyaltyInfoWindow);
					CurrentDisplayMode = DisplayMode.LOYALTY_REFILL;
					break;
				case WindowOperationArgs.Operations.LOYALTY_PAYMENT:
					// The handler mode is switched to replenish before the loyalty card is
					// attached, so the card is set under replenish mode.
					creditHandler.Mode = OperationMode.REPLENISH;
					creditHandler.setLoyaltyCard(new LoyaltyCard(CurrentConsumerID, CurrentCardID));
					loyaltyPaymentWindow.Show();
					loyaltyPaymentWindow.updateUI();
					hideWindows(loyaltyPaymentWindow);
					CurrentDisplayMode = DisplayMode.LOYALTY_REFILL_CC;
					break;
				case WindowOperationArgs.Operations.LOYALTY_REFILL:
					creditHandler.Mode = OperationMode.REPLENISH;
					// LOYALTY_REFILL is the only case that clears ProcessMoreCard after the reset
					// at the top. It reports the same LOYALTY_REQUEST display mode as the request
					// screen.
					ProcessMoreCard = false;
					loyaltyRefillWindow.Show();
					loyaltyRefillWindow.updateUI();
					hideWindows(loyaltyRefillWindow);
					CurrentDisplayMode = DisplayMode.LOYALTY_REQUEST;
					break;
				case WindowOperationArgs.Operations.LOYALTY_REQUEST:
					creditHandler.Mode = OperationMode.REPLENISH;
					loyaltyRequestWindow.Show();
					loyaltyRequestWindow.updateUI();
					hideWindows(loyaltyRequestWindow);
					CurrentDisplayMode = DisplayMode.LOYALTY_REQUEST;
					break;
				case WindowOperationArgs.Operations.MANAGE_PLANOGRAMS:
					managePlanogramsWindow.Show();
					hideWindows(managePlanogramsWindow);
					managePlanogramsWindow.Topmost = true;
					CurrentDisplayMode = DisplayMode.SETUP;
					break;
				case WindowOperationArgs.Operations.OPERATOR_DASHBOARD:
					operatorDashboardWindow.Show();
					// Dismissals are reset and the dashboard timer is started each time the
					// dashboard opens; HOME stops the timer again.
					operatorDashboardWindow.ResetDismissed();
					operatorDashboardWindow.UpdateUI();
					operatorDashboardWindow.EnableTimer();
					operatorDashboardWindow.Topmost = true;
					// Setting this before hideWindows sends this hide, and every later one,
					// through hideTimer until a hide targets the main window.
					ConfigPagesInView = true;
					hideWindows(operatorDashboardWindow);
					CurrentDisplayMode = DisplayMode.SETUP;
					break;
				case WindowOperationArgs.Operations.PAYMENT_PROCESSING:
					ShowPaymentProcessing();
					// ProcessingPayment is set after ShowPaymentProcessing. This case does not
					// call hideWindows, which would clear the flag, so it stays true until the
					// next navigation resets it. paymentProcessingWindow can still be null here,
					// hence the guard.
					ProcessingPayment = true;
					if (paymentProcessingWindow != null)
						paymentProcessingWindow.Topmost = true;
					CurrentDisplayMode = DisplayMode.PURCHASE;
					break;
				case WindowOperationArgs.Operations.PAYMENT_SELECT:
					// This replaces the CARDS_ONLY mode given at construction with the mode
					// carried in the args.
					paymentSelectWindow.SetPaymentMode(e.PayMode);
					paymentSelectWindow.Show();
					paymentSelectWindow.updateUI();
					CurrentDisplayMode = DisplayMode.PURCHASE;
					break;
				case WindowOperationArgs.Operations.PRODUCT_SEARCH:
					searchWindow.Show();
					searchWindow.updateUI();
					// Going to search turns off cash refill and escrow, rejects any bill held, and
					// disables the validator before the cart is checked. SHOPPING_CART repeats the
					// same steps.
					CashRefillMode = false;
					EscrowMode = false;
					RejectBill();
					DisableValidator();
					hideWindows(searchWindow);
					checkCart();
					CurrentDisplayMode = DisplayMode.SEARCH;
					break;
				case WindowOperationArgs.Operations.RECEIPT:
					receiptViewWindow.updateUI();
					receiptViewWindow.Show();
					hideWindows(receiptViewWindow);
					if (paymentProcessingWindow != null)
					{
						paymentProcessingWindow.Close();
						paymentProcessingWindow = null;
					}
					ResetGlobalTimer();
					CurrentDisplayMode = DisplayMode.RECEIPT;
					break;
				case WindowOperationArgs.Operations.RESTART_KIOSK:
					restartKioskWindow.Show();
					restartKioskWindow.Topmost = true;
					hideWindows(restartKioskWindow);
					CurrentDisplayMode = DisplayMode.SETUP;
					break;
				case WindowOperationArgs.Operations.SHOPPING_CART:
					shoppingCartWindow.Show();
					shoppingCartWindow.updateUI();
					// These are the same cash shutdown steps as PRODUCT_SEARCH, so both browsing
					// screens start with the validator off.
					CashRefillMode = false;
					EscrowMode = false;
					RejectBill();
					DisableValidator();
					hideWindows(shoppingCartWindow);
					checkCart();
					CurrentDisplayMode = DisplayMode.CHECKOUT;
					break;
				case WindowOperationArgs.Operations.TEMPERATURE_ALERTS:
					temperatureAlertsWindow.Show();
					temperatureAlertsWindow.UpdateUI();
					temperatureAlertsWindow.EnableTimer();
					temperatureAlertsWindow.Topmost = true;
					hideWindows(temperatureAlertsWindow);
					CurrentDisplayMode = DisplayMode.SETUP;
					break;
				case WindowOperationArgs.Operations.TRANSACTION_CANCELED:
					transactionCanceledWindow.UpdateUI();
					transactionCanceledWindow.Show();
					// A cancel returns the handler to AUTHORIZE and disables the validator.
					// hideWindows is not called, so the previous screen stays behind this Topmost
					// window.
					creditHandler.Mode = OperationMode.AUTHORIZE;
					DisableValidator();
					transactionCanceledWindow.Topmost = true;
					CurrentDisplayMode = DisplayMode.PURCHASE;
					break;
			}
		}

		/// <summary>
		/// Handles the hide timer event when done hiding.
		/// </summary>
		/// <param name="sender">Dispatch Timer object</param>
		/// <param name="e">Dispatch Timer event arguments</param>
		private void HideTimerDone(object sender, EventArgs e)
		{
			// Runs on the hideTimer tick after hideWindows deferred a hide. A window is spared if
			// it is in hideList, matched by instance, or has the main window's type. Unlike the
			// immediate path, GenericPopup and PaymentProcessing windows are hidden here too.
			foreach (Window window in Application.Current.Windows)
			{
				if (!hideList.Contains(window) && window.GetType() != this.GetType())
					window.Hide();
			}
			// As filled by hideWindows, the list holds one window. Only if it is the main window
			// is HomePageInView set and ConfigPagesInView cleared; otherwise HomePageInView
			// becomes false and ConfigPagesInView stays set. An empty list leaves both flags
			// unchanged.
			foreach (var window in hideList)
			{
				if (window.GetType() == this.GetType())
				{
					HomePageInView = true;
					ConfigPagesInView = false;
					break;
				}
				HomePageInView = false;
			}
			// Clearing the list and stopping the timer makes each tick one-shot; the next deferred
			// hide starts the timer again.
			hideList.Clear();
			hideTimer.Stop();
		}

		/// <summary>
		/// Hides all windows except the one targeted. Using the dispatch timer to hide configuration pages before hiding
		///  all the other pages.
		/// </summary>
		/// <param name="win">Window to be left unhidden</param>
		public void hideWindows(Window win)
		{
			// Every call clears ProcessingPayment, so the flag survives only while no screen
			// change goes through here.
			ProcessingPayment = false;
			// In config mode the hide is deferred. The list is cleared and then given the new
			// target, so if this is called twice before the tick, only the last target is spared.
			if (ConfigPagesInView)
			{
				hideList.Clear();
				hideList.Add(win);
				if (!hideTimer.IsEnabled)
				{
					hideTimer.Stop();
				}
				hideTimer.Start();
				return;
			}
			// Application.Current.Windows is non-generic, so each item comes out as object and is
			// cast back to Window before hiding.
			foreach (var window in Application.Current.Windows)
			{
				// Windows are matched by type, so every open window of the target's type survives,
				// along with the main window, GenericPopup and PaymentProcessing. This keeps
				// popups and the processing overlay up across navigation.
				if (window.GetType() != win.GetType() && window.GetType() != this.GetType() && window.GetType() != typeof(GenericPopup) && window.GetType() != typeof(PaymentProcessing))
				{
					(window as Window).Hide();
				}
			}
			// Targeting the main window marks home in view and ends config mode. Any other target
			// only clears HomePageInView and leaves ConfigPagesInView as it was.
			if (win.GetType() == this.GetType())
			{
				HomePageInView = true;
				ConfigPagesInView = false;
				return;
			}
			HomePageInView = false;
		}

		/// <summary>
		/// Hides the window object specified in the function call.
		/// </summary>
		/// <param name="win">Window to hide</param>
		public void HideWindow(Window win)
		{
			// A null window does nothing.
			if (win != null)
			{
				// Dispatcher.Invoke runs the hide on the UI thread and blocks until it finishes,
				// so this can be called from worker threads.
				Application.Current.Dispatcher.Invoke(() =>
				{
					foreach (var window in Application.Current.Windows)
					{
						// Every open window with the same type as win is hidden, not only the
						// instance passed in.
						if (window.GetType() == win.GetType())
						{
							(window as Window).Hide();
						}
					}
				});
			}
		}

		/// <summary>
		/// Configures the window objects and their event handling.
		/// </summary>
		private void configureWindows()
		{
			// This must run before any navigation, because thread_showWindow dereferences these
			// fields. Values passed to constructors, such as CREDIT, 0.0 and CARDS_ONLY, are
			// replaced when the window is shown.
			cardSwipeAnimationWindow = new CardSwipeAnimation(this, CardSwipeDetectionType.CREDIT);
			// Cancel and continue events from many windows feed the shared WindowCanceled and
			// WindowContinued handlers.
			cardSwipeAnimationWindow.Canceled += WindowCanceled;
			// StateChanged goes to WindowChangedState on these windows; LoyaltyCardDirectorWindow
			// and updateRunningWindow are not subscribed.
			cardSwipeAnimationWindow.StateChanged += WindowChangedState;

			cashContinueWindow = new CashContinue(this);
			cashContinueWindow.Canceled += WindowCanceled;
			cashContinueWindow.StateChanged += WindowChangedState;

			cashPaymentWarningWindow = new CashPaymentWarning();
			cashPaymentWarningWindow.Canceled += WindowCanceled;
			cashPaymentWarningWindow.Continued += WindowContinued;
			cashPaymentWarningWindow.StateChanged += WindowChangedState;

			cashReadyWindow = new CashReady(this);
			cashReadyWindow.Continued += WindowContinued;
			cashReadyWindow.Canceled += WindowCanceled;
			cashReadyWindow.StateChanged += WindowChangedState;

			configureKioskWindow = new ConfigureKiosk(this);
			configureKioskWindow.changeScreen += ChangeScreen;
			configureKioskWindow.StateChanged += WindowChangedState;

			creditApprovedWindow = new CreditApproved(0.0, PaymentMode.CARDS_ONLY);
			creditApprovedWindow.UserCanceled += WindowCanceled;
			creditApprovedWindow.UserApproved += WindowContinued;
			creditApprovedWindow.StateChanged += WindowChangedState;

			creditDeclinedWindow = new CreditDeclined();
			creditDeclinedWindow.Canceled += WindowCanceled;
			creditDeclinedWindow.AddCash += CreditDeclinedWindow_AddCash;
			creditDeclinedWindow.StateChanged += WindowChangedState;

			debuggerViewWindow = new DebuggerView(this);
			debuggerViewWindow.changeScreen += ChangeScreen;
			debuggerViewWindow.StateChanged += WindowChangedState;

			dexVMsWindow = new DexVirtualMachines(this);
			dexVMsWindow.changeScreen += ChangeScreen;
			dexVMsWindow.StateChanged += WindowChangedState;

			emailReceiptWindow = new EmailReceipt();
			emailReceiptWindow.Canceled += EmailReceiptWindow_Canceled;
			emailReceiptWindow.SendMail += EmailReceiptWindow_SendMail;
			// The email receipt, keyboard and keypad windows all send key presses to the shared
			// KeyboardKeyPressed handler.
			emailReceiptWindow.KeyPressed += KeyboardKeyPressed;
			emailReceiptWindow.StateChanged += WindowChangedState;

			keyboardPopupWindow = new KeyboardPopup();
			keyboardPopupWindow.Canceled += WindowCanceled;
			keyboardPopupWindow.KeyboardResponse += KeyboardPopupWindow_KeyboardResponse;
			keyboardPopupWindow.KeyPressed += KeyboardKeyPressed;
			keyboardPopupWindow.StateChanged += WindowChangedState;

			keypadPopupWindow = new KeypadPopup();
			keypadPopupWindow.Canceled += WindowCanceled;
			keypadPopupWindow.KeypadResponse += KeypadPopupWindow_KeypadResponse;
			keypadPopupWindow.KeyPressed += KeyboardKeyPressed;
			keypadPopupWindow.StateChanged += WindowChangedState;

			LoyaltyCardCarrierWindow = new LoyaltyCardCarrier(this);
			LoyaltyCardCarrierWindow.Continue += WindowContinued;
			LoyaltyCardCarrierWindow.GoBack += WindowCanceled;
			LoyaltyCardCarrierWindow.StateChanged += WindowChangedState;

			LoyaltyCardCommSelectWindow = new LoyaltyCardCommSelect();
			LoyaltyCardCommSelectWindow.EmailSelected += LoyaltyCardCommSelectWindow_EmailSelected;
			LoyaltyCardCommSelectWindow.MobileSelected += LoyaltyCardCommSelectWindow_MobileSelected;
			// GoBack on this window goes to WindowContinued, whereas GoBack on the carrier and
			// confirmation windows goes to WindowCanceled.
			LoyaltyCardCommSelectWindow.GoBack += WindowContinued;
			LoyaltyCardCommSelectWindow.Cancel += WindowCanceled;
			LoyaltyCardCommSelectWindow.StateChanged += WindowChangedState;

			LoyaltyCardCompletedWindow = new LoyaltyCardCompleted();
			LoyaltyCardCompletedWindow.OKPressed += WindowContinued;
			LoyaltyCardCompletedWindow.StateChanged += WindowChangedState;

			LoyaltyCardConfirmationWindow = new LoyaltyCardConfirmation(this);
			LoyaltyCardConfirmationWindow.Submit += LoyaltyCardConfirmationWindow_Submit;
			LoyaltyCardConfirmationWindow.GoBack += WindowCanceled;
			LoyaltyCardConfirmationWindow.StateChanged += WindowChangedState;

			LoyaltyCardDirectorWindow = new LoyaltyCardDirector(this);
			LoyaltyCardDirectorWindow.StartSignup += LoyaltyCardDirectorWindow_StartSignup;
			LoyaltyCardDirectorWindow.UserCanceled += WindowCanceled;

			loyaltyDeclinedWindow = new LoyaltyDeclined();
			loyaltyDeclinedWindow.Canceled += WindowCanceled;
			loyaltyDeclinedWindow.AddFundsToCard += WindowContinued;
			loyaltyDeclinedWindow.StateChanged += WindowChangedState;

			loyaltyFundsAddedWindow = new LoyaltyFundsAdded(this);
			loyaltyFundsAddedWindow.changeScreen += ChangeScreen;
			loyaltyFundsAddedWindow.EndSession += EndKioskSession;
			loyaltyFundsAddedWindow.StateChanged += WindowChangedState;

			loyaltyInfoWindow = new LoyaltyInfo(this);
			loyaltyInfoWindow.changeScreen += ChangeScreen;
			loyaltyInfoWindow.EndSession += EndKioskSession;
			loyaltyInfoWindow.StateChanged += WindowChangedState;

			loyaltyPaymentWindow = new LoyaltyPayment(this);
			loyaltyPaymentWindow.changeScreen += ChangeScreen;
			loyaltyPaymentWindow.EndSession += EndKioskSession;
			loyaltyPaymentWindow.StateChanged += WindowChangedState;

			loyaltyRequestWindow = new LoyaltyRequest(this);
			loyaltyRequestWindow.changeScreen += ChangeScreen;
			loyaltyRequestWindow.EndSession += EndKioskSession;
			loyaltyRequestWindow.StateChanged += WindowChangedState;

			loyaltyRefillWindow = new LoyaltyWindow(this);
			loyaltyRefillWindow.changeScreen += ChangeScreen;
			loyaltyRefillWindow.EndSession += EndKioskSession;
			loyaltyRefillWindow.StateChanged += WindowChangedState;

			managePlanogramsWindow = new ManagePlanograms(this);
			managePlanogramsWindow.changeScreen += ChangeScreen;
			managePlanogramsWindow.StateChanged += WindowChangedState;

			operatorDashboardWindow = new OperatorDashboard(this);
			operatorDashboardWindow.changeScreen += ChangeScreen;
			operatorDashboardWindow.StateChanged += WindowChangedState;

			paymentSelectWindow = new PaymentSelect(this, PaymentMode.CARDS_ONLY);
			paymentSelectWindow.Canceled += WindowCanceled;
			paymentSelectWindow.CashSelected += PaymentSelectWindow_CashSelected;
			paymentSelectWindow.CreditCardSelected += PaymentSelectWindow_CreditCardSelected;
			paymentSelectWindow.MoreCardSelected += PaymentSelectWindow_MoreCardSelected;
			paymentSelectWindow.FingerprintSelected += PaymentSelectWindow_FingerprintSelected;
			paymentSelectWindow.StateChanged += WindowChangedState;

			receiptViewWindow = new ReceiptView(this);
			receiptViewWindow.Canceled += WindowCanceled;
			receiptViewWindow.EmailReceiptSelected += ReceiptViewWindow_EmailReceiptSelected;
			receiptViewWindow.PrintReceiptSelected += ReceiptViewWindow_PrintReceiptSelected;
			receiptViewWindow.StateChanged += WindowChangedState;

			restartKioskWindow = new RestartKiosk();
			restartKioskWindow.changeScreen += ChangeScreen;
			restartKioskWindow.StateChanged += WindowChangedState;

			searchWindow = new SearchWindow(this);
			searchWindow.changeScreen += ChangeScreen;
			searchWindow.EndSession += EndKioskSession;
			searchWindow.StateChanged += WindowChangedState;

			shoppingCartWindow = new ShoppingCart(this);
			shoppingCartWindow.changeScreen += ChangeScreen;
			shoppingCartWindow.EndSession += EndKioskSession;
			shoppingCartWindow.StateChanged += WindowChangedState;

			temperatureAlertsWindow = new TemperatureAlerts(this);
			temperatureAlertsWindow.changeScreen += ChangeScreen;
			temperatureAlertsWindow.StateChanged += WindowChangedState;

			transactionCanceledWindow = new TransactionCanceled(this);
			transactionCanceledWindow.ContinueShopping += WindowContinued;
			transactionCanceledWindow.StartOver += TransactionCanceledWindow_StartOver;
			transactionCanceledWindow.GoToLoyalty += TransactionCanceledWindow_GoToLoyalty;
			transactionCanceledWindow.StateChanged += WindowChangedState;

			// This window is created with no event handlers attached.
			updateRunningWindow = new UpdateRunning();
		}

		private void CreditDeclinedWindow_AddCash(object sender, EventArgs e)
		{
			ResetGlobalTimer();
            // A declined card sends the shopper to the loyalty request screen, which sets the
            // handler to replenish.
            showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_REQUEST));
        }

		/// <summary>
		/// Any state change forces the sender back to maximized, so a minimize or restore is
		/// undone. Every subscriber wired in configureWindows is a Window.
		/// </summary>
		private void WindowChangedState(object sender, EventArgs e)
		{
			(sender as Window).WindowState = WindowState.Maximized;
		}

		private void LoyaltyCardDirectorWindow_StartSignup(object sender, EventArgs e)
		{
			// The global timer is reset before signup starts, so the shopper gets a full timeout
			// period.
			ResetGlobalTimer();
			StartLoyaltyCardSignup();
		}

		private void LoyaltyCardCommSelectWindow_EmailSelected(object sender, EventArgs e)
		{
			// Picking email clears the cell number, and picking mobile clears the email, so only
			// one contact route is kept. The keyboard is preset with the current LoyaltyCardEmail,
			// so reopening it shows the earlier entry.
			showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.KEYBOARD_POPUP, KeyboardReturnType.LOYALTY_EMAIL));
			LoyaltyCardCell = "";
			keyboardPopupWindow.PresetText(LoyaltyCardEmail);
		}

		private void LoyaltyCardCommSelectWindow_MobileSelected(object sender, EventArgs e)
		{
			// Picking mobile opens the carrier screen with the carrier held in
			// LoyaltyCardCarrier.CarrierID already selected.
			showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_CARD_CARRIER));
			LoyaltyCardEmail = "";
			LoyaltyCardCarrierWindow.SelectCarrier(LoyaltyCardCarrier.CarrierID);
		}
	}
}
