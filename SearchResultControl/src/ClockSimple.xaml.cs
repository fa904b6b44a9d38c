/*
 * Draws a time as hour and minute hands plus a text label, and lets the user step it by five
 * minutes. SetDateTime and both step buttons change SetTime and then call UpdateUI, which
 * recomputes the hand angles and ScheduledDelay from it. Only the buttons raise ValueChanged. The
 * remove button raises Deleted but removes nothing itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SearchResultControl
{
    /// <summary>
    /// Interaction logic for ClockSimple.xaml
    /// </summary>
    public partial class ClockSimple : UserControl
    {
        public event EventHandler<EventArgs> ValueChanged;
        public event EventHandler<EventArgs> Deleted;

        public Guid ControlID
        {
            get; private set;
        }
        public DateTime SetTime
        {
            get; private set;
        }

        public TimeSpan ScheduledDelay
        {
            get; private set;
        }

        TimeSpan defaultTimespan = TimeSpan.FromMinutes(5);

        //Transformation Properties
        double Hour = 0.0, Minute = 0.0, Second = 0.0,
            ClockHourAngle = 0.0, ClockMinuteAngle = 0.0;

        public ClockSimple(Guid ID, DateTime time)
        {
            InitializeComponent();

            ControlID = ID;

            SetDateTime(time);
            UpdateUI();
        }

        public void UpdateUI()
        {

            this.Hour = SetTime.Hour;
            this.Minute = SetTime.Minute;
            this.Second = SetTime.Second;
            



            // Each hour is 30 degrees and each minute adds half a degree, so 3:30 gives 90 + 15 =
            // 105. Afternoon hours go past 360: 15:00 gives 450, which as a rotation points the
            // same way as 90.
            if (this.Hour == 0)
            {
                this.ClockHourAngle = this.Minute / 2.0;
            }
            else if (this.Hour > 0)
            {
                if (Minute > 0)
                {
                    this.ClockHourAngle = (this.Hour * 30) + (this.Minute / 2.0);
                }
                else
                {
                    this.ClockHourAngle = (this.Hour * 30);
                }
            }

            // Six degrees per minute, with seconds as a fraction: 30 minutes and 30 seconds gives
            // 30.5 * 6 = 183.
            this.ClockMinuteAngle = (this.Minute + this.Second / 60.0) * 6;

            this.rectHoursRotation.Angle = this.ClockHourAngle;
            this.rectMinutesRotation.Angle = this.ClockMinuteAngle;

            // Minutes since midnight of SetTime, so 2:15 gives 135. The date part is ignored, so
            // stepping five minutes forward from 23:58 gives 3.
            this.ScheduledDelay = TimeSpan.FromMinutes((Hour * 60) + Minute);

           



            tbTime.Text = SetTime.ToShortTimeString();
        }

        public void SetDateTime(DateTime time)
        {
            SetTime = time;
            UpdateUI();
        }

        private void btnIncrease_Click(object sender, RoutedEventArgs e)
        {
            SetTime = SetTime.Add(defaultTimespan);
            UpdateUI();
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        private void btnDecrease_Click(object sender, RoutedEventArgs e)
        {
            SetTime = SetTime.Subtract(defaultTimespan);
            UpdateUI();
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (Deleted != null)
            {
                Deleted(this, EventArgs.Empty);
            }
        }
    }
}
