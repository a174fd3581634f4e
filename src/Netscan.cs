/*
 * Tracks controllers seen on the network and turns raw net messages into connection events for
 * subscribers. Every Netscan instance shares one static event server, one net subscription and one
 * handler list. The first constructed instance opens the network scanner and creates the server.
 * Disposing the last instance unsubscribes, disposes the server and closes the scanner. Adding the
 * first NetEvent handler subscribes OnNet to net events, and removing the last one unsubscribes.
 * OnNet parses each message into a controller id and a ConnectionStatus, then calls every
 * registered handler with a NetEventArgs.
 */
using DRAVEVIO.Robotics.Dcl.Internal;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Summary description for NetscanInfo.
	/// </summary>
	internal class NetscanInfo
	{
		public int Port;
		public string HostName;
		public string ControllerName;
		public string ControllerId;
		public string SystemId;
		public string SystemName;
		public string ReleasePath;
		public BootLevel BootLevel;
		public System.Version Version;

		/// <summary>
		/// These are the defaults kept when no value is assigned: -1 as the id and an empty
		/// address.
		/// </summary>
		public int NetId = -1;
		public ControllerType Type = ControllerType.IRC5;
		public string Address = System.String.Empty;
	}

	/// <summary>
	/// Argmuments sent in net event
	/// </summary>
	internal class NetEventArgs : DclEventArgs
	{
		/// <summary>
		/// Fixed at construction; handlers receive this as their only payload, with a null sender.
		/// </summary>
		public readonly int NetId;
		public readonly ConnectionStatus Status;

		public NetEventArgs(int id, ConnectionStatus status, System.DateTime time): 
			base(time)
		{
			NetId = id;
			Status = status;
		}
	}

	/// <summary>
	/// Scans the network for controllers and advertises net events about their availability.
	/// </summary>
	internal class Netscan: DclBase, System.IDisposable
	{
		// *********************************************************
		// Fields
		//
		private static int _noOfInstances = 0;
		/// <summary>
		/// Guards _noOfInstances and the creation and teardown of the shared server and scanner.
		/// </summary>
		private static object _lockRefCountObj = new object();
		/// <summary>
		/// Hold the local instance of EventServer
		/// </summary>
		private static EventServer _eServer = null;

		/// <summary>
		/// The handler list and its subscription are shared by all instances. They are read and
		/// replaced under _lockNetEvent, except for the unlocked null check in OnNet.
		/// </summary>
		private static StaticDelegate<NetEventHandler> _delegateNetEvent;
		private static Subscription _subNetEvent = null;
		private static object _lockNetEvent = new object();

		#region Constructor/Destructor
		public Netscan()
		{
			NetTrace.Write("[Dcl.Controller] Netscan() .... [{0}]\n", System.Environment.TickCount);
			lock(_lockRefCountObj)
			{
				_noOfInstances++;
				// Only the step from zero to one opens the scanner, so later instances reuse it
				// until Dispose brings the count back to zero.
				if (_noOfInstances == 1)
				{
					AdaptNetscan.Open();
					// create new EventServer if not exist
					if (_eServer == null)
					{
						_eServer = EventServer.CreateEventServer();
					}
				}
			}
			NetTrace.Write("[Dcl.Controller] Netscan() done [{0}]\n", System.Environment.TickCount);
		}
		#endregion
		
		// *********************************************************
		// Public methods
		//
		public NetscanInfo GetInfo(int id)
		{
			NetscanInfo info = new NetscanInfo();
			// The returned object is the one GetInfo assigns to the out argument, not the instance
			// created on the previous line.
			AdaptNetscan.GetInfo(id, out info);
			return info;
		}

		public System.Collections.Generic.List<int> GetControllers()
		{
			System.Collections.Generic.List<int> lstCtrlIDs = new System.Collections.Generic.List<int>();
			return lstCtrlIDs;
		}

        // *********************************************************
        // Public events
        //
        public event NetEventHandler NetEvent
		{
			add
			{
				try
				{
					NetTrace.Write("[Dcl.Controller] Netscan.NetEvent add .... [{0}]\n", System.Environment.TickCount);
					lock(_lockNetEvent)
					{
						// With no event server, for instance after the last instance was disposed,
						// the handler is not stored and is never called.
						if (_eServer != null)
						{
							StaticDelegate<NetEventHandler> onNetEvent = _delegateNetEvent;
							Subscription subscription = _subNetEvent;

							// A null list means nobody is subscribed, so the net subscription is
							// created here. Its callback is this instance's OnNet, which serves
							// handlers added through any instance because the state it reads is
							// static.
							if (onNetEvent == null)
							{
								// Create Subscription if not already done
								subscription = new Subscription(SubscriptionType.Net, 0, 
									new EventServerHandler(this.OnNet), 0, false, 
									EventPriority.Medium);
								try
								{
									// Subscribe on local net events
									_eServer.SubscribeNet(ref subscription);

									// create delegate including this subscription
									onNetEvent = new StaticDelegate<NetEventHandler>();
									onNetEvent.Add(this, value);
								}
								catch (DRAVEVIO.Robotics.GeneralException ge)
								{
									ExceptionHelp.ReThrowException(this, "add NetEvent", ge);
								}
								catch (System.Exception e)
								{
									ExceptionHelp.GenerateException(this, "add NetEvent", e);
								}
							}
							else
							{
								// add the delegate
								onNetEvent.Add(this, value);
							}

							// return references
							_subNetEvent = subscription;
							// Both fields are saved together so the list and its subscription stay
							// paired, which remove and OnNet rely on to unsubscribe once the list
							// empties.
							_delegateNetEvent = onNetEvent;
						}
					}
					NetTrace.Write("[Dcl.Controller] Netscan.NetEvent add done [{0}]\n", System.Environment.TickCount);
				}
				catch (System.Exception ex)
				{
					ExceptionHelp.GenerateException(this, "add NetEvent", ex);
				}
			}
			remove
			{
				try
				{
					lock(_lockNetEvent)
					{
						// remove a delegate
						StaticDelegate<NetEventHandler> onNetEvent = _delegateNetEvent;
						Subscription subscription = _subNetEvent;

						if (onNetEvent != null) 
						{
							// An empty list is treated the same as no list, so removing the last
							// handler leads to the unsubscribe below.
							onNetEvent.Remove(this, value);

							// part of removing invocationline
							if (onNetEvent.Size == 0)
							{
								onNetEvent = null;
							}

							// If no more delegateses
							if (onNetEvent == null)
							{
								// Unsubscribing here stops OnNet from running with no listeners; a
								// later add then makes a fresh subscription.
								if (_eServer != null && subscription != null)
								{
									_eServer.Unsubscribe(subscription);
								}
								_subNetEvent = null;
								subscription = null;
							}
						}
						_delegateNetEvent = onNetEvent;
					}
				}
				catch (System.Exception ex)
				{
					ExceptionHelp.GenerateException(this, "remove NetEvent", ex);
				}
			}
		}

		// *********************************************************
		// Protected Methods
		////////////////////////////////////////////////////////////
		// EventServer net calllbacks
		////////////////////////////////////////////////////////////
		private void OnNet(EventServerMsg eventMsg)
		{
			try
			{
				NetTrace.Write("[Dcl.Controller] Netscan.OnNet '0x{0:x}'\n", eventMsg.Status);

				// If we no longer are interested in the net event
				lock(_lockNetEvent)
				{
					// If a message arrives after the list has emptied, the subscription is dropped
					// here and nothing is delivered.
					if(_delegateNetEvent == null || _delegateNetEvent.Size == 0)
					{
						if (_subNetEvent != null && _eServer != null)
						{
							_eServer.Unsubscribe(_subNetEvent);
						}
						_delegateNetEvent = null;
						_subNetEvent = null;
					}
				}

				if (_delegateNetEvent != null)
				{
					// Split eventMsg(id, status, reason) on ';'
					string info = eventMsg.Data;

					NetTrace.Write("[Dcl.Controller] Netscan.OnNet '{0}'\n", info);

					char[] separator = {';'};
					// Data is expected as "id;status;reason" with all three fields present. A
					// missing field makes the index throw and a non-numeric one makes the parse
					// throw; the outer catch handles both, so the message is dropped.
					string[] infoField = info.Split(separator);

					// Retrieve members
					string sId = infoField[0];
					int id = -1;
					// An empty id field keeps -1: for example ";s;r" yields id -1, while "12;s;r"
					// yields 12.
					if (sId.Length > 0)
					{
						id = int.Parse(sId);
					}
					string sStatus = infoField[1];
					string sReason = infoField[2];

					// The status is checked first. When it matches Available the result is
					// Connected whatever the reason; otherwise a LostRestart reason gives
					// Restarting and any other reason gives Disconnected.
					int iReason = System.Convert.ToInt32(sReason);
					int iStatus = System.Convert.ToInt32(sStatus);

					// calculate Status
					ConnectionStatus stat = ConnectionStatus.Disconnected;
					// 1: controller available
					if (iStatus == (int)NetEventStatus.Available)
					{
						// Any other status falls through to the reason checks.
						stat = ConnectionStatus.Connected;
					}
					// 4: controller lost because of restart
					else if (iReason == (int)NetEventReason.LostRestart)
					{
						// It is checked only when the controller is not available.
						stat = ConnectionStatus.Restarting;
					}
					else
					{
						stat = ConnectionStatus.Disconnected;
					}

					// Create event arguments
					NetEventArgs args = new NetEventArgs(id, stat, eventMsg.Time);

					// copy to local delegate
					System.Delegate[] local = null;
					// The invocation list is copied under the lock and the handlers run outside
					// it, so a handler may add or remove handlers without blocking on
					// _lockNetEvent.
					lock (_lockNetEvent)
					{
						if (_delegateNetEvent != null)
						{
							local = _delegateNetEvent.GetInvocationList();
						}
					}
					
					if (local != null)
					{
						foreach (System.Delegate del in local)
						{
							NetEventHandler handler = (NetEventHandler)del;
							try
							{
								// Each handler runs in its own try, so one that throws does not
								// stop the rest from being called.
								handler(null,args);
							}
							catch (System.Exception e)
							{
								ExceptionHelp.HandleException("Dcl.Controller/Netscan.cs", "OnNet handler", e);
							}
						}
					}
				}
			}
			catch (System.Exception e)
			{
				ExceptionHelp.HandleException("Dcl.Controller/Netscan.cs", "OnNet", e);
			}
		}

		
		#region Destructor/IDisposable methods management
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (!IsDisposed)
				{
					try
					{
						// Holds the count after this decrement, so the trace below can run after
						// the lock is released.
						int instancesLeft = 0;
						lock (_lockRefCountObj)
						{
							_noOfInstances--;
							instancesLeft = _noOfInstances;
							// At zero the last instance is gone. The shared subscription is
							// dropped before the server is disposed, then the handlers are cleared
							// and the scanner closed, so a new instance afterwards goes through
							// the constructor's first-instance path again.
							if (_noOfInstances <= 0)
							{
								_noOfInstances = 0;
								if (_eServer != null)
								{
									Subscription subs = _subNetEvent;
									if (subs != null)
									{
										_eServer.Unsubscribe(subs);
									}
									_eServer.Dispose();
									_eServer = null;
								}
								// _lockNetEvent is taken while _lockRefCountObj is held; add and
								// remove take only _lockNetEvent, so this order is never reversed
								// here.
								lock(_lockNetEvent)
								{
									_subNetEvent = null;
									_delegateNetEvent = null;
								}

								AdaptNetscan.Close();
							}
						}
						// instancesLeft is read after the decrement. A negative value means the
						// decrement went below zero before the clamp, and that case is only traced.
						if (instancesLeft < 0)
						{
							NetTrace.Write("[Dcl.Controller] Netscan.Dispose - too many calls...");
						}
					}
					finally
					{
						// Runs even when the teardown throws, so the base cleanup still happens.
						base.Dispose(disposing);
					}
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "Dispose", ex);
			}
		}

		void System.IDisposable.Dispose()
		{
			Dispose();
		}
		#endregion
	}
}
