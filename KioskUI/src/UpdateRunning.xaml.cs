using System.Windows;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for UpdateRunning.xaml
    /// </summary>
    public partial class UpdateRunning : Window
    {
        /// <summary>
        /// KioskUI.UpdateRunning Constructor
        /// </summary>
        public UpdateRunning()
        {
            // Loads the fixed message layout. This window has no behaviour of its own; whoever
            // opens it must close it.
            InitializeComponent();
        }
    }
}
