using System;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Base class of the event arguments: the time the event happened.
	/// </summary>
	public class DclEventArgs : EventArgs
	{
		private DateTime _time;

		/// <summary>
		/// An event that happens now.
		/// </summary>
		public DclEventArgs()
			: this(DateTime.Now)
		{
		}

		/// <summary>
		/// An event that happened at the given time.
		/// </summary>
		public DclEventArgs(DateTime time)
		{
			_time = time;
		}

		/// <summary>
		/// The time the event happened.
		/// </summary>
		public DateTime Time
		{
			get { return _time; }
		}
	}
}
