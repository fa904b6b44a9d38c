/*
 * Shows a numeric keypad window with four entry modes: mobile number, loyalty card number,
 * security code, and an amount in cents. UpdateUI selects the mode and resets the entry. Each
 * key-up rebuilds CurrentValue from the digits in the text box up to the mode's limit, displays
 * them through processText, and enables Next once enough digits are present. Next raises
 * KeypadResponse with the unformatted digits, Cancel raises Canceled, and a one-shot timer moves
 * focus into the text box shortly after each UpdateUI.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using WpfKb.Controls;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for KeypadPopup.xaml
    /// </summary>
    public partial class KeypadPopup : Window
    {
        public event System.EventHandler<EventArgs> Canceled;
        public event System.EventHandler<KeypadInputResponse> KeypadResponse;
        public event System.EventHandler<EventArgs> KeyPressed;

        /// <summary>
        /// UpdateUI starts this timer and its first tick stops it, so it fires once, 250 ms after
        /// each mode change.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer FocusTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Holds only digits; the text box shows the formatted form.
        /// </summary>
        public string CurrentValue { get; private set; }
        /// <summary>
        /// Normally set through UpdateUI; assigning it directly changes neither the labels nor the
        /// box width.
        /// </summary>
        public KeypadMode Mode { get; set; }

        /// <summary>
        /// Public constructor to initialize WPF controls
        /// </summary>
        public KeypadPopup()
        {
            this.InitializeComponent();
            FocusTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            FocusTimer.Tick += FocusTimer_Tick;
            btnNext.IsEnabled = false;
            // Starts in mobile-number mode; callers switch modes with UpdateUI.
            UpdateUI(KeypadMode.CELL_NUMBER);
            tbNumberText.Focus();
        }

        void FocusTimer_Tick(object sender, EventArgs e)
        {
            tbNumberText.Focus();
            FocusTimer.Stop();
        }

        /// <summary>
        /// Called to set an initial value for the keypad
        /// </summary>
        /// <param name="text"></param>
        public void PresetText(string text)
        {
            // Digit limits match tbNumberText_KeyUp. An amount needs more than one digit and every
            // other mode needs the full count, so a 9-digit mobile number leaves Next disabled.
            // The given text is stored as CurrentValue unchanged.
            int maxNums = 0;
            CurrentValue = text;
            switch( this.Mode )
            {
                case KeypadMode.CELL_NUMBER:
                    maxNums = 10;
                    break;
                case KeypadMode.LOYALTY_CARD:
                    maxNums = 19;
                    break;
                case KeypadMode.SECURITY_CODE:
                    maxNums = 4;
                    break;
                case KeypadMode.MONEY:
                    maxNums = 5;
                    break;
            }

            if (Mode != KeypadMode.MONEY)
            {
                if (CurrentValue.Length >= maxNums)
                    btnNext.IsEnabled = true;
                else
                    btnNext.IsEnabled = false;
            }
            else
            {
                if (CurrentValue.Length > 1)
                    btnNext.IsEnabled = true;
                else
                    btnNext.IsEnabled = false;
            }

            tbNumberText.Text = processText( CurrentValue );
        }

        /// <summary>
        /// Called when keypad enter is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void wpfKeypad_KeypadResponse(object sender, KeypadReturn e)
        {
            tbNumberText.Focus();
        }

        /// <summary>
        /// Process digits pressed on keypad.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbNumberText_KeyUp(object sender, KeyEventArgs e)
        {
            int num;
            // A mode not listed below keeps a limit of 3 digits.
            int maxDigits = 3;
            int nums = 0;

            switch (Mode)
            {
                case KeypadMode.CELL_NUMBER:
                    maxDigits = 10;
                    break;

                case KeypadMode.LOYALTY_CARD:
                    maxDigits = 19;
                    break;

                case KeypadMode.SECURITY_CODE:
                    maxDigits = 4;
                    break;

                case KeypadMode.MONEY:
                    maxDigits = 5;
                    break;
            }

            // Delete clears the whole entry, not one character.
            if (e.Key == Key.Delete)
            {
                tbNumberText.Text = string.Empty;
            }

            // Rebuilding from the displayed text drops the brackets, spaces and hyphens that
            // processText added, and stopping at the limit discards extra digits. Typing
            // 12345678901 in mobile mode keeps 1234567890.
            CurrentValue = string.Empty;
            foreach (char c in tbNumberText.Text.ToCharArray())
            {
                if (Int32.TryParse(c.ToString(), out num))
                {
                    CurrentValue += c.ToString();
                    nums++;
                    if (nums >= maxDigits) break;
                }
            }
            
            tbNumberText.Text = processText(CurrentValue);
            // The caret goes back to the end after the text is replaced, so the next digit
            // appends.
            tbNumberText.SelectionStart = tbNumberText.Text.Length;

            // Every mode except money needs the full digit count; an amount needs at least two
            // digits.
            if (Mode != KeypadMode.MONEY)
            {
                if (CurrentValue.Length >= maxDigits)
                    btnNext.IsEnabled = true;
                else
                    btnNext.IsEnabled = false;
            }
            else
            {
                if (CurrentValue.Length > 1)
                    btnNext.IsEnabled = true;
                else
                    btnNext.IsEnabled = false;
            }

            if (KeyPressed != null)
                KeyPressed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Processes for presentation within the UI.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string processText( string value )
        {
            // Each separator is written before the character at its index. Card digits 12345678
            // become 1234-5678. Mobile digits 1234567890 become (123) 456-7890, with the opening
            // bracket added at the front only when the fourth digit arrives, so 123 stays
            // unbracketed. Security codes and amounts pass through unchanged.
            string retVal = string.Empty;
            if (value.Length > 0)
            {
                // Format the phone number with ') ' after the third and '-' after the sixth character
                char[] charProc = value.ToCharArray();
                for (int i = 0; i < value.Length; i++)
                {
                    switch( Mode )
                    {
                        case KeypadMode.LOYALTY_CARD:
                            if (i > 0 && i % 4 == 0)
                                retVal += "-";
                            break;

                        case KeypadMode.CELL_NUMBER:
                            switch (i)
                            {
                                case 3:
                                    retVal = retVal.Insert(0, "(");
                                    retVal += ") ";
                                    break;

                                case 6:
                                    retVal += "-";
                                    break;
                            }
                            break;
                    }

                    retVal += charProc[i].ToString();
                }
            }

            return retVal;
        }
        
        /// <summary>
        /// Sets the keypad up for the given mode.
        /// </summary>
        public void UpdateUI(KeypadMode mode)
        {
            FocusTimer.Start(); // Give any other windows that might need to have focus a chance
            tbNumberText.Text = string.Empty;
            // Focus goes to the window now and moves to the text box when the timer ticks.
            this.Focus();
            CurrentValue = string.Empty;

            Mode = mode;
            // Labels return to their defaults before the selected mode overrides them.
            btnNext.Content = "Next";
            btnCancel.Content = "Cancel";
            
            switch (mode)
            {
                case KeypadMode.CELL_NUMBER:
                    tbNewNumberLabel.Text = "Enter Mobile Number";
                    btnCancel.Content = "Go Back";
                    // Each mode sets its own box width for its formatted length.
                    tbNumberText.Width = 335;
                    break;

                case KeypadMode.LOYALTY_CARD:
                    tbNewNumberLabel.Text = "Enter Card Number";
                    tbNumberText.Width = 580;
                    break;

                case KeypadMode.SECURITY_CODE:
                    tbNewNumberLabel.Text = "Enter Security Code";
                    btnCancel.Content = "Go Back";
                    tbNumberText.Width = 115;
                    break;

                case KeypadMode.MONEY:
                    tbNewNumberLabel.Text = "New Amount (in cents)";
                    btnNext.Content = "Submit";
                    tbNumberText.Width = 150;
                    break;
            }
        }

        /// <summary>
        /// Called when the user has accepted the entered value (Next button).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Sends the unformatted digits, not the displayed text.
            if (KeypadResponse != null)
                KeypadResponse(this, new KeypadInputResponse(CurrentValue));
        }

        /// <summary>
        /// Called when the user has chosen not to accept changes (Cancel button).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (Canceled != null)
                Canceled(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Immutable holder for the digit string passed to KeypadResponse listeners.
    /// </summary>
    public class KeypadInputResponse
    {
        public string ReturnValue { get; private set; }

        public KeypadInputResponse(string value)
        {
            ReturnValue = value;
        }
    }
}
