/*
 * Plain message window: UpdateUI shows a message and sets Display to true, and ClearText empties
 * it and sets Display back to false.
 */
using System;
using System.Windows;

/// <summary>
/// Interaction logic for GenericPopup.xaml
/// </summary>
namespace KioskUI
{
    public partial class GenericPopup : Window
    {
        public String DisplayText { get; private set; }
        /// <summary>
        /// Tracks whether a message is shown, not whether the window itself is visible.
        /// </summary>
        public bool Display { get; private set; }

        public GenericPopup()
        {
            InitializeComponent();
            tbText.Text = "";
            Display = false;
        }

        public void UpdateUI(String message)
        {
            DisplayText = message;
            tbText.Text = DisplayText;
            Display = true;
            // Forces a layout pass so the new text is measured at once.
            this.UpdateLayout();
        }

        public void ClearText()
        {
            DisplayText = "";
            tbText.Text = DisplayText;
            Display = false;
            this.UpdateLayout();
        }

        private void Window_LayoutUpdated(object sender, EventArgs e)
        {

        }

    }
}
