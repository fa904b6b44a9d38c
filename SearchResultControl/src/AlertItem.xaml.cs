/*
 * Shows one alert summary. SetAlert stores an AlertInfo holding a count and a severity, and
 * UpdateUI turns it into an icon, a message with the count recolored, and button states. Clicking
 * Dismiss or View paints that button with the active brush and raises the matching event. Nothing
 * here reacts to those events, and the next UpdateUI call paints the buttons back to the normal
 * brush. The three icon brushes are built once in the constructor and are reused by every later
 * UpdateUI call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SearchResultControl
{
    /// <summary>
    /// Immutable pair of alert count and severity, both fixed by the constructor.
    /// </summary>
    public class AlertInfo
    {
        public enum AlertType { NORMAL, WARNING, CRITICAL }

        public int AlertCount
        {
            get; private set;
        }

        public AlertType Type
        {
            get; private set;
        }

        public AlertInfo(int count, AlertType type)
        {
            this.AlertCount = count;
            this.Type = type;
        }
    }
    /// <summary>
    /// Interaction logic for AlertItem.xaml
    /// </summary>
    public partial class AlertItem : UserControl
    {
        public event EventHandler<EventArgs> Dismissed;
        public event EventHandler<EventArgs> View;

        public AlertInfo AlertInformation
        {
            get; private set;
        }

        ImageBrush normalIMG;
        ImageBrush warningIMG;
        ImageBrush criticalIMG;

        SolidColorBrush alertHighlight = new SolidColorBrush(Color.FromArgb(255, 246, 179, 049));
        SolidColorBrush buttonActive = Brushes.Black;
        SolidColorBrush buttonNormal = new SolidColorBrush(Color.FromArgb(255, 0, 188, 212));


        public AlertItem()
        {
            InitializeComponent();

            normalIMG = new ImageBrush();
            // The pack URI is built from the running assembly's name, so the images must be
            // compiled as resources of that same assembly, under an Images folder.
            normalIMG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Images/Checkmark.png", UriKind.Absolute));


            warningIMG = new ImageBrush();
            warningIMG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Images/kiosk_ui_icon_alert_yellow.png", UriKind.Absolute));

            criticalIMG = new ImageBrush();
            criticalIMG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Images/kiosk_ui_icon_alert_red.png", UriKind.Absolute));
        }

        public void SetAlert(AlertInfo info)
        {
            this.AlertInformation = info;
            this.UpdateUI();
        }

        /// <summary>
        /// Requires SetAlert to have run first, because AlertInformation is null until then and is
        /// read here without a check.
        /// </summary>
        public void UpdateUI()
        {
            string message = "";
            // Counts above 999 are capped for display, so 1500 becomes "999+". The length of this
            // string also sets how many characters get highlighted below.
            string alertCount = AlertInformation.AlertCount > 999 ? "999+" : AlertInformation.AlertCount.ToString();

            switch (AlertInformation.Type)
            {
                case AlertInfo.AlertType.NORMAL:
                    message = "You have no pending alerts";
                    lblIcon.Background = normalIMG;
                    // With no pending alerts there is nothing to dismiss, so the button is hidden
                    // and its background is left as it was.
                    btnDismiss.Visibility = Visibility.Hidden;
                    btnView.Background = buttonNormal;

                    break;
                case AlertInfo.AlertType.WARNING:
                    message = "You have " +  alertCount + " warning alerts";
                    lblIcon.Background = warningIMG;
                    btnDismiss.Visibility = Visibility.Visible;
                    btnDismiss.Background = buttonNormal;
                    btnView.Background = buttonNormal;


                    break;
                case AlertInfo.AlertType.CRITICAL:
                    message = "You have " + alertCount + " critical alerts";
                    lblIcon.Background = criticalIMG;
                    btnDismiss.Visibility = Visibility.Visible;
                    btnDismiss.Background = buttonNormal;
                    btnView.Background = buttonNormal;


                    break;
            }

            FlowDocument fd = new FlowDocument();
            fd.Blocks.Add(new Paragraph(new Run(message)));

            tbAlertMessage.Document = fd;

            // Only the warning and critical messages contain the count, so only they get the
            // highlight.
            if (AlertInformation.Type == AlertInfo.AlertType.CRITICAL || AlertInformation.Type == AlertInfo.AlertType.WARNING)
            {
                TextRange range = new TextRange(this.tbAlertMessage.Document.ContentStart, this.tbAlertMessage.Document.ContentEnd);

                var rangeStart = tbAlertMessage.Document.ContentStart;



                // Offset 11 skips the opening edges of the Paragraph and the Run (one symbol each)
                // plus the nine characters of "You have ", which lands on the first digit. For
                // "999+" the end offset is 15.
                var start = rangeStart.GetPositionAtOffset(11);
                var end = rangeStart.GetPositionAtOffset(11 + alertCount.Length);

                range.Select(start, end);
                range.ApplyPropertyValue(TextElement.ForegroundProperty, alertHighlight);
            }
        }

        private void btnDismiss_Click(object sender, RoutedEventArgs e)
        {
            // The active brush stays until UpdateUI repaints the button.
            btnDismiss.Background = buttonActive;
            if (Dismissed != null)
            {
                Dismissed(this, EventArgs.Empty);
            }
        }

        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            btnView.Background = buttonActive;
            if (View != null)
            {
                View(this, EventArgs.Empty);
            }
        }

    }
}
