/*
 * Keeps one connection to a robot controller that is shared by every Controller instance, and
 * exposes that controller's state, settings and storage through an adapter. The first instance
 * constructed connects through AdaptController, may log on, and creates the command and event
 * servers. The last instance disposed unsubscribes every event subscription, drops the servers and
 * handlers, and disconnects. The client id, locks, subscriptions and handlers are static, so all
 * instances read and write the same connection state. Getters and void methods call the adapter
 * with _clientId, check for a negative code after the try block, and throw with the adapter's last
 * error text; the int-returning commands hand the adapter code straight back.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Dcl.Internal;
using DRAVEVIO.Robotics;


namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Controller class manages communication with robot controller.
	/// </summary>
	public partial class Controller: DclBase, IDisposable
	{
        /// <summary>
        /// Counter for Controller instance
        /// </summary>
        private static int _noOfInstances = 0;

		/// <summary>
		/// Private variables
		/// </summary>
		private static object _lockRefCountObj = null;
		private static bool _bFirstConnect = true;
		private static string _systemInfo = string.Empty;
        private static string _releaseInfo = string.Empty;
		private static DRAVEVIO.Robotics.Dcl.Internal.EventServer _eServer = null;
		/// <summary>
		/// Handle filled by AdaptController.Connect or ReConnect and passed to every adapter call.
		/// It starts at -1, and the last Dispose disconnects it without resetting it.
		/// </summary>
		private static int _clientId = -1;
		/// <summary>
		/// Second adapter client, separate from _clientId. Dispose disconnects it under _lockMode
		/// only when it is not negative, then sets it back to -1.
		/// </summary>
		private static int _clientIdSubscription = -1;
		private static string _netId = string.Empty;
		/// <summary>
		/// Filled only by ReConnect; the constructor reads the boot level into a local instead.
		/// Level does not read this field.
		/// </summary>
		private static BootLevel _bLevel = BootLevel.Unknown;
		private static string _currentUser = String.Empty;
		/// <summary>
		/// Created once by the static constructor, so it is never null for code running after type
		/// initialisation.
		/// </summary>
		private static System.Collections.Hashtable _grantsHash = null;

		/// <summary>
		/// Each lock below guards one subscription and handler pair. Dispose takes that lock while
		/// it nulls the pair, so a thread adding a handler under the same lock cannot see a
		/// half-cleared pair.
		/// </summary>
		private static object _lockSafetyMode = null;
		private static object _lockOPModeLockState = null;
        private static object _lockMode = null;
		private static object _lockState = null;
		private static object _lockEnergyState = null;
		private static object _lockConnection = null;
		private static object _lockNetConnection = null;
		private static object _lockBackup = null;
		private static object _lockSystemDiagnostics = null;
		private static object _lockManReqPriv = null;
		private static object _lockSpeedChange = null;
		private static object _lockMastershipChange = null;
		/// <summary>
		/// Per-instance helper objects. Dispose only drops these references and calls nothing on
		/// them.
		/// </summary>
		private SafetyConfiguration _objSafetyConfiguration = null;
		private IOConfiguration _objIOConfiguration = null;
		private List<SyncPosition> _listSafetyControl = null;

		/// <summary>
		/// Created by the first instance when ClientID is non-zero after connecting, and disposed
		/// and nulled by the last instance.
		/// </summary>
		private static DRAVEVIO.Robotics.Dcl.Internal.CmdServer _cServer = null;
		private string _macAddress = null;
		// default values
		private static string _systemName = string.Empty;


        // default values
        private static string _usersXml = string.Empty;
        private static string _grantsXml = string.Empty;

		// Event delegates
		private static StaticDelegate<SafetyModeChangeHandler> _evtSafetyMode;
		/// <summary>
		/// Handlers for operating mode changes, cleared together with _subMode under _lockMode when
		/// the last instance is disposed. The other StaticDelegate fields follow the same pairing
		/// with their own lock.
		/// </summary>
		private static StaticDelegate<OperatingModeChangeHandler> _evtMode;
		private static StaticDelegate<StateChangeHandler> _evtState;
		private static StaticDelegate<EnergyStateChangeHandler> _evtEnergyState;
		private static StaticDelegate<ConnectionHandler> _evtConnection;
		private static StaticDelegate<ConnectionHandler> _evtNetConnection;
		private static StaticDelegate<BackupEventHandler> _evtBackup;
		private static StaticDelegate<SystemDiagnosticsEventHandler> _evtSystemDiagnostics;
		private static StaticDelegate<MastershipPrivilegesHandler> _evtManRequestPriv;
		private static StaticDelegate<SpeedChangeHandler> _evtSpeed;
		private static StaticDelegate<MastershipChangeHandler> _evtMastership;

		// Subscriptions
		private static DataSubscription _subSafetyMode;
		private static DataSubscription _subMode;
		private static DataSubscription _subState;
		private static DataSubscription _subEnergyState;
		private static DataSubscription _subBackup;
		private static DataSubscription _subSystemDiagnostics;
		private static DataSubscription _subManPrivRequest;
		private static DataSubscription _subManPrivState;
		private static DataSubscription _subSpeed;
		private static DataSubscription _subMasterCFG;
		private static DataSubscription _subMasterRAPID;
		private static DataSubscription _subMasterMOTION;
		/// <summary>
		/// Held as a plain Subscription rather than a DataSubscription. On final Dispose it is
		/// unsubscribed first, before the network scan subscription.
		/// </summary>
		private static Subscription _subConnection;
		/// <summary>
		/// Only a weak reference is held statically. Dispose reads Target under _lockNetConnection
		/// and unsubscribes only if the object is still alive, because a collected subscription
		/// yields null.
		/// </summary>
		private static WeakReference _subNetscan;
		/// <summary>
		/// Strong per-instance reference that can keep the weakly referenced network scan
		/// subscription alive. It is dropped on the last Dispose.
		/// </summary>
		private Subscription _subNetscanHoldRef;

		/// <summary>
		/// Static initialization of controller
		/// </summary>
		static Controller() 
		{
			// Creates every lock object and the grants table once, before any instance or static
			// member can use them. A failure here is wrapped by GenerateException.
			try
			{
				_lockRefCountObj = new object();
				_lockOPModeLockState = new object();
				_lockSafetyMode = new object();
				_lockMode = new object();
				_lockState = new object();
				_lockEnergyState = new object();
				_lockConnection = new object();
				_lockNetConnection = new object();
				_lockBackup = new object();
				_lockSystemDiagnostics = new object();
				_lockManReqPriv = new object();
				_lockSpeedChange = new object();
				_lockMastershipChange = new object();
				_cServer = null;
				_grantsHash = new System.Collections.Hashtable();
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException("Controller.cs","Controller",ex);
			}
		}

		/// <summary>
		/// Gets BootLevel.System
		/// </summary>
		public BootLevel Level
		{
			get
			{
				// Returns the constant System level whatever the adapter reported, so _bLevel from
				// ReConnect is not visible through this property.
				return BootLevel.System;
			}
		}

		/// <summary>
		/// Reconnects the robot
		/// </summary>
		public bool ReConnect()
		{
			uint networkId = 0;
			ControllerType ctrlType = ControllerType.Unknown; // Robot type
			bool res = false;
			try
			{
				// Reuses the current Url and overwrites the shared _clientId and _bLevel through
				// ref. The network id and controller type are updated only when the result is
				// non-negative. A negative result returns false without throwing.
				if (AdaptController.ReConnect(Url, ref _clientId, ref networkId, ref ctrlType, ref _bLevel) >= 0)
				{
					_netId = networkId.ToString();
					ControllerType = ctrlType;
					res = true;
				}
			}
			catch (GeneralException ex)
			{
				// Library exceptions are passed on through ReThrowException. Any other exception
				// is wrapped by GenerateException below, so the caller sees the library's
				// exception types.
				ExceptionHelp.ReThrowException("Controller.cs", "ReConnect", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException("Controller.cs", "ReConnect", ex);
			}
			return res;
		}

		/// <summary>
		/// Constructor from Controller Class
		/// </summary>
		public Controller()  
		{
			int result = 0;
			try
			{
				// The lock makes sure exactly one thread sees the count reach 1 and performs the
				// connect. A second thread waits and then only counts itself in.
				lock(_lockRefCountObj)
				{
					_noOfInstances++;
					// Only the first live instance connects. Later instances share the static
					// connection, leave result at 0 and so never throw below.
					if(_noOfInstances == 1)
					{
						uint networkId = 0;
                        ControllerType type = ControllerType.Unknown;
						BootLevel bLevel = BootLevel.Unknown;

						// Connect
						if((result=AdaptController.Connect(Url, ref _clientId, ref networkId, ref type, ref bLevel))>=0)
						{
							// Auto-login
							if (AutoLogin && _noOfInstances == 1)
							{
								// With AutoLogin set, logs on with the fixed default credentials
								// right after a successful connect. The ClientID check below runs
								// after this logon.
								Logon("Default User", "<default-password>");
								DclConsole.WriteLine("[Dcl.Controller] client ID: {0}", DclBase.ClientID); 
							}

							// The network id comes back as an unsigned number and is stored as its
							// decimal text.
							_netId = networkId.ToString();
							ControllerType = type;
                           

							// The command and event servers are created only when ClientID is
							// non-zero at this point. Each null check keeps a server that already
							// exists.
							if (DclBase.ClientID != 0)
							{
								if (_cServer == null)
								{
									_cServer = DRAVEVIO.Robotics.Dcl.Internal.CmdServer.CreateCmdServer();
								}
								if (_eServer == null)
								{
									//create an instance of the internal event server
									_eServer = DRAVEVIO.Robotics.Dcl.Internal.EventServer.CreateEventServer();
								}
							}
						}
						else
						{
							// A failed connect leaves this instance uncounted, and its finalizer
							// must not count it down, so the next constructor connects again.
							_noOfInstances--;
							GC.SuppressFinalize(this);
						}
					}
				}
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException("Controller.cs", "Controller", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException("Controller.cs", "Controller", ex);
			}

			// Checked after the lock is released. A negative connect code throws, using the
			// general last-error text rather than the per-client GetLastError used elsewhere. An
			// exception caught above leaves result at 0, so this block is skipped in that case.
			if(result < 0)
			{
				ReturnCodeRobAPI[] excludedValues = null;
				ExceptionHelp.GenerateException("Controller.cs",
					"Controller",
                    (ReturnCodeRobAPI)(result),
					excludedValues,
					AdaptController.GetLastErrorGeneral(result));
			}
		}

		/// <summary>
		/// Clean up of controller instance followed by base class
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			
			try
			{
				// Protects against a second teardown of the same instance. Once the base class
				// marks it disposed, later calls do nothing, so the shared count is decremented at
				// most once per instance.
				if (!base.IsDisposed)
				{
					try
					{
						// Removes the local helper class instances
						if (_objSafetyConfiguration != null)
						{
							_objSafetyConfiguration = null;
						}
						if (_objIOConfiguration != null)
						{
							_objIOConfiguration = null;
						}
						if (_listSafetyControl != null)
						{
							_listSafetyControl = null;
						}

						// Records the count left after this instance's decrement. A negative value
						// means more disposals than counted constructions; it is clamped to 0 in
						// the shared field but still reported by the trace below.
						int res = 0;
						Subscription objSubscription;
						// The decrement and the whole teardown run under the same lock the
						// constructor uses. A new instance therefore cannot connect while the last
						// one is still disconnecting.
						lock (_lockRefCountObj)
						{
							_noOfInstances--;
							res = _noOfInstances;
							if (_noOfInstances <= 0)
							{
								_noOfInstances = 0;
								

								// Every subscription is unsubscribed while the event server still
								// exists, and only then is the server disposed. Each field is
								// first copied to a local and checked for null, because an event
								// that was never subscribed leaves its field null.
								if (_eServer != null)
								{
									objSubscription = _subConnection;
									if (objSubscription != null)
									{
										_eServer.Unsubscribe(objSubscription);
									}
									objSubscription = null;
									// The weak reference is read under its own lock, and the
									// Unsubscribe call is made after that lock is released.
									lock (_lockNetConnection)
									{
										if (_subNetscan != null)
										{
											objSubscription = (Subscription)_subNetscan.Target;
										}
									}
									if (objSubscription != null)
									{
										_eServer.Unsubscribe(objSubscription);
									}
									objSubscription = _subMasterCFG;
									if (objSubscription != null)
									{
										_eServer.Unsubscribe(objSubscription);
									}
									objSubscription = _subMasterRAPID;
									if (objSubscription != null)
									{
										_eServer.Unsubscribe(objSubscription);
									}
									objSubscription = _subMasterMOTION;
									if (objSubscription != null)
									{
										_eServer.Unsubscribe(objSubscription);
									}
									objSubscription = _subSafetyMode;
									if (objSubscription != null)
									{
										_eServer.Unsubscribe(objSubscription);
									}
									objSubscription = _subMode;
									if (objSubscription != null)
									{
										_eServer.Unsubscribe(objSubscription);
									}
									objSubscription = _subState;
									if (objSubscription != null)
									{
										_eServer.Unsubscribe(objSubscription);
									}
									objSubscription = _subBackup;
									if (objSubscription != null)
									{
										_eServer.Unsubscribe(objSubscription);
									}
									objSubscription = _subSystemDiagnostics;
									if (objSubscription != null)
									{
										_eServer.Unsubscribe(objSubscription);
									}
									objSubscription = _subManPrivRequest;
									if (objSubscription != null)
									{
										_eServer.Unsubscribe(objSubscription);
									}
									objSubscription = _subManPrivState;
									if (objSubscription != null)
									{
										_eServer.Unsubscribe(objSubscription);
									}
									objSubscription = _subSpeed;
									if (objSubscription != null)
									{
										_eServer.Unsubscribe(objSubscription);
									}
									objSubscription = _subEnergyState;
									if (objSubscription != null)
									{
										_eServer.Unsubscribe(objSubscription);
									}
									_eServer.Dispose();
									_eServer = null;
								}
								
								// Disposed after the event server and before the subscription
								// fields are nulled below.
								if (_cServer != null)
								{
									_cServer.Dispose();
									_cServer = null;
								}
								
								// Connection
								lock (_lockConnection)
								{
									// The subscription fields are nulled only after unsubscribing,
									// so the same lock protects both the reference and its
									// handlers while they are cleared.
									_subConnection = null;
									_evtConnection = null;
								}
								// ManualPowerRequest
								lock (_lockManReqPriv)
								{
									_subManPrivState = null;
									_subManPrivRequest = null;
									_evtManRequestPriv = null;
								}
								// OperatingMode
								lock (_lockMode)
								{
									_subMode = null;
									_evtMode = null;
									// The second adapter client is disconnected while _lockMode is
									// held, before the main client is disconnected further down.
									if (_clientIdSubscription >= 0)
									{
										AdaptController.Disconnect(_clientIdSubscription);
										_clientIdSubscription = -1;
									}
								}
								// State
								lock (_lockState)
								{
									_subState = null;
									_evtState = null;
								}
								// SafetyMode
								lock (_lockSafetyMode)
								{
									_subSafetyMode = null;
									_evtSafetyMode = null;
								}
								// EnergyState
								lock (_lockEnergyState)
								{
									_subEnergyState = null;
									_evtEnergyState = null;
								}
								// NetScan
								lock (_lockNetConnection)
								{
									_subNetscan = null;
									_subNetscanHoldRef = null;
									_evtNetConnection = null;
								}
								// Backup
								lock (_lockBackup)
								{
									_subBackup = null;
									_evtBackup = null;
								}
								// System diagnostics
								lock (_lockSystemDiagnostics)
								{
									_subSystemDiagnostics = null;
									_evtSystemDiagnostics = null;
								}
								lock (_lockSpeedChange)
								{
									_subSpeed = null;
									_evtSpeed = null;
								}
								lock (_lockMastershipChange)
								{
									_subMasterCFG = null;
									_subMasterRAPID = null;
									_subMasterMOTION = null;
									_evtMastership = null;
								}
								// Resets the shared client id to 0 before logoff and disconnect. A
								// later first constructor then starts from zero, and its ClientID
								// check reflects only its own logon.
								ClientID = 0;
								// Logoff
								if (AutoLogin)
								{
									// LogOff runs only when disposing is true; with disposing
									// false the session is disconnected without a logoff call.
									if (disposing)
									{
										LogOff();
									}
								}
								// The main client is disconnected last, after the logoff attempt.
								AdaptController.Disconnect(_clientId);
							}
						}
						if (res < 0)
						{
							NetTrace.Write("[Dcl.Controller] Too many Dispose...");
						}
					}
					finally
					{
						// Runs even if the teardown above throws, so the base class always marks
						// this instance disposed and the IsDisposed guard blocks a repeated
						// decrement.
						base.Dispose(disposing);
					}
				}
			}
			catch (Exception ex)
			{
				// Errors from the teardown or from the base Dispose go to HandleException.
				ExceptionHelp.HandleException(this, "Dispose", ex);
			}
		}
		/// <summary>
		/// Gets operating mode
		/// </summary>
		public OperatingModeType OperatingMode
		{
			get
			{
				int result = 0;
				OperatingModeType type = OperatingModeType.Unknown;
				try
				{
					// Passes the shared client id; type stays Unknown unless the adapter fills it.
					result = AdaptController.GetMode(_clientId,ref type);
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(this, "Get OperatingMode", ex);
				}
				if(result<0)
				{
					// The adapter result is only checked after the try block. Every negative code
					// is passed to GenerateException together with the adapter's last error text;
					// E_INV_PARAM is listed as expected, so only other codes are traced as
					// unexpected. The same pattern is used by the getters below.
					ReturnCodeRobAPI[] excludedValues = {(ReturnCodeRobAPI)ReturnCodes.E_INV_PARAM};
					ExceptionHelp.GenerateException(this,
						"Get OperatingMode",
                        (ReturnCodeRobAPI)result,
						excludedValues,
						AdaptController.GetLastError(_clientId,result));
				}
				return(type);
			}
		}

        /// <summary>
        /// Gets the mode lock state of the robot controller
        /// </summary>
        public OperatingModeLockStateType OperatingModeLockState
        {
            get
            {
                int result = 0;
                OperatingModeLockStateType lockState = OperatingModeLockStateType.Unknown;
                try
                {
                    // Same read-then-check pattern as OperatingMode; lockState stays Unknown
                    // unless the adapter fills it.
                    result = AdaptController.GetLockState(_clientId, ref lockState);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Get OperatingModeLockState", ex);
                }
                if (result < 0)
                {
                    ReturnCodeRobAPI[] excludedValues = { (ReturnCodeRobAPI)ReturnCodes.E_INV_PARAM };
                    ExceptionHelp.GenerateException(this,
                        "Get OperatingModeLockState",
                        (ReturnCodeRobAPI)result,
                        excludedValues,
                        AdaptController.GetLastError(_clientId, result));
                }
                return (lockState);
            }
        }

		/// <summary>
		/// Sets the controller state, keyless variant
		/// </summary>
		public int SetControllerStateKeyLess(StateType state)
		{
			int res = 0;
			try
			{
				// Returns the adapter code unchanged, so a negative result is not turned into an
				// exception here. If an exception reaches HandleException and that call returns,
				// the method returns 0. The other int-returning commands below follow the same
				// pattern.
				res = AdaptController.SetControllerStateKeyLess(_clientId, state);
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.HandleException(this, "SetControllerStateKeyLess", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "SetControllerStateKeyLess", ex);
			}
			return res;
		}


		/// <summary>
		/// Same pattern as the keyless variant: the adapter code is returned as is.
		/// </summary>
		public int SetControllerState(StateType state)
		{
			int res = 0;
			try
			{
				res = AdaptController.SetControllerState(_clientId, state);
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.HandleException(this, "SetControllerState", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "SetControllerState", ex);
			}
			return res;
		}

		/// <summary>
		/// Returns the adapter code; only exceptions are routed to HandleException.
		/// </summary>
		public int ResetSafetyControllerToFactoryDefault()
		{
			int res = 0;
			try
			{
				res = AdaptController.ResetSafetyControllerToFactoryDefault(_clientId);
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.HandleException(this, "ResetSafetyControllerToFactoryDefault", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "ResetSafetyControllerToFactoryDefault", ex);
			}
			return res;
		}

		/// <summary>
		/// Passes the requested mode through and returns the adapter code without checking it.
		/// </summary>
		public int SetOperationMode(OperatingModeType mode)
		{
			int res = 0;
			try
			{
				res = AdaptController.SetOperationMode(_clientId, mode);
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.HandleException(this, "SetOperationMode", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "SetOperationMode", ex);
			}
			return res;
		}

		/// <summary>
		/// The pin code is forwarded as is, and the adapter's result is returned to the caller.
		/// </summary>
		public int LockOperationMode(uint pinCode)
		{
			int res = 0;
			try
			{
				res = AdaptController.LockOperationMode(_clientId, pinCode);
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.HandleException(this, "LockOperationMode", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "LockOperationMode", ex);
			}
			return res;
		}

        public int LockOperationModeEx(uint pinCode, bool permanent)
        {
            int res = 0;
            try
            {
                // The flag is sent as an integer for LockOperationMode2: permanent true becomes 1,
                // false becomes 0.
                res = AdaptController.LockOperationMode2(_clientId, pinCode, (permanent ? 1 : 0));
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.HandleException(this, "LockOperationModeEx", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "LockOperationModeEx", ex);
            }
            return res;
        }

		/// <summary>
		/// Mirrors LockOperationMode and returns the adapter code.
		/// </summary>
		public int UnLockOperationMode(uint pinCode)
		{
			int res = 0;
			try
			{
				res = AdaptController.UnLockOperationMode(_clientId, pinCode);
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.HandleException(this, "UnLockOperationMode", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "UnLockOperationMode", ex);
			}
			return res;
		}

		public IPMethod IPConfiguration
		{
			get
			{
				// Starts as FixIP and is overwritten by a successful call; a failed call throws
				// below.
				IPMethod ipm = IPMethod.FixIP;
				int result = 0;
				try
				{
					result = AdaptController.GetIPMethod(_clientId, ref ipm);
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(this, "Get IPConfiguration", ex);
				}
				if(result<0)
				{
					ReturnCodeRobAPI[] excludedValues = {(ReturnCodeRobAPI)ReturnCodes.E_INV_PARAM};
					ExceptionHelp.GenerateException(this,
						"Get IPConfiguration",
                        (ReturnCodeRobAPI)result,
						excludedValues,
						AdaptController.GetLastError(_clientId, result));
				}
				return ipm;
			}
		}

        public bool BackupInProgress
		{
			get
			{
                bool bInprogress = false;
				int result = 0;
				try
				{
                    int value = 0;
                    result = AdaptController.GetBackupState(_clientId, ref value);
                    if (result >= 0)
                    {
                        // Only a reported value of exactly 1 counts as in progress. Any other
                        // value, such as 0 or 2, returns false.
                        if (value == 1)
                            bInprogress = true;
                    }
				}
				catch(Exception ex)
				{
                    ExceptionHelp.GenerateException(this, "Get BackupInProgress", ex);
				}
				if(result<0)
				{
					ReturnCodeRobAPI[] excludedValues = {(ReturnCodeRobAPI)ReturnCodes.E_INV_PARAM};
                    ExceptionHelp.GenerateException(this,
                        "Get BackupInProgress",
                        (ReturnCodeRobAPI)result,
						excludedValues,
						AdaptController.GetLastError(_clientId, result));
				}
				return bInprogress;
			}
		}

		/// <summary>
		/// Gets the  type of controller based on model
		/// </summary>
		public ControllerType Type
		{
			get
			{
				// Returns the cached ControllerType set by the constructor or ReConnect, without
				// asking the adapter again.
				return ControllerType;
			}
		}

		/// <summary>
		/// Gets controller state
		/// </summary>
		public StateType State
		{
			get
			{
				int result = 0;
				StateType cState = StateType.Unknown;
				try
				{
					result = AdaptController.GetState(_clientId,ref cState);
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(this, "Get State", ex);
				}
				if(result<0)
				{
					ReturnCodeRobAPI[] excludedValues = {(ReturnCodeRobAPI)ReturnCodes.E_INV_PARAM};
					ExceptionHelp.GenerateException(this,
						"Get State",
                        (ReturnCodeRobAPI)result,
						excludedValues,
						AdaptController.GetLastError(_clientId, result));
				}
				return(cState);
			}
		}

		/// <summary>
		/// Gets the energy state of controller
		/// </summary>
		public SystemEnergyState EnergyState
		{
			get
			{
				int result = 0;
				SystemEnergyState eState = SystemEnergyState.Unknown;
				try
				{
					// eState stays Unknown unless the adapter fills it; a negative result throws
					// below.
					result = AdaptController.GetEnergyState(_clientId, ref eState);
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(this, "Get EnergyState", ex);
				}
				if(result<0)
				{
					ReturnCodeRobAPI[] excludedValues = {(ReturnCodeRobAPI)ReturnCodes.E_INV_PARAM};
					ExceptionHelp.GenerateException(this,
						"Get EnergyState",
                        (ReturnCodeRobAPI)result,
						excludedValues,
						AdaptController.GetLastError(_clientId, result));
				}
				return eState;
			}
		}

		/// <summary>
		/// Gets or sets speed ratio of controller - percentage integer value from 0 - 100
		/// </summary>
		public int SpeedRatio 
		{
			get
			{
				// Starts at -1 and is overwritten by a successful read; a failed read throws
				// below.
				int value = -1;
				int result = 0;
				try
				{
					result = AdaptController.GetSpeedRatio(_clientId, ref value);
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(this, "Get SpeedRatio", ex);
				}
				if(result<0)
				{
					ReturnCodeRobAPI[] excludedValues = {(ReturnCodeRobAPI)ReturnCodes.E_INV_PARAM};
					ExceptionHelp.GenerateException(this,
						"Get SpeedRatio",
                        (ReturnCodeRobAPI)result,
						excludedValues,
						AdaptController.GetLastError(_clientId, result));
				}
				return value;

			}
			set
			{
				// The range is inclusive at both ends: 0 and 100 are sent to the adapter, while -1
				// or 101 throw before any adapter call.
				if((value < 0) || (value > 100))
				{
					string msg = string.Format("Value outside the valid range [0 - 100]. {0} in {1};", "Set SpeedRatio", this.ToString());
					throw new ArgumentOutOfRangeException(msg);
				}
				int result = 0;
				try
				{
					result = AdaptController.SetSpeedRatio(_clientId, value);
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(this, "Set SpeedRatio", ex);
				}

				if(result<0)
				{
					// The set operation lists more expected codes than the getters, because the
					// controller can refuse the value, for example when it is under external
					// control.
					ReturnCodeRobAPI[] excludedValues = {
                        (ReturnCodeRobAPI)ReturnCodes.E_INV_PARAM,
                        (ReturnCodeRobAPI)ReturnCodes.RAPID_OUTSIDE_SAFERANGE,
                        (ReturnCodeRobAPI)ReturnCodes.RAPID_UNDER_EXTERNAL_CONTROL,
                        (ReturnCodeRobAPI)ReturnCodes.RAPID_EXTERNAL_CONTROL_VALUE_OUTSIDE_RANGE};
					ExceptionHelp.GenerateException(this,
						"Set SpeedRatio",
                        (ReturnCodeRobAPI)result,
						excludedValues,
						AdaptController.GetLastError(_clientId, result));
				}
			}
		}

        /// <summary>
        /// Gets current collision detection state
        /// </summary>
        public CollisionDetectState CollisionDetectionState
        {
            get
            {
                int res = 0;
                CollisionDetectState colDetState = CollisionDetectState.Unknown;
                try
                {
                    // colDetState stays Unknown unless the adapter fills it.
                    res = AdaptController.GetCollisionDetectState(_clientId, ref colDetState);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Get CollisionDetectionState", ex);
                }
                if (res < 0)
                {
                    ReturnCodeRobAPI[] excludedValues = { (ReturnCodeRobAPI)ReturnCodes.E_INV_PARAM };
                    ExceptionHelp.GenerateException(this,
                        "Get CollisionDetectionState",
                        (ReturnCodeRobAPI)res,
                        excludedValues,
                        AdaptController.GetLastError(_clientId, res));
                }
                return colDetState;
            }
        }

		/// <summary>
		/// Static, so the value is shared by every instance; only this class can assign it through
		/// the private setter.
		/// </summary>
		private static bool _isSoftSafety;

		/// <summary>
		/// Returns true if the controller has a soft safety.
		/// </summary>
		public static bool IsSoftSafety
		{
			get { return _isSoftSafety; }
			private set { _isSoftSafety = value; }
		}

		public void GrantManualModePrivileges(int UserID, ManualModePrivileges Privileges)
		{
			int result = 0;
			try
			{
				// Privileges are sent for the given user id, and a negative result throws with the
				// adapter's last error text.
				result = AdaptController.GrantManualPrivileges(_clientId, UserID, Privileges);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GrantManualModePrivileges", ex);
			}
			if(result<0)
			{
				ReturnCodeRobAPI[] excludedValues = {
                    (ReturnCodeRobAPI)ReturnCodes.E_INV_PARAM,
                    (ReturnCodeRobAPI)ReturnCodes.RAPID_OUTSIDE_SAFERANGE,
                    (ReturnCodeRobAPI)ReturnCodes.RAPID_UNDER_EXTERNAL_CONTROL};
				ExceptionHelp.GenerateException(this,
					"GrantManualModePrivileges",
                    (ReturnCodeRobAPI)result,
					excludedValues,
					AdaptController.GetLastError(_clientId, result));
			}
		}

		public void DenyManualModePrivileges(int UserID)
		{
			int result = 0;
			try
			{
				// Denying is a grant of ManualModePrivileges.None, so it goes through the same
				// adapter call and the same expected error codes as granting.
				result = AdaptController.GrantManualPrivileges(_clientId, UserID, ManualModePrivileges.None);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "DenyManualModePrivileges", ex);
			}
			if(result<0)
			{
				ReturnCodeRobAPI[] excludedValues = {
                    (ReturnCodeRobAPI)ReturnCodes.E_INV_PARAM,
                    (ReturnCodeRobAPI)ReturnCodes.RAPID_OUTSIDE_SAFERANGE,
                    (ReturnCodeRobAPI)ReturnCodes.RAPID_UNDER_EXTERNAL_CONTROL};
				ExceptionHelp.GenerateException(this,
					"DenyManualModePrivileges",
                    (ReturnCodeRobAPI)result,
					excludedValues,
					AdaptController.GetLastError(_clientId, result));
			}
		}

		/// <summary>
		/// <para>Returns the arguments for the last manual mode privileges request.</para>
		/// <para>If no request has been made after the creation of the event
		/// server the returned arguments are invalid.</para>
		/// </summary>
		public MastershipPrivilegesArgs GetPendingRMMPRequest()
		{
			// Empty stays the result only if an exception helper below returns instead of
			// throwing.
			MastershipPrivilegesArgs args = MastershipPrivilegesArgs.Empty;
			try
			{
				int requestorID = 0;
				string requestorName = string.Empty;
				string requestorMachine = string.Empty;
				string requestorApplication = string.Empty;
				ManualModePrivileges privs = ManualModePrivileges.None;

				// The adapter wrapper throws on a failed call, so args are built only from a
				// successful reply.
				AdaptController.GetPendingRMMPRequest(_clientId, 
					ref requestorID, 
					ref privs, 
					ref requestorName, 
					ref requestorMachine, 
					ref requestorApplication);

				// The timestamp is the local time when these args are built, not the time the
				// request was made.
				args = new MastershipPrivilegesArgs(requestorName, requestorMachine, requestorApplication, requestorID, privs, DateTime.Now);
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "GetPendingRMMPRequest", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetPendingRMMPRequest", ex);
			}
			return args;
		}

		/// <summary>
		/// Gets array of storage devices
		/// </summary>
		public List<StorageDeviceInfo> GetStorageDevices()
		{
			// Hidden controller devices are left out by passing false.
			return GetStorageDevices(false);
		}

		/// <summary>
		/// Gets array of storage devices
		/// </summary>
		public List<StorageDeviceInfo> GetStorageDevices(bool all)
		{
			List<StorageDeviceInfo> devices = new List<StorageDeviceInfo>();

			try
			{
				StorageDeviceInfo[] controllerDevices = null;
				// Fills controllerDevices from the controller. The USB entries are gathered
				// separately from the local file system.
				AdaptController.GetStorageDevices(_clientId, out controllerDevices);
				// Get all directories in the root directory. USB devices are local hard disks for the controller
				string[] directories = Directory.GetDirectories("/");
				ArrayList usbDevices = new ArrayList(4);
				foreach (string dir in directories)
				{
					if (dir.StartsWith("/USB"))
					{
						usbDevices.Add(new StorageDeviceInfo(dir, StorageDeviceType.TPU, true, false, true));
					}
				}

				// Add the Usb Devices
				for(int i = 0; i < usbDevices.Count; i++) devices.Add((StorageDeviceInfo)usbDevices[i]);
				// Throws if the adapter leaves controllerDevices null, and that error is turned into a
				// library exception by the catch below.
				for (int i = 0; i < controllerDevices.Length; i++)
				{
					// With all false a device marked Hidden is skipped; with all true every
					// controller device is returned.
					if (all || !controllerDevices[i].Hidden)
					{
						devices.Add(controllerDevices[i]);
					}
				}

			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "GetStorageDevices", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetStorageDevices", ex);
			}
			// If an exception helper returns instead of throwing, this can be a partially filled
			// list.
			return devices;
		}

		/// <summary>
		/// Gets array of PSCUnits
		/// </summary>
		public void GetPSCUnits(out PSCUnit[] units)
		{
			// Set before the call so the out parameter is assigned even when the adapter throws
			// and the helper returns.
			units = null;
			try
			{
				AdaptController.GetPSCUnits(_clientId, out units);
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "GetPSCUnits", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetPSCUnits", ex);
			}
		}

		/// <summary>
		/// Sets PSC Unit Config code
		/// </summary>
		public int SetPSCConfigCode(int id, string code)
		{
			try
			{
				// Returns the adapter code directly. The 0 below is reached only if an exception
				// helper returns instead of throwing.
				return AdaptController.SetPSCConfigCode(_clientId, id, code);
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "SetPSCConfigCode", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "SetPSCConfigCode", ex);
			}

			return 0;
		}

		public void SaveDiagnosticsInfo(string path)
		{
			int result = 0;
			try
			{
				// The path is forwarded to the adapter unchanged; a negative result throws below
				// with E_INV_PARAM as the only expected code.
				result = AdaptController.SaveDiagnosticsInfo(_clientId, path);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "SaveDiagnosticsInfo", ex);
			}
			if(result<0)
			{
                ReturnCodeRobAPI[] excludedValues = { (ReturnCodeRobAPI)ReturnCodes.E_INV_PARAM };
				ExceptionHelp.GenerateException(this,
					"SaveDiagnosticsInfo",
					(ReturnCodeRobAPI)result,
					excludedValues,
					AdaptController.GetLastError(_clientId, result));
			}
		}

		/// <summary>
		/// Makes a backup of the controller system
		/// </summary>
		/// <param name="backupDir">Directory to make backup in.</param>
		public void Backup(string backupDir)
		{
			int res = 0;
			try
			{
				// backupDir is forwarded unchanged, and an exception from the adapter is wrapped
				// before the result check.
				res = AdaptController.Backup(_clientId, backupDir);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Backup", ex);
			}
			if (res < 0)
			{
                // These backup failure codes are listed as expected along with E_INV_PARAM; any
                // other negative result also throws with the controller's last error text, and is
                // traced as unexpected.
                ReturnCodeRobAPI[] excludedValues = { (ReturnCodeRobAPI)ReturnCodes.E_INV_PARAM, 
				                                     (ReturnCodeRobAPI)ReturnCodes.RAPID_MainTaskIDMissing_Backup,
				                                     (ReturnCodeRobAPI)ReturnCodes.RAPID_CmdExecution_Backup,
				                                     (ReturnCodeRobAPI)ReturnCodes.RAPID_OpenConfig_Backup,
				                                     (ReturnCodeRobAPI)ReturnCodes.RAPID_OpenModule_Backup,
				                                     (ReturnCodeRobAPI)ReturnCodes.RAPID_WriteConfig_Backup,
				                                     (ReturnCodeRobAPI)ReturnCodes.RAPID_SaveModule_Backup,
				                                     (ReturnCodeRobAPI)ReturnCodes.RAPID_InstFail_Backup};
				ExceptionHelp.GenerateException(this,
							"Backup",
                            (ReturnCodeRobAPI)res,
							excludedValues,
							AdaptController.GetLastError(_clientId, res));
			}
		}
	}
}
