/*
 * Displays one log entry in a window. UpdateUI copies the timestamp, type, level and message into
 * properties and text fields, then rebuilds the notes panel from the notes string and scrolls it
 * back to the top. ResetTextFields puts a loading placeholder into the four text fields but leaves
 * the notes panel as it was until the next UpdateUI. The close button only raises CloseSelected,
 * so whoever subscribes decides what closing does.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for LogDetailView.xaml
    /// </summary>
    public partial class LogDetailView : Window
    {
        public event EventHandler<EventArgs> CloseSelected;

        public DateTime Timestamp { get; private set; }
        public string Type { get; private set; }
        public string Level { get; private set; }
        public string Message { get; private set; }
        public string Notes { get; private set; }

        public LogDetailView()
        {
            InitializeComponent();
        }

        public void UpdateUI(string eventType, DateTime timestamp, string type, string level, string message, string notes)
        {
            // Assign the Values from the Parameter to their Property Holder Counterparts
            this.Timestamp = timestamp;
            this.Type = type;
            this.Level = level;
            this.Message = message;

            // Long date and long time follow the current culture and are joined by one space.
            this.tbxTimestamp.Text = this.Timestamp.ToLongDateString() + " " + this.Timestamp.ToLongTimeString();
            this.tbxType.Text = this.Type;
            this.tbxLevel.Text = this.Level;
            this.tbMessageDetail.Text = this.Message;


            // The literal text "split" separates the notes, and empty pieces are dropped:
            // "AsplitB" gives two blocks, while "splitsplit" gives none. A null notes string
            // throws here, before the panel is cleared.
            string[] splitNotes = notes.Split(new string[] { "split" }, StringSplitOptions.RemoveEmptyEntries);
            // Clearing first keeps repeated calls from stacking the blocks of earlier entries.
            spNoteDetail.Children.Clear();

            if (splitNotes != null)
            {
                foreach (string s in splitNotes)
                {
                    TextBlock logMessageDetails = new TextBlock();
                    // The fixed width makes each block wrap at 1020 units inside the scroll
                    // viewer.
                    logMessageDetails.Width = 1020;
                    logMessageDetails.TextWrapping = TextWrapping.Wrap;
                    logMessageDetails.TextAlignment = TextAlignment.Left;
                    logMessageDetails.FontFamily = new FontFamily("Yu Gothic UI");
                    logMessageDetails.FontSize = 24;
                    logMessageDetails.Text = s;
                    this.spNoteDetail.Children.Add(logMessageDetails);
                }
            }
            else
            {
                TextBlock logMessageDetails = new TextBlock();
                logMessageDetails.Width = 1020;
                logMessageDetails.TextWrapping = TextWrapping.Wrap;
                logMessageDetails.TextAlignment = TextAlignment.Left;
                logMessageDetails.FontFamily = new FontFamily("Yu Gothic UI");
                logMessageDetails.FontSize = 24;
                logMessageDetails.Text = notes;
                this.spNoteDetail.Children.Add(logMessageDetails);
            }
            // A new entry starts at the top instead of at the scroll position left by the previous
            // entry.
            this.svNotesDetail.ScrollToHome();
        }

        public void ResetTextFields()
        {
            tbxTimestamp.Text = "Loading . . .";
            tbxType.Text = "Loading . . .";
            tbxLevel.Text = "Loading . . .";
            tbMessageDetail.Text = "Loading . . .";
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The null check stops a NullReferenceException when nobody has subscribed; with no
            // subscriber the click does nothing.
            if (this.CloseSelected != null)
                this.CloseSelected(this, EventArgs.Empty);
        }
    }
}
