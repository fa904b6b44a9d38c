/*
 * On-screen form where the customer enters or confirms an email address for a receipt, using the
 * screen keyboard. Each edit keeps the text to one line and enables Send only when the address
 * passes the data-annotations email check. The window raises events and does not send mail itself;
 * SendMail carries the typed address, Canceled reports a cancel, and KeyPressed fires on each
 * keystroke or combo. A preset address set with SetEmailAddress appears in the box only when
 * updateUI runs afterward.
 */
using NLog;
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for EmailReceipt.xaml
    /// </summary>
    public partial class EmailReceipt : Window
    {
        public event EventHandler<EventArgs> Canceled;
        public event EventHandler<EmailRecipientResponse> SendMail;
        public event EventHandler<EventArgs> KeyPressed;

        public string PresetEmail { get; private set; }

        /// <summary>
        /// Validator shared by every check; empty text is rejected before it is consulted.
        /// </summary>
        private EmailAddressAttribute emailValidator = new EmailAddressAttribute();

        public EmailReceipt()
        {
            InitializeComponent();

            PresetEmail = "";
            // The keyboard's combo key adds ".com" through this handler and does not go through
            // tbEmailText_KeyUp.
            wkbScreenKeyboard.KeyComboPressed += WkbScreenKeyboard_KeyComboPressed;

            updateUI();
        }

        /// <summary>
        /// Only stores the preset and moves the caret; the textbox keeps its current text until
        /// updateUI copies PresetEmail into it.
        /// </summary>
        public void SetEmailAddress(string mail)
        {
            PresetEmail = mail;
            tbEmailText.SelectionStart = tbEmailText.Text.Length;
        }

        private void WkbScreenKeyboard_KeyComboPressed(object sender, EventArgs e)
        {
            if (KeyPressed != null)
            {
                KeyPressed(this, EventArgs.Empty);
            }

            // Appends ".com", then trims back to one line and revalidates, so overflow from the
            // suffix is cut at once.
            tbEmailText.Text += ".com";
            CheckLength();

            btnSendMail.IsEnabled = IsValidEmail(tbEmailText.Text);
            tbEmailText.SelectionStart = tbEmailText.Text.Length;
        }

        /// <summary>
        /// Resets the form: the box is cleared or refilled from PresetEmail, the caret goes to the
        /// end, and the keyboard keys are reset.
        /// </summary>
        public void updateUI()
        {
            tbEmailText.Focus();
            btnSendMail.IsEnabled = false;

            tbEmailText.Text = String.Empty;
            if (!string.IsNullOrEmpty(PresetEmail))
            {
                tbEmailText.Text = PresetEmail;
                // A preset of two or more characters enables Send without the email validation
                // used for typed text.
                if (PresetEmail.Length > 1)
                {
                    btnSendMail.IsEnabled = true;
                }
            }
            tbEmailText.SelectionStart = tbEmailText.Text.Length;
            this.UpdateLayout();
            wkbScreenKeyboard.ResetKeys();
        }

        private void CheckText()
        {
            if (KeyPressed != null)
            {
                KeyPressed(this, EventArgs.Empty);
            }

            CheckLength();
            btnSendMail.IsEnabled = IsValidEmail(tbEmailText.Text);
        }

        private bool IsValidEmail(string address)
        {
            return (!String.IsNullOrEmpty(address) && emailValidator.IsValid(address));
        }

        /// <summary>
        /// Drops one trailing character at a time while the text wraps past one line. For example,
        /// if 41 characters wrap, it removes characters until LineCount falls to 1.
        /// </summary>
        private void CheckLength()
        {
            int len = tbEmailText.Text.Length;
            while (tbEmailText.LineCount > 1)
            {
                len--;
                string temp = tbEmailText.Text.Substring(0, len);
                tbEmailText.Text = temp;
                tbEmailText.SelectionStart = temp.Length;
            }

        }

        private void wkbScreenKeyboard_KeyDown(object sender, KeyEventArgs e)
        {
            // Returns focus to the textbox so keyboard input keeps landing in the address field.
            tbEmailText.Focus();
        }

        private void tbEmailText_KeyUp(object sender, KeyEventArgs e)
        {
            CheckText();
        }

        private void btnClearText_Click(object sender, RoutedEventArgs e)
        {
            tbEmailText.Focus();
            tbEmailText.Text = "";
            btnSendMail.IsEnabled = false;
            this.UpdateLayout();
        }

        private void btnSendMail_Click(object sender, RoutedEventArgs e)
        {
            if (SendMail != null)
            {
                // Sends whatever text is currently in the box. Send is enabled only after a
                // validity check or a long-enough preset.
                SendMail(this, new EmailRecipientResponse { emailAddress = tbEmailText.Text });
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (Canceled != null)
            {
                Canceled(this, EventArgs.Empty);
            }
        }

    }

    public class EmailRecipientResponse
    {
        public string emailAddress { get; set; }
    }
}
