/*
 * Shows one log entry as a row of text fields. When its View button is pressed, it raises ViewMore
 * with the entry's id so the host can show the whole record.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SearchResultControl
{
    /// <summary>
    /// Interaction logic for LogRecord.xaml
    /// </summary>
    public partial class LogRecord : UserControl
    {
        /// <summary>
        /// Raised by the View button with the log id.
        /// </summary>
        public event EventHandler<int> ViewMore;

        private int LogID;

        public LogRecord(int id, string level, string type, string eventLevel, DateTime timestamp, string message, string note)
        {
            InitializeComponent();

            LogID = id;
            tbLogLevel.Text = level;
            tbLogType.Text = type;
            tbLogEventLevel.Text = eventLevel;
            // The timestamp is formatted in the current culture.
            tbLogTimestamp.Text = timestamp.ToString();
            tbLogMessage.Text = message;
            tbLogNote.Text = note;
        }

        private void btnViewMore_Click(object sender, RoutedEventArgs e)
        {
            // With no handler attached ViewMore is null, and raising it would throw.
            if (ViewMore != null)
                ViewMore(this, LogID);
        }
    }
}
