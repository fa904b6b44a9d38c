/*
 * Shows the cash inserted so far and asks the user to swipe the loyalty card for more or finish
 * the refill; the owner updates it through SetCashAmounts and handles Canceled from the button.
 */
namespace KioskUI
{
  using System;
  using System.Windows;
  using SeltaDor;

  public partial class CashContinue : Window
  {
    public event EventHandler<EventArgs> Canceled;

    /// <summary>
    /// A reference of the MainWindow.
    /// </summary>
    private MainWindow winMain;

    public CashContinue(MainWindow win)
    {
      InitializeComponent();
      winMain = win;
      tbCardType.Text = string.Format(string.Format("Swipe {0} card to add more cash or press Finish to complete refill", winMain.LoyaltyCardName));
    }

    /// <summary>
    /// Reformats the amount and rebuilds the prompt, so it uses MainWindow's card name as it is at
    /// each update.
    /// </summary>
    public void SetCashAmounts(int amount)
    {
      tbCurrentCash.Text = CurrencyUtilities.FormatAmount(amount);
      tbCardType.Text = string.Format(string.Format("Swipe {0} card to add more cash or press Finish to complete refill", winMain.LoyaltyCardName));
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      if (Canceled != null)
      {
        Canceled(this, EventArgs.Empty);
      }
    }
  }
}
