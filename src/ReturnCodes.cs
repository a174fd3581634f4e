namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// The controller's return codes; every failure is negative.
	/// </summary>
	public enum ReturnCodeRobAPI
	{
		/// <summary>
		/// A parameter is missing or not valid.
		/// </summary>
		INVALID_PARAMETERS = -1001,
		/// <summary>
		/// The controller ran out of memory.
		/// </summary>
		OUT_OF_MEMORY = -1002,
		/// <summary>
		/// The client may not do this.
		/// </summary>
		ACCESS_DENIED = -1003,
		/// <summary>
		/// The logged-on user lacks the grant for this.
		/// </summary>
		NO_PERMISSION = -1004,
		/// <summary>
		/// The user is not known to the controller.
		/// </summary>
		UNKNOWN_USER = -1010,
		/// <summary>
		/// The password does not fit the user.
		/// </summary>
		INVALID_PASSWORD = -1011,
		/// <summary>
		/// A user is already logged on for this client.
		/// </summary>
		ALREADY_LOGGED_ON = -1012,
		/// <summary>
		/// No user is logged on for this client.
		/// </summary>
		NOT_LOGGED_ON = -1013,
		/// <summary>
		/// The user authorization system is not running.
		/// </summary>
		UAS_NOT_RUNNING = -1014,
		/// <summary>
		/// Remote access is not enabled.
		/// </summary>
		REMOTE_NOT_ENABLED = -1015,
		/// <summary>
		/// The client does not hold the mastership this needs.
		/// </summary>
		NO_MASTERSHIP = -1020,
		/// <summary>
		/// No client holds the mastership.
		/// </summary>
		RC_NO_MASTERSHIP = -1021,
		/// <summary>
		/// The client is not the master of the resource.
		/// </summary>
		NOT_MASTER = -1022,
		/// <summary>
		/// The client already holds the mastership.
		/// </summary>
		ALREADY_HAVE_MASTERSHIP = -1023,
		/// <summary>
		/// Another client holds the mastership.
		/// </summary>
		MASTERSHIP_RESOURCE_ALREADY_CONTROLLED = -1024,
		/// <summary>
		/// The client holds another resource that excludes this one.
		/// </summary>
		ALREADY_HAVE_ANOTHER_RESOURCE_MASTERSHIP = -1025,
		/// <summary>
		/// A path-move master exists.
		/// </summary>
		PATHMOVE_MASTER_EXIST = -1026,
		/// <summary>
		/// The controller is not in a manual mode.
		/// </summary>
		NOT_IN_MANUAL_MODE = -1030,
		/// <summary>
		/// The controller is not in auto mode.
		/// </summary>
		NOT_IN_AUTO_MODE = -1031,
		/// <summary>
		/// The motors are on.
		/// </summary>
		MOTORS_ON_STATE = -1032,
		/// <summary>
		/// A program is running.
		/// </summary>
		PROGRAM_EXECUTING = -1033,
		/// <summary>
		/// The system is starting.
		/// </summary>
		NOT_ALLOWED_WHILE_SYSTEM_STARTING = -1034,
		/// <summary>
		/// The value cannot be set on a virtual controller.
		/// </summary>
		SET_NOT_POSSIBLE_IN_VC = -1035,
		/// <summary>
		/// The restart mode is not known.
		/// </summary>
		INVALID_RESTART_MODE = -1040,
		/// <summary>
		/// The restart failed.
		/// </summary>
		RESTART_FAILED = -1041,
		/// <summary>
		/// The module is not valid.
		/// </summary>
		INVALID_MODULE = -1042,
		/// <summary>
		/// The option is not known.
		/// </summary>
		UNKNOWN_OPTION = -1043,
		/// <summary>
		/// The call is not supported.
		/// </summary>
		DCLCONT_NOTSUPPORTED = -1044,
		/// <summary>
		/// No system is loaded.
		/// </summary>
		NO_SYSTEM_LOADED = -1050,
		/// <summary>
		/// No installed system has this name.
		/// </summary>
		UNKNOWN_SYSTEM_NAME = -1051,
		/// <summary>
		/// The backup belongs to another system.
		/// </summary>
		INVALID_SYSTEM_NAME = -1052,
		/// <summary>
		/// No system is selected.
		/// </summary>
		SYSTEM_UNSELECTED = -1053,
		/// <summary>
		/// The system is faulty.
		/// </summary>
		SYSTEM_FAULTY = -1054,
		/// <summary>
		/// The installation id is not known.
		/// </summary>
		UNKNOWN_INSTALL_ID = -1055,
		/// <summary>
		/// The folder holds no valid backup.
		/// </summary>
		BACKUP_FILES_NOT_VALID = -1060,
		/// <summary>
		/// The folder holds no backup files.
		/// </summary>
		NO_BACKUP_FILES = -1061,
		/// <summary>
		/// The backup service is busy or not available.
		/// </summary>
		BACKUP_SERVICE_NOT_AVAILABLE = -1062,
		/// <summary>
		/// More than one backup was found.
		/// </summary>
		MULTIPLE_FILES_FOUND = -1063,
		/// <summary>
		/// The backup has another IO system.
		/// </summary>
		NOT_SAME_IO_SYSTEM = -1064,
		/// <summary>
		/// The controller is in virtual state.
		/// </summary>
		IN_VIRTUAL_STATE = -1065,
		/// <summary>
		/// The controller is in partial virtual state.
		/// </summary>
		IN_PARTIAL_VIRTUAL_STATE = -1066,
		/// <summary>
		/// The controller is in factory state.
		/// </summary>
		IN_FACTORY_STATE = -1067,
		/// <summary>
		/// No speech quality network card.
		/// </summary>
		NO_SPEECH_QUALITY_NIC = -1070,
		/// <summary>
		/// No other quality network card.
		/// </summary>
		NO_OTHER_QUALITY_NIC = -1071,
		/// <summary>
		/// No nominal quality network card.
		/// </summary>
		NO_NOMINAL_QUALITY_NIC = -1072,
		/// <summary>
		/// The connection to the controller is lost.
		/// </summary>
		AdaptDead = -1080,
		/// <summary>
		/// The adapter lost the controller internally.
		/// </summary>
		AdaptDeadInternal = -1081
	}

	/// <summary>
	/// Return codes of the RAPID and parameter checks, cast to ReturnCodeRobAPI by the callers.
	/// </summary>
	public enum ReturnCodes
	{
		/// <summary>
		/// A parameter is missing or not valid.
		/// </summary>
		E_INV_PARAM = -1001,
		/// <summary>
		/// The value is outside the safe range.
		/// </summary>
		RAPID_OUTSIDE_SAFERANGE = -1100,
		/// <summary>
		/// The value is under external control.
		/// </summary>
		RAPID_UNDER_EXTERNAL_CONTROL = -1101,
		/// <summary>
		/// The externally controlled value is outside its range.
		/// </summary>
		RAPID_EXTERNAL_CONTROL_VALUE_OUTSIDE_RANGE = -1102,
		/// <summary>
		/// The backup found no main task.
		/// </summary>
		RAPID_MainTaskIDMissing_Backup = -1110,
		/// <summary>
		/// The backup command failed.
		/// </summary>
		RAPID_CmdExecution_Backup = -1111,
		/// <summary>
		/// The backup could not open the configuration.
		/// </summary>
		RAPID_OpenConfig_Backup = -1112,
		/// <summary>
		/// The backup could not open a module.
		/// </summary>
		RAPID_OpenModule_Backup = -1113,
		/// <summary>
		/// The backup could not write the configuration.
		/// </summary>
		RAPID_WriteConfig_Backup = -1114,
		/// <summary>
		/// The backup could not save a module.
		/// </summary>
		RAPID_SaveModule_Backup = -1115,
		/// <summary>
		/// The backup could not be installed.
		/// </summary>
		RAPID_InstFail_Backup = -1116
	}

	/// <summary>
	/// The library's own result codes.
	/// </summary>
	public enum DclReturnCode
	{
		/// <summary>
		/// Success.
		/// </summary>
		Ok = 0,
		/// <summary>
		/// The call failed.
		/// </summary>
		Failed = -1
	}
}
