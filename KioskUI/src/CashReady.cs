/*
 * Confirmation window showing an inserted cash amount that will be added to the loyalty card; the
 * yes button raises Continued and the cancel button raises Canceled, leaving the next step to
 * subscribers.
 */
namespace KioskUI
{
  using System;
  using System.Windows;
  using System.Windows.Controls;

  using SeltaDor;

  public partial class CashReady : Window
  {
    private MainWindow winMain;

    public event EventHandler<EventArgs> Canceled;

    public event EventHandler<EventArgs> Continued;

    public CashReady(MainWindow win)
    {
      InitializeComponent();
      winMain = win;
    }

    /// <summary>
    /// The amount and the card-name instruction are filled only here, since the constructor sets
    /// neither.
    /// </summary>
    public void SetCashAmount(int amount)
    {
      tbInsertedAmount.Text = CurrencyUtilities.FormatAmount(amount);
      //Display Card Type
      tbInstructions.Text = string.Format(string.Format("This amount will be added to your {0} card", winMain.LoyaltyCardName));
    }

    private void btnYes_Click(object sender, RoutedEventArgs e)
    {
      if (Continued != null)
      {
        Continued(this, EventArgs.Empty);
      }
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
