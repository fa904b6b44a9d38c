using System.Windows;
using System.Windows.Controls;

namespace KioskUI
{
    public partial class UpdateRunning : Window
    {
        /// <summary>
        /// Only loads the XAML; whoever opens this window must close it.
        /// </summary>
        public UpdateRunning()
        {
            InitializeComponent();
        }

 

    }
}
