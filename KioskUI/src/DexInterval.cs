using System;

namespace KioskUI
{
	public class DexInterval
	{

		#region Properties

		/// <summary>
		/// The TimeSpan for this Interval.
		/// </summary>
		public TimeSpan SetTimeSpan { get; private set; }

		/// <summary>
		/// The number of seconds for this Interval.
		/// </summary>
		public long Seconds { get; private set; }

		/// <summary>
		/// The divisor converts ticks into seconds.
		/// </summary>
		private long Divisor = TimeSpan.TicksPerSecond;

		#endregion Properties

		public DexInterval(TimeSpan time)
		{
			SetTimeSpan = time;
			// Integer division truncates toward zero, so sub-second parts are dropped: 2.9 seconds
			// gives 2, and -2.9 seconds gives -2.
			Seconds = SetTimeSpan.Ticks / this.Divisor;
		}

		public DexInterval(DateTime date)
		{
			// Both branches give a non-negative span, so past and future dates at equal distance
			// from today match.
			if (date >= DateTime.Now.Date)
			{
				this.SetTimeSpan = date - DateTime.Now.Date;
			}
			else
			{
				this.SetTimeSpan = DateTime.Now.Date - date;
			}
			this.Seconds = this.SetTimeSpan.Ticks / this.Divisor;
		}

		public DexInterval(long seconds)
		{
			this.Seconds = seconds;
			// Large second counts can overflow the multiplication.
			this.SetTimeSpan = new TimeSpan(Seconds * Divisor);
		}
	}
}
