/*
 * Raises Click on the first press, then on fewer repeat ticks at first and more as the hold goes
 * on. Pressing or releasing restarts the count.
 */
using System.Windows.Controls.Primitives;
using System.Windows;

namespace KioskUI
{
    public class AcceleratingRepeatButton : RepeatButton
    {
        private int _intervalCount = -1;
        protected override void OnClick()
        {
            if (_intervalCount < 0)
            {
                _intervalCount = -1;
                base.OnClick();
            }
            else
            {
                if (ShouldTriggerRepeat(_intervalCount))
                {
                    base.OnClick();
                }
            }
            _intervalCount++;
        }

        protected override void OnIsPressedChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            _intervalCount = -1;
            base.OnIsPressedChanged(e);
        }
        /// <summary>
        /// Example: in the first 32 ticks only counts 0 and 16 fire, then 32, 40, 48 and 56, and
        /// from 64 on every tick fires.
        /// </summary>
        private bool ShouldTriggerRepeat(int count)
        {
            if (count < 32)
            {
                return (count & 15) == 0;
            }
            else
            {
                return (count >= 64) || ((count & 7) == 0);
            }
        }
    }
}
