/*
 * Window for the payment processing screen that only loads its markup and holds no state or
 * behaviour of its own.
 */
using DBDataLayerV2;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for PaymentProcessing.xaml
    /// </summary>
    public partial class PaymentProcessing : Window
    {
        public PaymentProcessing()
        {
            InitializeComponent();
        }

    }
}
