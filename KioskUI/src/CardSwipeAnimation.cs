namespace KioskUI
{
  using System;
  using System.Windows;

  using SeltaDor;

  /// <summary>
  /// Animation window that invites the user to swipe a card.
  /// </summary>
  public partial class CardSwipeAnimation : Window
  {
    private CardSwipeDetectionType _cardType;

    /// <summary>
    /// Gets or sets what type of card we're looking to swipe.
    /// </summary>
    public CardSwipeDetectionType CardType
    {
      get { return _cardType; }
      private set { _cardType = value; }
    }

    private int _insertedAmount;

    /// <summary>
    /// Get how much cash has been inserted so far into the current cash reload session.
    /// </summary>
    public int InsertedCashAmount
    {
      get { return _insertedAmount; }
      private set { _insertedAmount = value; }
    }

    private int _targetAmount;

    /// <summary>
    /// The maximum amount that can be loaded on the card.
    /// </summary>
    public int TargetAmount
    {
      get { return _targetAmount; }
      private set { _targetAmount = value; }
    }

    /// <summary>
    /// A timer for waiting to see if the user is going to insert bills.
    /// </summary>
    private System.Windows.Threading.DispatcherTimer CashRefillWaitTimer = new System.Windows.Threading.DispatcherTimer();

    /// <summary>
    /// Occurs when this window has been canceled or closed.
    /// </summary>
    public event EventHandler<EventArgs> Canceled;

    /// <summary>
    /// A reference of the MainWindow to access the Validator.
    /// </summary>
    private MainWindow winMain;

    /// <summary>
    /// Constructor.
    /// </summary>
    public CardSwipeAnimation(MainWindow win, CardSwipeDetectionType cType)
    {
      InitializeComponent();

      // winMain must be set before setCardType. The MORE branch reads winMain.LoyaltyCardName, and
      // SetInsertedCashAmount reads winMain.LabelInsertedCashAmount.
      winMain = win;

      // link the timer:
      CashRefillWaitTimer.Interval = new TimeSpan(0, 0, 3);
      // Each tick raises Canceled once. The handler stops the timer, so every StartTimer call
      // gives a single 3-second wait and not a repeating one.
      CashRefillWaitTimer.Tick += this.CashRefillWaitTimerDone;

      setCardType(cType);

      // if showing cash card type, also show the cash amount that has already been deposited
      if (cType == CardSwipeDetectionType.CASH)
      {
        // This seeds the display with any cash already deposited in this session, so the customer
        // does not see a zero after reopening the dialog.
        SetInsertedCashAmount();
      }
    }

    // Gets the CashRefillWaitTimer started
    private void StartTimer()
    {
      // start running the timer
      CashRefillWaitTimer.Start();
    }

    // When the CashRefillWaitTimer finishes, finish the transaction
    private void CashRefillWaitTimerDone(object sender, EventArgs e)
    {
      // Stop the timer if it's stillrunning
      CashRefillWaitTimer.Stop();

      // invoke the Canceled event
      if (Canceled != null)
      {
        // The window does not close itself. The subscriber decides what finishing means.
        Canceled(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Every branch sets the same full set of controls, so switching modes leaves nothing behind
    /// from the previous mode. This includes hiding tbWaitForCash and showing btnClose again. Any
    /// other card type leaves the window as it was.
    /// </summary>
    public void setCardType(CardSwipeDetectionType cType)
    {
      CardType = cType;

      if (cType == CardSwipeDetectionType.CREDIT)
      {
        lblArrowLeft.Visibility = Visibility.Hidden;
        lblArrowRight.Visibility = Visibility.Visible;
        tbCurrentCashLabel.Visibility = Visibility.Hidden;
        tbCurrentCash.Visibility = Visibility.Hidden;
        lblCashIcon.Visibility = Visibility.Hidden;
        lblCreditIcon.Visibility = Visibility.Visible;
        tbInstructions.Visibility = Visibility.Visible;
        tbInstructionsCash.Visibility = Visibility.Hidden;
        tbCardType.Text = "Please swipe CREDIT card to continue";
        btnClose.Content = "Cancel";
        btnClose.Visibility = Visibility.Visible;
        tbWaitForCash.Visibility = Visibility.Hidden;
      }
      else if (cType == CardSwipeDetectionType.MORE)
      {
        lblArrowLeft.Visibility = Visibility.Hidden;
        lblArrowRight.Visibility = Visibility.Visible;
        tbCurrentCashLabel.Visibility = Visibility.Hidden;
        tbCurrentCash.Visibility = Visibility.Hidden;
        lblCashIcon.Visibility = Visibility.Hidden;
        lblCreditIcon.Visibility = Visibility.Visible;
        tbInstructions.Visibility = Visibility.Visible;
        tbInstructionsCash.Visibility = Visibility.Hidden;
        // The loyalty card name comes from the main window at the time of the call. Calling this
        // again picks up a changed name.
        tbCardType.Text = string.Format(string.Format("Please swipe{0}{1}{2}card to continue", Environment.NewLine, winMain.LoyaltyCardName, Environment.NewLine));
        btnClose.Content = "Cancel";
        btnClose.Visibility = Visibility.Visible;
        tbWaitForCash.Visibility = Visibility.Hidden;
      }
      else if (cType == CardSwipeDetectionType.CASH)
      {
        lblArrowLeft.Visibility = Visibility.Visible;
        lblArrowRight.Visibility = Visibility.Hidden;
        tbCurrentCashLabel.Visibility = Visibility.Visible;
        tbCurrentCash.Visibility = Visibility.Visible;
        lblCashIcon.Visibility = Visibility.Visible;
        lblCreditIcon.Visibility = Visibility.Hidden;
        tbInstructions.Visibility = Visibility.Hidden;
        tbInstructionsCash.Visibility = Visibility.Visible;
        tbCardType.Text = "Please insert cash to continue";
        // In CASH mode this button reads "Finish" and does not close immediately. See
        // btnClose_Click.
        btnClose.Content = "Finish";
        btnClose.Visibility = Visibility.Visible;
        tbWaitForCash.Visibility = Visibility.Hidden;
      }
    }

    /// <summary>
    /// Sets the amount of cash that has already been deposited.
    /// </summary>
    public void SetInsertedCashAmount()
    {
      // The amount is stored in every mode, but the text is only refreshed in CASH mode, because
      // the cash labels are hidden otherwise.
      InsertedCashAmount = winMain.LabelInsertedCashAmount;

      if (CardType == CardSwipeDetectionType.CASH)
      {
        tbCurrentCash.Text = CurrencyUtilities.FormatAmount(InsertedCashAmount);
      }
    }

    /// <summary>
    /// In CASH mode, pressing Finish hides the button, shows the wait message, and raises Canceled
    /// only after the 3-second timer. In the other modes Canceled is raised at once.
    /// </summary>
    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
     // start a timer to wait and see if the user is going to put more cash in
      if (CardType == CardSwipeDetectionType.CASH)
      {
        // hide button and let them know we're waiting for cash
        btnClose.Visibility = Visibility.Hidden;
        tbWaitForCash.Visibility = Visibility.Visible;
        // The validator is disabled before the wait starts, so no further bills are accepted while
        // the reload is finishing.
        winMain.DisableValidator();
        StartTimer();
      }
      else if (Canceled != null)
      {
        Canceled(this, EventArgs.Empty);
      }
    }
  }
}
