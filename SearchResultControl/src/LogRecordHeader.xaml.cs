using System.Windows;
using System.Windows.Controls;

namespace SearchResultControl
{
    /// <summary>
    /// Interaction logic for LogRecordHeader.xaml
    /// </summary>
    public partial class LogRecordHeader : UserControl
    {
        public LogRecordHeader()
        {
            // Named elements such as tbLogMessage stay null until this runs.
            InitializeComponent();
        }
    }
}
