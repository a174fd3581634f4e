using DRAVEVIO.Robotics.Dcl.Internal;
using DRAVEVIO.Robotics.Dcl.Rapid;


namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Controller helper class
	/// </summary>
	public partial class Controller : DclBase, System.IDisposable
	{
		#region Delegates
		/// <summary>
		/// This delegate informs of mastership issues
		/// </summary>
		public delegate void MastershipChangeHandler(object sender, MastershipArgs args);

		/// <summary>
		/// This delegate informs of mastership issues including user alias
		/// </summary>
		public delegate void MastershipPrivilegesHandler(object sender, MastershipPrivilegesArgs mp);

		/// <summary>
		/// This delegate informs of changes of the operating mode.
		/// </summary>
		public delegate void OperatingModeChangeHandler(object sender, OperatingModeTypeArgs mode);

		/// <summary>
		/// This delegate informs of changes of the safety mode.
		/// </summary>
		public delegate void SafetyModeChangeHandler(object sender, SafetyModeTypeArgs state);

		/// <summary>
		/// A delegate to inform clients of state change.
		/// </summary>
		public delegate void StateChangeHandler(object sender, StateTypeArgs state);

		/// <summary>
		/// A delegate to inform clients of energy state change.
		/// </summary>
		public delegate void EnergyStateChangeHandler(object sender, EnergyStateArgs state);

		/// <summary>
		/// A delegate to inform clients of speed change
		/// </summary>
		public delegate void SpeedChangeHandler(object sender, SpeedTypeArgs state);

		/// <summary>
		/// Advertise connection status events
		/// </summary>
		public delegate void ConnectionHandler(object sender, ConnectionArgs args);

		/// <summary>
		/// Event handler used to advertise backup status
		/// </summary>
		public delegate void BackupEventHandler(object sender, BackupEventArgs mode);

		/// <summary>
		/// Event handler used to adverise system diagnostics status
		/// </summary>
		public delegate void SystemDiagnosticsEventHandler(object sender, SystemDiagnosticsEventArgs mode);
		#endregion

		#region Enumerations
		/// <summary>
		/// Values are positional from 0, and this type is internal, so the order can be changed
		/// only together with every place inside the assembly that stores or compares them.
		/// </summary>
		internal enum Acknowledge
		{
			/// <summary>
			/// Auto mode
			/// </summary>
			Auto,
			/// <summary>
			/// ManualFullSpeed mode
			/// </summary>
			ManualFullSpeed,
			/// <summary>
			/// Collision detection
			/// </summary>
			CollisionDetect
		};

		/// <summary>
		/// Selects which version string is meant. System and Release keep their implicit values 0
		/// and 1.
		/// </summary>
		internal enum VersionInfo
		{
			/// <summary>
			/// System version
			/// </summary>
			System,
			/// <summary>
			/// Release version
			/// </summary>
			Release
		}

		/// <summary>
		/// Readability constants used in network event handler
		/// </summary>
		private enum NetEventStatus
		{
			CtrlAvailable = 1,
			CtrlUnavailable = 2,
			CtrlRemoved = 3
		}

		/// <summary>
		/// Implicit values run from 0 (CtrlNew) to 9 (CtrlReconnected), so CtrlLostRestart is 4,
		/// the raw reason that OnNet compares with; inserting or reordering members here changes
		/// that match.
		/// </summary>
		private enum NetEventReason
		{
			/// <summary>
			/// 0: a controller newly seen on the network.
			/// </summary>
			CtrlNew,
			CtrlUpdated,
			CtrlLostConnection,
			CtrlLostLAN,
			/// <summary>
			/// 4: the reason OnNet maps to ConnectionStatus.Restarting.
			/// </summary>
			CtrlLostRestart,
			CtrlLostPowerDown,
			CtrlLostSystemIdCollision,
			CtrlLostIPAddressCollision,
			CtrlRemovedSystemIdChanged,
			/// <summary>
			/// 9: the last value, so there are ten reasons in all.
			/// </summary>
			CtrlReconnected
		}

		/// <summary>
		/// Supported manual mode privileges 
		/// </summary>
		public enum ManualModePrivileges
		{
			/// <summary>
			/// Try to read mastership privilege
			/// </summary>
			None = 0,
			/// <summary>
			/// Try to request mastership privilege including modify privilege
			/// </summary>
			Modify = 1,
			/// <summary>
			/// Try to request mastership privilege including execution privilege
			/// </summary>
			Execute = 2,
			/// <summary>
			/// Rapid sets the mastership itself; no privilege is requested
			/// </summary>
			kRapidSetMastership
		}

		/// <summary>
		/// Supported operating modes.
		/// </summary>
		public enum OperatingModeType
		{
			/// <summary>
			/// Autonomous.
			/// </summary>
			Auto,
			/// <summary>
			/// Initialisation.
			/// </summary>
			Init,
			/// <summary>
			/// Manual mode with slow program execution.
			/// </summary>
			ManualReducedSpeed,
			/// <summary>
			/// Manual mode with fast program execution.
			/// </summary>
			ManualFullSpeed,
			/// <summary>
			/// Autonomous program execution through RAP or PC SDK.
			/// </summary>
			AutoChange,
			/// <summary>
			/// Manual mode with fast program execution through RAP.
			/// </summary>
			ManualFullSpeedChange,
			/// <summary>
			/// Unknown mode.
			/// </summary>
			Unknown
		};

		/// <summary>
		/// Supported operating mode lock states.
		/// </summary>
		public enum OperatingModeLockStateType
		{
			/// <summary>
			/// Unknown.
			/// </summary>
			Unknown = 1,
			/// <summary>
			/// Locked.
			/// </summary>
			Locked  = 2,
			/// <summary>
			/// UnLocked.
			/// </summary>
			UnLocked = 3,
			/// <summary>
			/// PermanentLock.
			/// </summary>
			PermanentLock = 4,
			/// <summary>
			/// PendingPermanentLock.
			/// </summary>
			PendingPermanentLock = 5
		};

		/// <summary>
		/// Supported restart types.
		/// </summary>
		public enum RestartModeType
		{
			/// <summary>
			/// WarmStart.
			/// </summary>
			WarmStart,
			/// <summary>
			/// ColdStart.
			/// </summary>
			ColdStart,
			/// <summary>
			/// PStart.
			/// </summary>
			PStart,
			/// <summary>
			/// IStart.
			/// </summary>
			IStart,
			/// <summary>
			/// XStart.
			/// </summary>
			XStart,
			/// <summary>
			/// SStart.
			/// </summary>
			SStart,
			/// <summary>
			/// BStart.
			/// </summary>
			BStart
		};

		/// <summary>
		/// Supported controller states.
		/// </summary>
		public enum StateType
		{
			/// <summary>
			/// Initialization.
			/// </summary>
			Init,
			/// <summary>
			/// Motors off.
			/// </summary>
			MotorsOff,
			/// <summary>
			/// Motors on.
			/// </summary>
			MotorsOn,
			/// <summary>
			/// Guard stop.
			/// </summary>
			GuardStop,
			/// <summary>
			/// Emergency Stop.
			/// </summary>
			EmergencyStop,
			/// <summary>
			/// Emergency Stop reset.
			/// </summary>
			EmergencyStopReset,
			/// <summary>
			/// System failure.
			/// </summary>
			SysFail,
			/// <summary>
			/// Unknown.
			/// </summary>
			Unknown
		};

		/// <summary>
		/// Restore Flag ignore combination.
		/// </summary>
		[System.FlagsAttribute()] 
		public enum RestoreIgnore
		{
			/// <summary>
			/// None.
			/// </summary>
			None		= 0,
			/// <summary>
			/// SystemID.
			/// </summary>
			SystemID	= 0x0001,
			/// <summary>
			/// TemplateID.
			/// </summary>
			TemplateID	= 0x0002,
			/// <summary>
			/// All.
			/// </summary>
			All			= 0xFFFF
		}

		/// <summary>
		/// Retore Flag Include combination.
		/// </summary>
		[System.FlagsAttribute()] 
		public enum RestoreInclude
		{
			/// <summary>
			/// Modules.
			/// </summary>
			Modules		= 0x0001,
			/// <summary>
			/// Cfg.
			/// </summary>
			Cfg			= 0x0002,
			/// <summary>
			/// All.
			/// </summary>
			All			= 0xFFFF
		}

		/// <summary>
		/// Restore Flag Include ControllerSettings combination.
		/// </summary>
		[System.FlagsAttribute()] 
		public enum RestoreIncludeControllerSettings
		{
			/// <summary>
			/// No controller Settings.
			/// </summary>
			None				= 0,
			/// <summary>
			/// ControllerSettings.
			/// </summary>
			ControllerSettings	= 0x0001
		}
		#endregion

		#region EventArgs class helpers
		/// <summary>
		/// Advertises mastership privilege issues
		/// </summary>
		public partial class MastershipPrivilegesArgs : DclEventArgs
		{
			/// <summary> 
			/// Returns Request type: Arbitration or Privileges
			/// </summary> 
			/// <value>true if Arbitration, false if privilege</value>
			/// 
			public bool RequestType { get { return _requestType; } }

			/// <summary> 
			/// Returns user alias.
			/// </summary> 
			/// <value>user alias</value>
			/// 
			public string UserAlias { get { return _userAlias; } }

			/// <summary> 
			/// Returns location.
			/// </summary> 
			/// <value>Location id</value>
			/// 
			public string Location { get { return _location; } }

			/// <summary> 
			/// Returns current application.
			/// </summary> 
			/// <value>Current application</value>
			/// 
			public string Appl { get { return _appl; } }

			/// <summary> 
			/// Returns userID.
			/// </summary> 
			/// <value>user id</value>
			/// 
			public int UserID { get { return _userID; } }

			/// <summary>
			/// An empty <see cref="MastershipPrivilegesArgs"/>
			/// </summary>
			static public readonly MastershipPrivilegesArgs Empty = new MastershipPrivilegesArgs(string.Empty, string.Empty, string.Empty, 0,  ManualModePrivileges.None, System.DateTime.Now);
		}

		/// <summary>
		/// Advertise connection status events
		/// </summary>
		public class ConnectionArgs : DclEventArgs
		{
			/// <summary>
			/// Set once in the constructor and exposed only through a getter, so the arguments
			/// cannot change after the event is raised.
			/// </summary>
			private ConnectionStatus _status;

			/// <summary>
			/// Create a connection status event
			/// </summary>
			/// <param name="status">Current connection status</param>
			/// <param name="time">Time when event happened</param>
			public ConnectionArgs(ConnectionStatus status, System.DateTime time)
				:
				base(time)
			{
				// The timestamp goes to the base class. Only the status is kept here.
				_status = status;
			}

			/// <summary> 
			/// Returns current connection status
			/// </summary> 
			/// <value>current connection status</value>
			/// 
			public ConnectionStatus Status { get { return _status; } }
		}

		/// <summary>
		/// Advertises safety mode changes.
		/// </summary>
		public class SafetyModeTypeArgs : DclEventArgs
		{
			/// <summary>
			/// Read-only after construction, like the other event argument types.
			/// </summary>
			private SafetyModeStatus _mode;

			/// <summary>
			/// Create a safety mode status event
			/// </summary>
			/// <param name="mode">Safety mode</param>
			/// <param name="time">Time when event happened</param>
			public SafetyModeTypeArgs(SafetyModeStatus mode, System.DateTime time)
				:
				base(time)
			{
				_mode = mode;
			}

			/// <summary> 
			/// Returns current safety mode
			/// </summary> 
			/// <value>current safety mode</value>
			/// 
			public SafetyModeStatus SafetyMode { get { return _mode; } }
		}

		/// <summary>
		/// Advertises operating mode lock state changes.
		/// </summary>
		public class OperatingModeLockStateTypeArgs : DclEventArgs
		{
			/// <summary>
			/// Holds OperatingModeLockStateType, whose values start at 1. A default-initialised
			/// enum of 0 would therefore match no named member.
			/// </summary>
			private OperatingModeLockStateType _state;

			/// <summary>
			/// Create an operating mode lock state event.
			/// </summary>
			/// <param name="state">State of operating mode lock</param>
			/// <param name="time">Time when event happened</param>
			public OperatingModeLockStateTypeArgs(OperatingModeLockStateType state, System.DateTime time)
				:
				base(time)
			{
				_state = state;
			}

			/// <summary> 
			/// Returns current operating mode lock state
			/// </summary> 
			/// <value>current lock state</value>
			/// 
			public OperatingModeLockStateType OperatingModeLockState { get { return _state; } }
		}

		/// <summary>
		/// Advertises operating mode changes.
		/// </summary>
		public class OperatingModeTypeArgs : DclEventArgs
		{
			/// <summary>
			/// All three fields are fixed at construction.
			/// </summary>
			private OperatingModeType _mode;
			/// <summary>
			/// The array reference is stored as passed. Whatever the caller later writes into it
			/// shows through AutoConditions, and a null passed in is returned as null.
			/// </summary>
			private AutoCondition[] _autocondition;
			private ExecutionCycle _executionCycle;
			/// <summary>
			/// Create an operating mode event
			/// </summary>
			/// <param name="mode">Current operating mode</param>
			/// <param name="autoconditions">Current auto conditions</param>
			/// <param name="executionCycle">Execution cycle</param>
			/// <param name="time">Time when event happened</param>
			public OperatingModeTypeArgs(OperatingModeType mode, AutoCondition[] autoconditions, ExecutionCycle executionCycle, System.DateTime time)
				:
				base(time)
			{
				// No validation: Unknown or any cast integer is accepted as given.
				_mode = mode;
				_autocondition = autoconditions;
				_executionCycle = executionCycle;
			}

			/// <summary> 
			/// Returns current auto conditions
			/// </summary> 
			/// <value>current autoconditions</value>
			/// 
			public AutoCondition[] AutoConditions { get { return _autocondition; } }

			/// <summary> 
			/// Returns current operating mode
			/// </summary> 
			/// <value>current operating mode</value>
			/// 
			public OperatingModeType OperatingMode { get { return _mode; } }

			/// <summary> 
			/// Returns current execution cycle
			/// </summary> 
			/// <value>current execution cycle</value>
			/// 
			public ExecutionCycle ExecutionCycle { get { return _executionCycle; } }
		}

		/// <summary>
		/// Advertises controller state changes.
		/// </summary>
		public class StateTypeArgs : DclEventArgs
		{
			/// <summary>
			/// Read-only after construction.
			/// </summary>
			private StateType _state;
			/// <summary>
			/// Create a state event
			/// </summary>
			/// <param name="state">Current state</param>
			/// <param name="time">Time when event happened</param>
			public StateTypeArgs(StateType state, System.DateTime time)
				:
				base(time)
			{
				_state = state;
			}

			/// <summary> 
			/// Returns current controller state
			/// </summary> 
			/// <value>current controller state</value>
			/// 
			public StateType State { get { return _state; } }
		}

		/// <summary>
		/// Advertise energy state changes
		/// </summary>
		public class EnergyStateArgs : DclEventArgs
		{
			/// <summary>
			/// Read-only after construction.
			/// </summary>
			private SystemEnergyState _state;

			/// <summary>
			/// Create an energy state event
			/// </summary>
			/// <param name="state">Current energy state</param>
			/// <param name="time">Time when event happened</param>
			public EnergyStateArgs(SystemEnergyState state, System.DateTime time)
				:
				base(time)
			{
				_state = state;
			}

			/// <summary> 
			/// Returns current energy state
			/// </summary> 
			/// <value>current energy state</value>
			/// 
			public SystemEnergyState State { get { return _state; } }
		}

		/// <summary>
		/// Use this class if you subscribe on SpeedRatioChange.
		/// </summary>
		public class SpeedTypeArgs : DclEventArgs
		{
			/// <summary>
			/// The average speed ratio in whole percent. For example, 100 means full programmed
			/// speed and 50 means half.
			/// </summary>
			private int _ratio;
		
			/// <summary>
			/// Internal, so only this assembly raises speed events. The ratio is stored without
			/// range checks.
			/// </summary>
			internal SpeedTypeArgs(int ratio, System.DateTime time)
				: base(time)
			{
				// Stored as given. Clamping, if any, happens before this point.
				_ratio = ratio;
			}

			/// <summary>
			/// Retrieves an average current speed ratio of all motion tasks. Units 1%.
			/// </summary>
			public int SpeedRatio
			{
				get { return _ratio; }
			}
		}

		/// <summary>
		/// Advertises mastership issues.
		/// </summary>
		public class MastershipArgs : DclEventArgs
		{
			/// <summary>
			/// Read-only after construction.
			/// </summary>
			private MastershipStatus _masterStatus;
			private int _userID;
			private MastershipResource _resource;

			/// <summary>
			/// Unlike the other argument types, this constructor passes no time to the base class,
			/// so the base decides what timestamp it carries.
			/// </summary>
			internal MastershipArgs(MastershipStatus mStatus, int userID, MastershipResource res)
			{
				_masterStatus = mStatus;
				_userID = userID;
				_resource = res;
			}

			/// <summary> 
			/// Returns current mastership status
			/// </summary> 
			/// <value>current mastership status</value>
			/// 
			public MastershipStatus MasterStatus { get { return _masterStatus; } }

			/// <summary> 
			/// Returns user id in current mastership status
			/// </summary> 
			/// <value>current user id in mastership status</value>
			/// 
			public int UserID { get { return _userID; } }

			/// <summary> 
			/// Returns current mastership resource type
			/// </summary> 
			/// <value>current mastership resource</value>
			/// 
			public MastershipResource Resource { get { return _resource; } }
		}

		/// <summary>
		/// Advertises backup events.
		/// </summary>
		public class BackupEventArgs : DclEventArgs
		{
			/// <summary>
			/// An untyped payload. Subscribers must know the concrete type for each backup request
			/// before they cast it.
			/// </summary>
			private object _info;
			/// <summary>
			/// Ties a completion event to the non-blocking call that started it. A caller matches
			/// SeqNo against the number that call returned.
			/// </summary>
			private int _seqNo;
			private bool _ok;
			/// <summary>
			/// Create a backup event
			/// </summary>
			/// <param name="ok">Whether request succeeded or not</param>
			/// <param name="info">Backup information</param>
			/// <param name="seqNo">Internal sequence number for non-blocking methods</param>
			/// <param name="time">Time when event happened</param>
			public BackupEventArgs(bool ok, object info, int seqNo, System.DateTime time)
				: base(time)
			{
				// A failed request may still carry information, so check Succeeded before using
				// Information.
				_info = info;
				_seqNo = seqNo;
				_ok = ok;
			}

			/// <summary> 
			/// True if event type was Success, False if Failure
			/// </summary> 
			/// <value>Whether request succeeded or not </value>
			public bool Succeeded { get { return _ok; } }

			/// <summary> 
			/// Returns related information
			/// </summary> 
			/// <value>Information corresponding to the event</value>
			public object Information { get { return _info; } }

			/// <summary> 
			/// Return the internal sequence number 
			/// </summary> 
			/// <value>Internal sequence number for non-blocking methods</value>
			public int SeqNo { get { return _seqNo; } }
		}


		/// <summary>
		/// Provides information about the arguments of the SystemDiagnosticsEventHandler
		/// </summary>
		public class SystemDiagnosticsEventArgs : DclEventArgs
		{
			/// <summary>
			/// Holds the raw return code that caused the diagnostics event.
			/// </summary>
			private ReturnCodeRobAPI _status;

			/// <summary>
			/// Retrieves the type of the event occurance
			/// </summary>
			public ReturnCodeRobAPI Status
			{
				get { return _status; }
			}

			/// <summary>
			/// Default constructor
			/// </summary>
			public SystemDiagnosticsEventArgs(System.DateTime time, ReturnCodeRobAPI status): 
				base(time)
			{
				// The argument order is time first, then status, which is the reverse of the other
				// event argument constructors.
				_status = status;
			}
		}
		#endregion
	}
}
