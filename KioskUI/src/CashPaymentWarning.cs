/*
 * Warning window that only passes on the user's choice: the continue button raises Continued and
 * the close button raises Canceled, each with empty arguments and only when a handler is attached.
 */
namespace KioskUI
{
  using System;
  using System.Windows;

  public partial class CashPaymentWarning : Window
  {
    public event EventHandler Continued;

    public event EventHandler Canceled;

    public CashPaymentWarning()
    {
      InitializeComponent();
    }

    private void btnContinue_Click(object sender, RoutedEventArgs e)
    {
      if (Continued != null)
      {
        Continued(this, EventArgs.Empty);
      }
    }

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
      if (Canceled  != null)
      {
        Canceled(this, EventArgs.Empty);
      }
    }
  }
}
