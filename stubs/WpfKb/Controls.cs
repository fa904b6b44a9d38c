// Stand-in for the WpfKb on-screen keyboard library (namespace WpfKb.Controls): the keyboard, the
// web keyboard and the keypad that the kiosk screens place in XAML. Written from those screens: a
// key types into the focused TextBox and raises KeyUp on it, Enter raises the control's return
// event, ResetKeys clears shift, and the web keyboard's ".com" key raises KeyComboPressed (the
// screen appends the text itself). The key buttons take no focus, so the TextBox keeps it.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WpfKb.Controls
{
    public class KeypadReturn : EventArgs
    {
    }

    public abstract class KeyPanel : UserControl
    {
        protected const string Enter = "Enter", Back = "Back", Shift = "Shift", Space = "Space", Clear = "Clear";
        private readonly List<Button> keys = new List<Button>();
        private bool shifted;

        protected KeyPanel(params string[][] rows)
        {
            StackPanel panel = new StackPanel();
            foreach (string[] row in rows)
            {
                StackPanel line = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
                foreach (string key in row)
                {
                    Button button = new Button { Content = key, Tag = key, MinWidth = 60, Height = 60, Margin = new Thickness(3), FontSize = 22, Focusable = false };
                    button.Click += (s, e) => Press((string)((Button)s).Tag);
                    keys.Add(button);
                    line.Children.Add(button);
                }
                panel.Children.Add(line);
            }
            Content = panel;
        }

        /// <summary>One row: each character of chars is a key, then the named keys.</summary>
        protected static string[] Row(string chars, params string[] named)
        {
            List<string> row = new List<string>();
            foreach (char c in chars)
                row.Add(c.ToString());
            row.AddRange(named);
            return row.ToArray();
        }

        protected abstract void OnReturn();

        /// <summary>Keys the control handles itself instead of typing them; true when handled.</summary>
        protected virtual bool OnSpecialKey(string key)
        {
            return false;
        }

        protected void SetShift(bool on)
        {
            shifted = on;
            foreach (Button button in keys)
            {
                string key = (string)button.Tag;
                if (key.Length == 1)
                    button.Content = shifted ? key.ToUpperInvariant() : key;
            }
        }

        private void Press(string key)
        {
            // Keys reach only a TextBox with keyboard focus: its text is edited directly and just
            // KeyUp is raised. WpfKb itself simulates key presses through Windows input, so any
            // focused control would get key down, text input and key up.
            TextBox box = Keyboard.FocusedElement as TextBox;
            switch (key)
            {
                case Shift:
                    SetShift(!shifted);
                    return;
                case Enter:
                    OnReturn();
                    return;
                case Space:
                    Type(box, " ", Key.Space);
                    return;
                case Back:
                    if (box != null && box.SelectionLength == 0 && box.SelectionStart > 0)
                        box.Select(box.SelectionStart - 1, 1);
                    Type(box, "", Key.Back);
                    return;
                case Clear:
                    if (box != null && box.SelectionLength == 0 && box.SelectionStart < box.Text.Length)
                        box.Select(box.SelectionStart, 1);
                    Type(box, "", Key.Delete);
                    return;
            }
            if (!OnSpecialKey(key))
                Type(box, shifted ? key.ToUpperInvariant() : key, KeyFor(key));
        }

        /// <summary>Replaces the selection (or inserts at the caret) and raises KeyUp on the box.</summary>
        private static void Type(TextBox box, string text, Key key)
        {
            if (box == null || box.IsReadOnly)
                return;
            int start = box.SelectionStart;
            box.Text = box.Text.Remove(start, box.SelectionLength).Insert(start, text);
            box.Select(start + text.Length, 0);
            PresentationSource source = PresentationSource.FromVisual(box);
            if (source != null)
                box.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, source, Environment.TickCount, key) { RoutedEvent = Keyboard.KeyUpEvent });
        }

        private static Key KeyFor(string key)
        {
            char c = char.ToUpperInvariant(key[0]);
            if (c >= 'A' && c <= 'Z')
                return Key.A + (c - 'A');
            if (c >= '0' && c <= '9')
                return Key.D0 + (c - '0');
            return c == '.' ? Key.OemPeriod : c == '-' ? Key.OemMinus : Key.None;
        }
    }

    public class OnScreenKeyboard : KeyPanel
    {
        public event EventHandler<KeypadReturn> KeyboardReturn;

        public OnScreenKeyboard()
            : base(Row("1234567890", Back), Row("qwertyuiop"), Row("asdfghjkl", Enter), Row("zxcvbnm", Shift), Row("", Space))
        {
        }

        public void ResetKeys()
        {
            SetShift(false);
        }

        protected override void OnReturn()
        {
            if (KeyboardReturn != null)
                KeyboardReturn(this, new KeypadReturn());
        }
    }

    public class OnScreenWebKeyboard : KeyPanel
    {
        private const string DotCom = ".com";

        public event EventHandler KeyBoardReturn;
        public event EventHandler KeyComboPressed;

        public OnScreenWebKeyboard()
            : base(Row("1234567890", Back), Row("qwertyuiop"), Row("asdfghjkl", Enter), Row("zxcvbnm-_", Shift), Row("@.", Space, DotCom))
        {
        }

        public void ResetKeys()
        {
            SetShift(false);
        }

        protected override void OnReturn()
        {
            if (KeyBoardReturn != null)
                KeyBoardReturn(this, EventArgs.Empty);
        }

        protected override bool OnSpecialKey(string key)
        {
            if (key != DotCom)
                return false;
            if (KeyComboPressed != null)
                KeyComboPressed(this, EventArgs.Empty);
            return true;
        }
    }

    public class OnScreenKeypad : KeyPanel
    {
        public event EventHandler<KeypadReturn> KeypadResponse;

        public OnScreenKeypad()
            : base(Row("123"), Row("456"), Row("789"), Row("", Clear, "0", Back), Row("", Enter))
        {
        }

        protected override void OnReturn()
        {
            if (KeypadResponse != null)
                KeypadResponse(this, new KeypadReturn());
        }
    }
}
