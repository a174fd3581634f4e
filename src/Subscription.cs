namespace DRAVEVIO.Robotics.Dcl.Internal
{
	/// <summary>
	/// What a subscription listens to.
	/// </summary>
	internal enum SubscriptionType
	{
		/// <summary>
		/// A named data value of the controller.
		/// </summary>
		Data,
		/// <summary>
		/// The availability of controllers on the network.
		/// </summary>
		Net,
		/// <summary>
		/// The network scan of a connected controller.
		/// </summary>
		Netscan,
		/// <summary>
		/// The status of the connection, selected by an operation code.
		/// </summary>
		Secondary
	}

	/// <summary>
	/// Which messages of a subscription are delivered.
	/// </summary>
	internal enum EventFilter
	{
		/// <summary>
		/// Every message.
		/// </summary>
		Value,
		/// <summary>
		/// Only a message that differs from the last one delivered.
		/// </summary>
		Changed
	}

	/// <summary>
	/// The priority a subscription asks for.
	/// </summary>
	internal enum EventPriority
	{
		BelowNormal,
		Normal,
		Medium,
		High
	}

	/// <summary>
	/// One subscription on the event channel and the handler its messages go to. There is one
	/// controller and no rate limit behind the channel, so rate and priority are accepted and not
	/// needed.
	/// </summary>
	internal class Subscription
	{
		private readonly SubscriptionType _type;
		private readonly uint _opCode;
		private readonly EventServerHandler _handler;
		private readonly bool _sendCurrent;
		private EventFilter _filter = EventFilter.Value;
		private string _lastData = null;
		private int _id = -1;

		/// <summary>
		/// A network or connection subscription.
		/// </summary>
		public Subscription(SubscriptionType type, uint opCode, EventServerHandler handler, uint rate,
			bool sendCurrent, EventPriority priority)
		{
			_type = type;
			_opCode = opCode;
			_handler = handler;
			_sendCurrent = sendCurrent;
		}

		/// <summary>
		/// What the subscription listens to.
		/// </summary>
		public SubscriptionType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// The operation code of a network subscription.
		/// </summary>
		public uint OpCode
		{
			get { return _opCode; }
		}

		/// <summary>
		/// Whether the controller sends the current value once on subscribing.
		/// </summary>
		public bool SendCurrent
		{
			get { return _sendCurrent; }
		}

		/// <summary>
		/// Which messages are delivered.
		/// </summary>
		public EventFilter Filter
		{
			get { return _filter; }
			protected set { _filter = value; }
		}

		/// <summary>
		/// The id the event server gave the subscription; -1 while it is not subscribed.
		/// </summary>
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// Hands a message to the handler unless the filter drops it.
		/// </summary>
		public void Deliver(EventServerMsg msg)
		{
			if (_filter == EventFilter.Changed && msg.Data == _lastData)
			{
				return;
			}
			_lastData = msg.Data;
			_handler(msg);
		}
	}

	/// <summary>
	/// A subscription on a named data value of the controller.
	/// </summary>
	internal class DataSubscription : Subscription
	{
		private readonly string _name;
		private readonly string _args;

		/// <summary>
		/// A subscription on the data value name, with its argument text.
		/// </summary>
		public DataSubscription(string url, string name, string args, bool sendCurrent, EventServerHandler handler,
			uint rate = 0, EventFilter filter = EventFilter.Value, EventPriority priority = EventPriority.Normal)
			: base(SubscriptionType.Data, 0, handler, rate, sendCurrent, priority)
		{
			_name = name;
			_args = args;
			Filter = filter;
		}

		/// <summary>
		/// A subscription with a priority and no filter.
		/// </summary>
		public DataSubscription(string url, string name, string args, bool sendCurrent, EventServerHandler handler,
			uint rate, EventPriority priority)
			: this(url, name, args, sendCurrent, handler, rate, EventFilter.Value, priority)
		{
		}

		/// <summary>
		/// A subscription whose messages go straight to the client (high priority) when direct is true.
		/// </summary>
		public DataSubscription(string url, string name, string args, bool sendCurrent, EventServerHandler handler,
			uint rate, EventFilter filter, bool direct)
			: this(url, name, args, sendCurrent, handler, rate, filter, direct ? EventPriority.High : EventPriority.Normal)
		{
		}

		/// <summary>
		/// The name of the data value.
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// The argument text of the subscription.
		/// </summary>
		public string Args
		{
			get { return _args; }
		}
	}
}
