using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
	/// <summary>
	/// The event channel of this client: subscriptions go to the controller, and one background
	/// thread hands each message that comes back to its subscription's handler.
	/// </summary>
	internal class EventServer : IDisposable
	{
		[DllImport("AdaptController.dll")]
		private static extern int EventChannelOpen(uint clientId);

		[DllImport("AdaptController.dll")]
		private static extern void EventChannelClose(int channel);

		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		private static extern int EventSubscribe(int channel, string name, string args, bool sendCurrent);

		[DllImport("AdaptController.dll")]
		private static extern int EventSubscribeNet(int channel, SubscriptionType type, uint opCode, bool sendCurrent);

		[DllImport("AdaptController.dll")]
		private static extern int EventUnsubscribe(int channel, int subscription);

		/// <summary>
		/// Waits up to timeout milliseconds for the next message: 1 when one came, 0 when none,
		/// negative when the channel is closed.
		/// </summary>
		[DllImport("AdaptController.dll")]
		private static extern int EventWait(int channel, int timeout, out int subscription, out IntPtr data,
			out int status, out long unixMillisec);

		private const int WaitTimeout = 500;

		private readonly int _channel;
		private readonly Dictionary<int, Subscription> _subscriptions = new Dictionary<int, Subscription>();
		private readonly Thread _thread;
		private volatile bool _disposed = false;

		private EventServer(int channel)
		{
			_channel = channel;
			_thread = new Thread(Run);
			_thread.IsBackground = true;
			_thread.Name = "Dcl EventServer";
			_thread.Start();
		}

		/// <summary>
		/// Opens a channel for the registered client and starts its thread.
		/// </summary>
		public static EventServer CreateEventServer()
		{
			int channel = EventChannelOpen(DclBase.ClientID);
			if (channel < 0)
			{
				ExceptionHelp.GenerateException("EventServer.cs", "CreateEventServer", (ReturnCodeRobAPI)channel, null,
					AdaptController.GetLastErrorGeneral(channel));
			}
			return new EventServer(channel);
		}

		/// <summary>
		/// Subscribes to a data value of the controller.
		/// </summary>
		public void Subscribe(ref DataSubscription subscription)
		{
			lock (_subscriptions)
			{
				Add(subscription, EventSubscribe(_channel, subscription.Name, subscription.Args, subscription.SendCurrent));
			}
		}

		/// <summary>
		/// Subscribes to network or connection events.
		/// </summary>
		public void SubscribeNet(ref Subscription subscription)
		{
			lock (_subscriptions)
			{
				Add(subscription, EventSubscribeNet(_channel, subscription.Type, subscription.OpCode, subscription.SendCurrent));
			}
		}

		private void Add(Subscription subscription, int id)
		{
			if (id < 0)
			{
				ExceptionHelp.GenerateException(this, "Subscribe", (ReturnCodeRobAPI)id, null,
					AdaptController.GetLastErrorGeneral(id));
			}
			subscription.Id = id;
			_subscriptions[id] = subscription;
		}

		/// <summary>
		/// Ends a subscription; its handler gets no more messages. A handler may call this.
		/// </summary>
		public void Unsubscribe(Subscription subscription)
		{
			lock (_subscriptions)
			{
				if (subscription.Id >= 0 && _subscriptions.Remove(subscription.Id))
				{
					EventUnsubscribe(_channel, subscription.Id);
					subscription.Id = -1;
				}
			}
		}

		private void Run()
		{
			while (!_disposed)
			{
				int id, status;
				IntPtr data;
				long millisec;
				int res = EventWait(_channel, WaitTimeout, out id, out data, out status, out millisec);
				if (res < 0)
				{
					break;
				}
				if (res == 0)
				{
					continue;
				}
				string text = Marshal.PtrToStringUni(data);
				AdaptController.FreeString(data);
				Subscription subscription;
				lock (_subscriptions)
				{
					_subscriptions.TryGetValue(id, out subscription);
				}
				if (subscription != null)
				{
					try
					{
						subscription.Deliver(new EventServerMsg(text, status,
							DateTimeOffset.FromUnixTimeMilliseconds(millisec).LocalDateTime));
					}
					catch (Exception ex)
					{
						ExceptionHelp.HandleException(this, "Run", ex);
					}
				}
			}
		}

		/// <summary>
		/// Closes the channel and ends the thread.
		/// </summary>
		public void Dispose()
		{
			if (_disposed)
			{
				return;
			}
			_disposed = true;
			EventChannelClose(_channel);
			if (Thread.CurrentThread != _thread)
			{
				_thread.Join();
			}
		}
	}
}
