using System;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
	/// <summary>
	/// Receives the messages of one subscription.
	/// </summary>
	internal delegate void EventServerHandler(EventServerMsg eventMsg);

	/// <summary>
	/// One message of the event channel: its data text, its status code and when it was sent.
	/// </summary>
	internal class EventServerMsg
	{
		private readonly string _data;
		private readonly int _status;
		private readonly DateTime _time;

		/// <summary>
		/// Creates a message.
		/// </summary>
		public EventServerMsg(string data, int status, DateTime time)
		{
			_data = data;
			_status = status;
			_time = time;
		}

		/// <summary>
		/// The data text, empty when the message only carries a status.
		/// </summary>
		public string Data
		{
			get { return _data; }
		}

		/// <summary>
		/// The status code; 0 when all is well.
		/// </summary>
		public int Status
		{
			get { return _status; }
		}

		/// <summary>
		/// The time the controller sent the message.
		/// </summary>
		public DateTime Time
		{
			get { return _time; }
		}
	}
}
