/*
 * Shows an on-screen text entry window whose prompt, button labels, visible keyboard and
 * validation rule all follow the KeyboardReturnType in args. A caller sets the mode with
 * SetWinOpArgs, may seed text with PresetText, and listens for KeyboardResponse, Canceled and
 * KeyPressed. Key-ups in tbText, presets, combo-key presses and the Clear button all run
 * CheckText. CheckText validates the text for the current mode, sets the Accept button's state and
 * trims text that would wrap past one line. Password modes keep their entries in two static fields
 * and show a bullet mask that the eye button can reveal while held. The confirmation entry is
 * returned only when it matches the first, and KeyboardInputResponse carries the accepted text and
 * mode to listeners.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using WpfKb.Controls;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for KeyboardPopup.xaml
    /// </summary>
    public partial class KeyboardPopup : Window
    {
        public event System.EventHandler<EventArgs> Canceled;
        public event System.EventHandler<KeyboardInputResponse> KeyboardResponse;
        public event System.EventHandler<EventArgs> KeyPressed;

        /// <summary>
        /// Set only by SetWinOpArgs. CheckText, ShowPassword, HidePassword and the button handlers
        /// all read args.KBReturnType, so SetWinOpArgs must run before any preset or input reaches
        /// them.
        /// </summary>
        public WindowOperationArgs args { get; private set; }

        /// <summary>
        /// Set by CheckText in the confirmation mode when both entries are equal and meet the
        /// character rules. While it is false, btnAcceptEmail_Click raises no KeyboardResponse for
        /// that mode.
        /// </summary>
        private bool PasswordsMatch = false;
        /// <summary>
        /// Static, so these values are shared by every KeyboardPopup. The constructor clears both.
        /// SetWinOpArgs clears only the one for the mode being entered, so the first entry survives
        /// to be compared during confirmation.
        /// </summary>
        private static string Password1, Password2;

        /// <summary>
        /// Red marks the Accept button when the confirmation does not match. The teal brush is the
        /// normal look, restored by UpdateUI and by CheckText.
        /// </summary>
        SolidColorBrush buttonInvalid = Brushes.Red;
        SolidColorBrush buttonNormal = new SolidColorBrush(Color.FromArgb(255, 0, 188, 212));

        /// <summary>
        /// Eye icons used as the view-password button's background: See while the button holds
        /// mouse capture, NoSee after it is released.
        /// </summary>
        private BitmapImage NoSee;
        private BitmapImage See;

        /// <summary>
        /// Reached only through IsValidEmail, for the three email modes.
        /// </summary>
        private EmailAddressAttribute emailValidator = new EmailAddressAttribute();

        /// <summary>
        /// In the card-name mode, CheckText cuts longer text back to this many characters.
        /// </summary>
        private const int MAX_CARD_NAME_LENGTH = 15;

        /// <summary>
        /// Character sets for the password strength rule, filled by the constructor and searched
        /// one character at a time in CheckText.
        /// </summary>
        private string lcLetters;
        private string ucLetters;
        private string numbers;
        private string punctuation;

        /// <summary>
        /// Public constructor.
        /// </summary>
        public KeyboardPopup()
        {
            this.InitializeComponent();

            // The web keyboard's combo key appends a domain ending to the text and revalidates it.
            wkbScreenKeyboard.KeyComboPressed += WkbScreenKeyboard_KeyComboPressed;

            Password1 = Password2 = "";

            // Images are loaded from an Images folder inside the directory two levels above the
            // working directory, so the result depends on where the process is started.
            string imagePath = System.IO.Directory.GetParent(Environment.CurrentDirectory).Parent.FullName + "\\Images\\";

            NoSee = new BitmapImage();
            NoSee.BeginInit();
            // OnLoad reads the whole file during EndInit, so the bitmap does not depend on the
            // file after construction.
            NoSee.CacheOption = BitmapCacheOption.OnLoad;
            NoSee.UriSource = new Uri(imagePath + @"EyeHidden.png");
            NoSee.EndInit();

            See = new BitmapImage();
            See.BeginInit();
            See.CacheOption = BitmapCacheOption.OnLoad;
            See.UriSource = new Uri(imagePath + @"EyeNormal.png");
            See.EndInit();

            lcLetters = "abcdefghijklmnopqrstuvwxyz";
            ucLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            numbers = "0123456789";
            // This set includes the space character, so a space counts toward the digit-or-symbol
            // requirement.
            punctuation = "`-=[]\\;'\",./ ~!@#$%^&*()_+{}|:<>?";
            PasswordsMatch = false;
            // Leaves Accept disabled and the text empty until a mode is set and input arrives.
            UpdateUI();
        }
        
        /// <summary>
        /// Called to set an initial value for the keyboard
        /// </summary>
        /// <param name="text"></param>
        public void PresetText( string text )
        {
            tbText.Text = text;
            // The caret moves to the end so further typing appends. CheckText then validates the
            // seeded text for the current mode, which needs SetWinOpArgs to have run already.
            tbText.SelectionStart = tbText.Text.Length;
            CheckText();
            tbText.Focus();
        }

        /// <summary>
        /// Called when the special email URL button on the keyboard is pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WkbScreenKeyboard_KeyComboPressed(object sender, EventArgs e)
        {
            // CheckText below raises KeyPressed again, so one combo press produces two
            // notifications.
            if (KeyPressed != null)
                KeyPressed(this, EventArgs.Empty);

            // Appends without checking what is already there, so pressing the combo twice gives
            // ".com.com"; the check for the current mode below decides whether Accept is enabled.
            tbText.Text += ".com";
            // Cuts the appended text back to one line before the mode rule decides whether Accept
            // is enabled.
            CheckLength();
            CheckText();
            tbText.SelectionStart = tbText.Text.Length;
        }

        /// <summary>
        /// Updates UI state.
        /// </summary>
        public void UpdateUI()
        {
            // Clears both text boxes and disables Accept. The mode, prompt, button labels and
            // stored passwords are left as they are.
            wkbScreenKeyboard.ResetKeys();
            btnAccept.IsEnabled = false;
            btnAccept.Background = buttonNormal;
            tbText.Text = "";
            tbTextPassword.Text = "";
            tbText.Focus();
        }

        /// <summary>
        /// Updates the keyboard window according to the provided arguments
        /// </summary>
        /// <param name="opArgs"></param>
        public void SetWinOpArgs(WindowOperationArgs opArgs)
        {
            // Each case sets the prompt, the two button labels, which keyboard shows and whether
            // the password mask is shown. None of the cases clears tbText.
            args = opArgs;

            switch (args.KBReturnType)
            {
                case KeyboardReturnType.RECEIPT_EMAIL:
                case KeyboardReturnType.ALERT_EMAIL:
                    tbRequest.Text = "Please enter new email address";
                    btnAccept.Content = "Accept";
                    btnCancel.Content = "Cancel";
                    Password1 = Password2 = "";
                    SetKBForPasswords(false);
                    SetKBForWeb(true);
                    break;

                case KeyboardReturnType.KIOSK_LOCATION:
                    tbRequest.Text = "Please enter new location";
                    btnAccept.Content = "Accept";
                    btnCancel.Content = "Cancel";
                    Password1 = Password2 = "";
                    SetKBForPasswords(false);
                    SetKBForWeb(false);
                    break;

                case KeyboardReturnType.KIOSK_NAME:
                    tbRequest.Text = "Please enter new name";
                    btnAccept.Content = "Accept";
                    btnCancel.Content = "Cancel";
                    Password1 = Password2 = "";
                    SetKBForPasswords(false);
                    SetKBForWeb(false);
                    break;

                case KeyboardReturnType.LOYALTY_CARD_NAME:
                    tbRequest.Text = "Please enter new card name";
                    btnAccept.Content = "Accept";
                    btnCancel.Content = "Cancel";
                    Password1 = Password2 = "";
                    SetKBForPasswords(false);
                    SetKBForWeb(false);
                    break;

                case KeyboardReturnType.LOYALTY_CARD_FIRSTNAME:
                    tbRequest.Text = "Please enter your first name";
                    btnAccept.Content = "Next";
                    btnCancel.Content = "Go Back";
                    Password1 = Password2 = "";
                    SetKBForPasswords(false);
                    SetKBForWeb(false);
                    break;

                case KeyboardReturnType.LOYALTY_CARD_LASTNAME:
                    tbRequest.Text = "Please enter your last name";
                    btnAccept.Content = "Next";
                    btnCancel.Content = "Go Back";
                    Password1 = Password2 = "";
                    SetKBForPasswords(false);
                    SetKBForWeb(false);
                    break;

                case KeyboardReturnType.LOYALTY_CARD_WEBSITE:
                    tbRequest.Text = "Please enter new website";
                    btnAccept.Content = "Accept";
                    btnCancel.Content = "Cancel";
                    Password1 = Password2 = "";
                    SetKBForPasswords(false);
                    SetKBForWeb(true);
                    break;

                case KeyboardReturnType.LOYALTY_EMAIL:
                    tbRequest.Text = "Please enter your email address";
                    btnAccept.Content = "Next";
                    btnCancel.Content = "Go Back";
                    Password1 = Password2 = "";
                    SetKBForPasswords(false);
                    SetKBForWeb(true);
                    break;

                case KeyboardReturnType.LOYALTY_PASSWORD_1ST:
                    tbRequest.Text = "Please enter a password";
                    btnAccept.Content = "Next";
                    btnCancel.Content = "Go Back";
                    // Only Password1 is cleared here; Password2 keeps any earlier confirmation
                    // until the second mode is entered again.
                    Password1 = "";
                    SetKBForPasswords(true);
                    SetKBForWeb(false);
                    break;

                case KeyboardReturnType.LOYALTY_PASSWORD_2ND:
                    tbRequest.Text = "Please confirm password";
                    btnAccept.Content = "Next";
                    btnCancel.Content = "Go Back";
                    // Password1 is kept so CheckText can compare the confirmation against it.
                    Password2 = "";
                    SetKBForPasswords(true);
                    SetKBForWeb(false);
                    break;
            }
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the note, mask box and eye button in the layout while
        /// invisible, so the window does not shift between modes.
        /// </summary>
        private void SetKBForPasswords( bool setAsPassword )
        {
            if (setAsPassword)
            {
                tbNote.Visibility = Visibility.Visible;
                tbTextPassword.Visibility = Visibility.Visible;
                btnViewPassword.Visibility = Visibility.Visible;
            }
            else
            {
                tbNote.Visibility = Visibility.Hidden;
                tbTextPassword.Visibility = Visibility.Hidden;
                btnViewPassword.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Exactly one keyboard is visible: the web keyboard, which has the combo key, for email
        /// and website modes, and the other keyboard for all other modes.
        /// </summary>
        private void SetKBForWeb (bool setForEmail )
        {
            wkbScreenKeyboard.Visibility = ( setForEmail ? Visibility.Visible : Visibility.Hidden );
            kbScreenKeyboard.Visibility = (setForEmail ? Visibility.Hidden : Visibility.Visible);
        }


        private void wkbScreenKeyboard_KeyDown(object sender, KeyEventArgs e)
        {
            // Sends keystrokes back into the entry box after a keyboard key takes focus.
            tbText.Focus();
        }

        private void tbText_KeyUp(object sender, KeyEventArgs e)
        {
            // Runs on key-up, after the TextBox has already applied the key.
            CheckText();
        }

        /// <summary>
        /// Validate the email address, to give the accept button its state (enabled/disabled).
        /// </summary>
        private void CheckText()
        {
            if (KeyPressed != null)
                KeyPressed(this, EventArgs.Empty);

            // Flags for lowercase, uppercase, and digit-or-symbol presence. They start false on
            // every call and are set only by the two password cases.
            Boolean lc = false;
            Boolean uc = false;
            Boolean punct = false;

            switch (args.KBReturnType)
            {
                case KeyboardReturnType.RECEIPT_EMAIL:
                case KeyboardReturnType.ALERT_EMAIL:
                case KeyboardReturnType.LOYALTY_EMAIL:
                    CheckLength();
                    // Accept is enabled only for a non-empty address that EmailAddressAttribute
                    // accepts.
                    btnAccept.IsEnabled = IsValidEmail(tbText.Text);
                    break;

                case KeyboardReturnType.LOYALTY_CARD_WEBSITE:
                    btnAccept.IsEnabled = false;

                    Uri UriVal;
                    // The scheme prefix lets a bare entry parse as an absolute URI, and the text
                    // must also contain a dot. So "example.com" enables Accept while "localhost"
                    // does not.
                    string valToTest = string.Format("http://{0}", tbText.Text);
                    if (Uri.TryCreate(valToTest, UriKind.Absolute, out UriVal) && UriVal.IsWellFormedOriginalString())
                    {
                        foreach (char c in tbText.Text.ToCharArray())
                        {
                            if (c == '.')
                            {
                                btnAccept.IsEnabled = true;
                                break;
                            }
                        }
                    }
                    break;

                case KeyboardReturnType.LOYALTY_CARD_NAME:
                    // A card name needs at least two characters.
                    if (tbText.Text.Length > 1)
                        btnAccept.IsEnabled = true;
                    else
                        btnAccept.IsEnabled = false;

                    // A 16-character name is cut to its first 15, and the caret is placed at the
                    // new end.
                    if( tbText.Text.Length > MAX_CARD_NAME_LENGTH )
                    {
                        string str = tbText.Text.Substring(0, MAX_CARD_NAME_LENGTH);
                        tbText.Text = str;
                        tbText.SelectionStart = str.Length;
                    }
                    break;

                case KeyboardReturnType.LOYALTY_PASSWORD_1ST:
                    // Caps the entry at 20 characters. A 21st character causes the text to be cut
                    // to the first 20 and written back into tbText.
                    if (tbText.Text.Length < 21)
                    {
                        Password1 = tbText.Text;
                    }
                    else
                    {
                        Password1 = tbText.Text.Substring(0, 20);
                        tbText.Text = Password1;
                        tbText.SelectionStart = tbText.Text.Length;
                    }
                        
                    // The mask box shows one bullet per stored character, so its length follows
                    // Password1.
                    tbTextPassword.Text = "";
                    foreach( char c in Password1.ToCharArray() )
                    {
                        tbTextPassword.Text += "•";
                    }

                    // Character classes are counted only once the entry has at least 8 characters;
                    // a shorter entry leaves every flag false and Accept disabled.
                    if (Password1.Length >= 8)
                    {
                        foreach (char c in Password1.ToCharArray())
                        {
                            if (lcLetters.Contains(c.ToString()))
                                lc = true;
                            if (ucLetters.Contains(c.ToString()))
                                uc = true;
                            // Digits and punctuation set the same flag, so "Abcdefg1" and
                            // "Abcdefg!" both pass: each has 8 characters, lowercase, uppercase,
                            // and one digit or symbol.
                            if (numbers.Contains(c.ToString()))
                                punct = true;
                            if (punctuation.Contains(c.ToString()))
                                punct = true;
                        }
                    }
                    if (lc & uc & punct)
                        btnAccept.IsEnabled = true;
                    else
                        btnAccept.IsEnabled = false;
                    break;

                case KeyboardReturnType.LOYALTY_PASSWORD_2ND:
                    // The confirmation has the same 20-character cap and bullet mask as the first
                    // entry.
                    if (tbText.Text.Length < 21)
                    {
                        Password2 = tbText.Text;
                    }
                    else
                    {
                        Password2 = tbText.Text.Substring(0, 20);
                        tbText.Text = Password2;
                        tbText.SelectionStart = tbText.Text.Length;
                    }

                    tbTextPassword.Text = "";
                    foreach (char c in Password2.ToCharArray())
                    {
                        tbTextPassword.Text += "•";
                    }

                    // The confirmation's character classes count only once it is at least as long
                    // as the first entry.
                    if (Password2.Length >= Password1.Length)
                    {
                        foreach (char c in Password2.ToCharArray())
                        {
                            if (lcLetters.Contains(c.ToString()))
                                lc = true;
                            if (ucLetters.Contains(c.ToString()))
                                uc = true;
                            if (numbers.Contains(c.ToString()))
                                punct = true;
                            if (punctuation.Contains(c.ToString()))
                                punct = true;
                        }
                    }
                    // When the confirmation meets the character rules, Accept is enabled either
                    // way. Equal entries give the normal Next button. Unequal entries give a red
                    // "Mismatch!" button whose click sends nothing, because PasswordsMatch is
                    // false.
                    if (lc & uc & punct)
                    {
                        if (Password1 == Password2)
                        {
                            btnAccept.Background = buttonNormal;
                            btnAccept.IsEnabled = true;
                            btnAccept.Content = "Next";
                            PasswordsMatch = true;
                        }
                        else
                        {
                            btnAccept.Background = buttonInvalid;
                            btnAccept.Content = "Mismatch!";
                            btnAccept.IsEnabled = true;
                            PasswordsMatch = false;
                        }
                    }
                    else
                    {
                        btnAccept.Background = buttonNormal;
                        btnAccept.IsEnabled = false;
                        btnAccept.Content = "Next";
                        PasswordsMatch = false;
                    }
                    break;
                // First and last names need only one character.
                case KeyboardReturnType.LOYALTY_CARD_FIRSTNAME:
                case KeyboardReturnType.LOYALTY_CARD_LASTNAME:
                    if (tbText.Text.Length > 0)
                        btnAccept.IsEnabled = true;
                    else
                        btnAccept.IsEnabled = false;
                    break;
                default:
                    // Any remaining mode, such as location or name, needs more than two
                    // characters.
                    if (tbText.Text.Length > 2)
                        btnAccept.IsEnabled = true;
                    else
                        btnAccept.IsEnabled = false;
                    break;
            }
            
            // Every mode ends by trimming to one line, including the email modes that already
            // trimmed above.
            CheckLength();
       }

        /// <summary>
        /// Uses EmailValidator to check the validity of receipt email address.
        /// </summary>
        /// <param name="address"> Email to check</param>
        /// <returns></returns>
        private bool IsValidEmail(string address)
        {
            // EmailAddressAttribute treats null as valid, so null or empty input is rejected here
            // first.
            if (String.IsNullOrEmpty(address))
                return false;

            return emailValidator.IsValid(address);
        }

        /// <summary>
        /// Checks if text fits in email address box.
        /// </summary>
        private void CheckLength()
        {
            // Drops one trailing character per pass until the TextBox reports a single line. For
            // example, if the last two characters wrap, two passes remove them. Each pass depends
            // on LineCount reflecting the text just assigned.
            int i = tbText.Text.Length;
            while ( tbText.LineCount > 1 )
            {
                i--;
                string newTxt = tbText.Text.Substring(0, i);
                tbText.Text = newTxt;
                tbText.SelectionStart = newTxt.Length;
            }
        }

        private void btnClearText_Click(object sender, RoutedEventArgs e)
        {
            // UpdateUI empties the text. CheckText then re-evaluates that empty text for the
            // current mode, which also clears the stored password in a password mode.
            UpdateUI();
            CheckText();
            // Restores the label: Next for loyalty email and both password modes, and Accept for
            // every other mode.
            if (args.KBReturnType == KeyboardReturnType.LOYALTY_EMAIL || 
                args.KBReturnType == KeyboardReturnType.LOYALTY_PASSWORD_1ST || 
                args.KBReturnType == KeyboardReturnType.LOYALTY_PASSWORD_2ND )
                btnAccept.Content = "Next";
            else
                btnAccept.Content = "Accept";
        }

        private void btnViewPassword_GotMouseCapture(object sender, MouseEventArgs e)
        {
            // Holding the eye button shows the plain password in the mask box; releasing it ends
            // mouse capture and restores the bullets.
            btnViewPassword.Background = new ImageBrush(See);
            ShowPassword();
        }

        private void tbTextPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            // The mask box is display only; focus returns to tbText so typing still reaches the
            // real entry.
            tbText.Focus();
        }

        private void wkbScreenKeyboard_KeyBoardReturn(object sender, EventArgs e)
        {
            tbText.Focus();
        }

        private void kbScreenKeyboard_KeyboardReturn(object sender, KeypadReturn e)
        {
            tbText.Focus();
        }

        private void btnViewPassword_LostMouseCapture(object sender, MouseEventArgs e)
        {
            btnViewPassword.Background = new ImageBrush(NoSee);
            HidePassword();
        }

        private void ShowPassword()
        {
            // Only the two password modes have a stored value to reveal; in other modes the box is
            // left unchanged.
            if (args.KBReturnType == KeyboardReturnType.LOYALTY_PASSWORD_1ST)
            {
                tbTextPassword.Text = Password1;
            }
            else if (args.KBReturnType == KeyboardReturnType.LOYALTY_PASSWORD_2ND)
            {
                tbTextPassword.Text = Password2;
            }   
        }

        private void HidePassword()
        {
            tbText.Focus();
            tbTextPassword.Text = "";
            // Every mode except the first password mode rebuilds the bullets from Password2.
            foreach (char c in (args.KBReturnType == KeyboardReturnType.LOYALTY_PASSWORD_1ST ? Password1 : Password2).ToCharArray())
            {
                tbTextPassword.Text += "•";
            }
        }

        /// <summary>
        /// Called when the user has accept the new email address.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAcceptEmail_Click(object sender, RoutedEventArgs e)
        {
            // The confirmation mode sends text only when the entries match. Every other mode sends
            // tbText.Text as it stands, after CheckText has enabled Accept.
            if( args.KBReturnType == KeyboardReturnType.LOYALTY_PASSWORD_2ND )
            {
                if (PasswordsMatch)
                {
                    if (KeyboardResponse != null)
                        KeyboardResponse(this, new KeyboardInputResponse(tbText.Text, args.KBReturnType));
                }
            }
            else
            {
                if (KeyboardResponse != null)
                    KeyboardResponse(this, new KeyboardInputResponse(tbText.Text, args.KBReturnType));
            }
        }

        /// <summary>
        /// Called when the user has chosen not to accept changes (Cancel button).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Only raises Canceled; the text and stored passwords are left untouched.
            if (Canceled != null)
                Canceled(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Immutable pair of the accepted text and the mode it was entered in, passed to
    /// KeyboardResponse listeners.
    /// </summary>
    public class KeyboardInputResponse
    {
        public string Text { get; private set; }
        public KeyboardReturnType ReturnType { get; private set; }
        
        public KeyboardInputResponse( string text, KeyboardReturnType rType )
        {
            Text = text;
            ReturnType = rType;
        }
    }

}
