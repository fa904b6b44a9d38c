/*
 * Only loads the window's XAML-defined content; the code adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace KioskUI
{
    public partial class TransactionsProcessing : Window
    {
        public TransactionsProcessing()
        {
            InitializeComponent();
        }
    }
}
