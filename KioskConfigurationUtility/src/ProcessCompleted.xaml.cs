using System.Windows;

namespace KioskConfigurationUtility
{
    /// <summary>
    /// Interaction logic for ProcessCompleted.xaml
    /// </summary>
    public partial class ProcessCompleted : Window
    {
        /// <summary>
        /// Opened by MainWindow's timer after the final save; shutdown follows shortly.
        /// </summary>
        public ProcessCompleted()
        {
            InitializeComponent();
        }
    }
}
