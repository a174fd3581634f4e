/*
 * Wraps controller operations as methods and properties of the partial Controller class: restoring
 * from a backup, acknowledging mode changes, reading safety-supervision status, managing
 * mastership, and reading or setting network, time, language, path, name and ID values. Most
 * members call an AdaptController function with the session's _clientId and treat a negative
 * integer return as failure. They copy any native Unicode strings into managed strings and release
 * them with AdaptController.FreeString. Failures go to ExceptionHelp.GenerateException with the
 * code, a list of codes expected for that operation, and GetLastError text. A few codes are turned
 * back into success per method, and two members talk to _cServer with command strings instead.
 */
namespace DRAVEVIO.Robotics.Dcl
{
	using System;
	using System.IO;
	using System.Runtime.InteropServices;

	using DRAVEVIO.Robotics;
	using DRAVEVIO.Robotics.Dcl.Internal;
	using DRAVEVIO.Robotics.Dcl.Rapid;

	public partial class Controller : DclBase, IDisposable
	{
		#region Robot commands

		/// <summary>
		/// Restores from the backup directory at dirPath through the native layer, passing the
		/// include and ignore flags as uint values and tempBackupDelete unchanged. On failure the
		/// exception message is built from the native error text, when that is read, followed by
		/// the GetLastError text.
		/// </summary>
		public void Restore(string dirPath, RestoreInclude include, RestoreIgnore ignore, bool tempBackupDelete)
		{
			// Starting at zero means that if the native call itself throws, retval holds no
			// failure code for the check below.
			int retval = 0;
			string message = "";

			try
			{
				IntPtr errmessagePtr;

				// errmessagePtr is only converted and freed inside the platform branch below, so
				// on other hosts its text never reaches the message.
				retval = AdaptController.Restore(_clientId, dirPath, (uint)include, (uint)ignore, out errmessagePtr, tempBackupDelete);

				// For example, on a desktop host with a real controller, NO_BACKUP_FILES is reset
				// to 0 and the method returns normally. Any other negative code there leaves
				// message empty and goes on to the check below.
				if (retval < 0)
				{
					/* Only get the error message string on WinCE or in Virtual Controller
					 * state. Otherwise a missing set of backup files is ignored.
					 */
					if ((Environment.OSVersion.Platform == PlatformID.WinCE) || (DclBase.ControllerType == ControllerType.VC))
					{
						message = Marshal.PtrToStringUni(errmessagePtr);
						AdaptController.FreeString(errmessagePtr);
					}
					else if (retval == (int)ReturnCodeRobAPI.NO_BACKUP_FILES)
					{
						// No backup files found, do not throw an exception
						retval = 0;
					}
				}
			}
			catch (System.Exception ex)
			{
				// Exceptions raised by the native call are routed through ExceptionHelp under the
				// operation name "Restore" instead of propagating raw.
				ExceptionHelp.GenerateException(this, "Restore", ex);				
			}
			
			// Any native error text comes first in the message, and the GetLastError text for the
			// same code is appended after it.
			if (retval < 0)
			{
				message += AdaptController.GetLastError(_clientId, retval);

				// The expected codes are passed alongside the actual code and the combined
				// message; this list is specific to Restore and differs from the CheckRestore
				// list.
				ExceptionHelp.GenerateException(this, "Restore", (ReturnCodeRobAPI)retval, new ReturnCodeRobAPI[]
					{
						ReturnCodeRobAPI.INVALID_PARAMETERS,
						ReturnCodeRobAPI.PROGRAM_EXECUTING,
						ReturnCodeRobAPI.NOT_IN_MANUAL_MODE,
						ReturnCodeRobAPI.NOT_IN_AUTO_MODE,
						ReturnCodeRobAPI.MOTORS_ON_STATE,
						ReturnCodeRobAPI.BACKUP_FILES_NOT_VALID,
						ReturnCodeRobAPI.IN_VIRTUAL_STATE,
						ReturnCodeRobAPI.IN_PARTIAL_VIRTUAL_STATE,
						ReturnCodeRobAPI.IN_FACTORY_STATE,
						ReturnCodeRobAPI.BACKUP_SERVICE_NOT_AVAILABLE,
						ReturnCodeRobAPI.INVALID_SYSTEM_NAME,
						ReturnCodeRobAPI.NOT_SAME_IO_SYSTEM
					}, message);
			}
		}
		
		/// <summary>
		/// Runs the native CheckRestore against dirPath with the same include and ignore flags as
		/// Restore. Unlike Restore, it reads the native error text on every host whenever the call
		/// fails, and it forgives no code.
		/// </summary>
		public void CheckRestore(string dirPath, RestoreInclude include, RestoreIgnore ignore)
		{
			string message = "";
			int retval = 0;
			
			try
			{
				IntPtr errmessagePtr;
				retval = AdaptController.CheckRestore(_clientId, dirPath, (uint)include, (uint)ignore, out errmessagePtr);
				// errmessagePtr is only read on failure, and it is freed right after its text is
				// copied.
				if (retval < 0)
				{
					message = Marshal.PtrToStringUni(errmessagePtr);
					AdaptController.FreeString(errmessagePtr);
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CheckRestore", ex);				
			}

			if (retval < 0)
			{
				message += AdaptController.GetLastError(_clientId, retval);

				// This list is shorter than the one in Restore: mode, motor, program and
				// I/O-system codes are not listed here.
				ExceptionHelp.GenerateException(this, "CheckRestore", (ReturnCodeRobAPI)retval, new ReturnCodeRobAPI[]
					{
						ReturnCodeRobAPI.INVALID_PARAMETERS,
						ReturnCodeRobAPI.BACKUP_FILES_NOT_VALID,
						ReturnCodeRobAPI.IN_VIRTUAL_STATE,
						ReturnCodeRobAPI.IN_PARTIAL_VIRTUAL_STATE,
						ReturnCodeRobAPI.IN_FACTORY_STATE,
						ReturnCodeRobAPI.BACKUP_SERVICE_NOT_AVAILABLE,
						ReturnCodeRobAPI.INVALID_SYSTEM_NAME
					}, message);
			}
		}
		
		/// <summary>
		/// Sends the restore or check as a text command through _cServer.Set to base.Url rather
		/// than through AdaptController. isCheckOnly chooses the command name, and the same
		/// argument string serves both commands.
		/// </summary>
		public void Restore(bool isCheckOnly, string dirPath, RestoreInclude include, RestoreIncludeControllerSettings controllerSettings, RestoreIgnore ignore, bool tempBackupDelete)
		{
			string message = "";
			string argStr = string.Empty;
			string response = string.Empty;
			string cmdName = string.Empty;
			int retval = 0;

			try
			{
				cmdName = isCheckOnly?"CheckRestore":"Restore";

				// For example, dirPath C:\bk, include 3, ignore 0, tempBackupDelete true and
				// controllerSettings 1 give -Path "C:\bk" -Include 3 -Ignore 0 -DeleteDir 1
				// -IncludeCtrlSettings 1. The quotes keep a path with spaces as one argument, and
				// Convert.ToInt16 turns the bool into 0 or 1.
				argStr = string.Format("-Path \"{0}\" -Include {1} -Ignore {2} -DeleteDir {3} -IncludeCtrlSettings {4}",
					dirPath, (int)include, (int)ignore, Convert.ToInt16(tempBackupDelete), (int)controllerSettings);
				
				_cServer.Set(base.Url, cmdName, argStr, out response);
			}
			catch (GeneralException ex)
			{
				// Failures from _cServer arrive only as exceptions, so the HResult of a
				// GeneralException becomes retval. It is stored before HandleException runs, so
				// the code is still there for the check below if that call returns.
				retval = ex.HResult;
				ExceptionHelp.HandleException(this, "Restore", ex);				
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Restore", ex);									
			}
			
			if (retval < 0)
			{
				// message is still empty on this path, so the exception text comes only from
				// GetLastError for the HResult code.
				message += AdaptController.GetLastError(_clientId, retval);

				ExceptionHelp.GenerateException(this, "Restore", (ReturnCodeRobAPI)retval, new ReturnCodeRobAPI[]
					{
						ReturnCodeRobAPI.NO_MASTERSHIP,
						ReturnCodeRobAPI.MULTIPLE_FILES_FOUND,
						ReturnCodeRobAPI.NOT_IN_MANUAL_MODE,
						ReturnCodeRobAPI.NOT_IN_AUTO_MODE,
						ReturnCodeRobAPI.INVALID_PARAMETERS,
						ReturnCodeRobAPI.MOTORS_ON_STATE,
						ReturnCodeRobAPI.BACKUP_FILES_NOT_VALID,
						ReturnCodeRobAPI.IN_VIRTUAL_STATE,
						ReturnCodeRobAPI.IN_PARTIAL_VIRTUAL_STATE,
						ReturnCodeRobAPI.IN_FACTORY_STATE,
						ReturnCodeRobAPI.BACKUP_SERVICE_NOT_AVAILABLE,
						ReturnCodeRobAPI.INVALID_SYSTEM_NAME
					}, message);
			}
		}
		
		#endregion

		#region Robot & T50 commands

		/// <summary>
		/// Acknowledges a change to automatic mode through the shared native Acknowledge call,
		/// selected by Acknowledge.Auto. Failures raise an exception with GetLastError text.
		/// </summary>
		public void AcknowledgeAutoChange()
		{
			int retval = 0;

			try
			{
				retval = AdaptController.Acknowledge(_clientId, Acknowledge.Auto);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "AcknowledgeAutoChange", ex);				
			}
			
			if (retval < 0)
			{
				ExceptionHelp.GenerateException(this, "AcknowledgeAutoChange", (ReturnCodeRobAPI)retval, new ReturnCodeRobAPI[]
					{
						ReturnCodeRobAPI.INVALID_PARAMETERS,
						ReturnCodeRobAPI.NOT_IN_MANUAL_MODE,
						ReturnCodeRobAPI.NOT_IN_AUTO_MODE,
						ReturnCodeRobAPI.NO_MASTERSHIP
					}, AdaptController.GetLastError(_clientId, retval));
			}
		}

		/// <summary>
		/// Same pattern as AcknowledgeAutoChange, but it sends Acknowledge.ManualFullSpeed to
		/// confirm a change to manual full speed.
		/// </summary>
		public void AcknowledgeManualFullSpeedChange()
		{
			int retval = 0;

			try
			{
				retval = AdaptController.Acknowledge(_clientId, Acknowledge.ManualFullSpeed);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "AcknowledgeManualFullSpeedChange", ex);				
			}
			
			if (retval < 0)
			{
				ExceptionHelp.GenerateException(this, "AcknowledgeManualFullSpeedChange", (ReturnCodeRobAPI)retval, new ReturnCodeRobAPI[]
					{
						ReturnCodeRobAPI.INVALID_PARAMETERS,
						ReturnCodeRobAPI.NOT_IN_MANUAL_MODE,
						ReturnCodeRobAPI.NOT_IN_AUTO_MODE,
						ReturnCodeRobAPI.NO_MASTERSHIP
					}, AdaptController.GetLastError(_clientId, retval));
			}
		}
		#endregion

		#region Safety supervision status

		/// <summary>
		/// Copies length doubles from unmanaged memory into a new managed array. A zero pointer
		/// yields null, and a length of 0 yields an empty array.
		/// </summary>
		private double[] GetManagedDoubleArrayCopy(IntPtr ptr, int length)
		{
			if (ptr != IntPtr.Zero)
			{
				double[] managedArray = new double[length];
				Marshal.Copy(ptr, managedArray, 0, length);
				return managedArray;
			}
			else
				return null;
		}

		/// <summary>
		/// Reads length 32-bit integers from the buffer, then maps each one to a bool, where zero
		/// is false and any other value is true. For example, 0, 1, 5 becomes false, true, true. A
		/// zero pointer yields null.
		/// </summary>
		private bool[] GetManagedBoolArrayCopy(IntPtr ptr, int length)
		{
			if (ptr != IntPtr.Zero)
			{
				int[] tempArray = new Int32[length];
				Marshal.Copy(ptr, tempArray, 0, length);
				bool[] managedArray = new bool[length];
				for (int i = 0; i < length; i++)
					managedArray[i] = Convert.ToBoolean(tempArray[i]);
				return managedArray;
			}
			else
				return null;
		}

		/// <summary>
		/// Allocates thirteen unmanaged buffers of 32 elements each and passes each one with its
		/// capacity and a count the native call can change. On success it builds a
		/// SupervisionStatus from the filled buffers, and the finally block releases every buffer.
		/// Unlike most members here, a negative native code raises no exception: it is returned to
		/// the caller, and status is left as passed in. driveModuleId is one-based for callers, so
		/// module 1 is sent as 0.
		/// </summary>
		public int GetSafetySupervisionStatus(short driveModuleId, bool getLastViolation, ref SupervisionStatus status)
		{
			// Every pointer starts at IntPtr.Zero so that, if an allocation throws partway, the
			// finally block frees only the buffers that were actually allocated.
			IntPtr upperArmInViolationStatusPtr = IntPtr.Zero;
			IntPtr toolPositionViolationStatusPtr = IntPtr.Zero;
			IntPtr toolPositionActiveStatusPtr = IntPtr.Zero;
			IntPtr toolSpeedViolationStatusPtr = IntPtr.Zero;
			IntPtr toolSpeedActiveStatusPtr = IntPtr.Zero;
			IntPtr axisRangeViolationStatusPtr = IntPtr.Zero;
			IntPtr axisRangeActiveStatusPtr = IntPtr.Zero;
			IntPtr violatingSsvIdPtr = IntPtr.Zero;
			IntPtr axesPositionsPtr = IntPtr.Zero;
			IntPtr axesSpeedsPtr = IntPtr.Zero;
			IntPtr tcpPtr = IntPtr.Zero;
			IntPtr flangePositionPtr = IntPtr.Zero;
			IntPtr flangeOrientationPtr = IntPtr.Zero;

			// Starting at -1 means the caller sees a failure code if anything throws before the
			// native call returns and the exception helper does not throw.
			int retVal = -1;

			try
			{
				int violationNumber = 0;
				bool isSynchronized = false;
				short toolId = 0;
				RobScorchViolationType lastViolationType = RobScorchViolationType.RobScorchViolationTypeUndefined;
				int lastViolatedSupervisionId = 0;
				// Each count starts as the buffer capacity of 32 elements. The same variable goes
				// to the native call twice: by value as the capacity, and by ref to receive the
				// number of valid elements.
				int violatingSsvIdCount = 32;
				int axesPositionsCount = 32;
				int axesSpeedsCount = 32;
				int tcpCount = 32;
				int flangePositionCount = 32;
				int flangeOrientationCount = 32;
				int upperArmInViolationStatusCount = 32;
				int toolPositionViolationStatusCount = 32;
				int toolPositionActiveStatusCount = 32;
				int toolSpeedViolationStatusCount = 32;
				int toolSpeedActiveStatusCount = 32;
				int axisRangeViolationStatusCount = 32;
				int axisRangeActiveStatusCount = 32;
				
				// Each buffer size is element size times 32: 4 × 32 = 128 bytes for Int32 buffers
				// and 8 × 32 = 256 bytes for double buffers.
				violatingSsvIdPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)) * violatingSsvIdCount);		
				axesPositionsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(double)) * axesPositionsCount);		
				axesSpeedsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(double)) * axesSpeedsCount);		
				tcpPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(double)) * tcpCount);		
				flangePositionPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(double)) * flangePositionCount);		
				flangeOrientationPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(double)) * flangeOrientationCount);		
				upperArmInViolationStatusPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)) * upperArmInViolationStatusCount);		
				toolPositionViolationStatusPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)) * toolPositionViolationStatusCount);		
				toolPositionActiveStatusPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)) * toolPositionActiveStatusCount);		
				toolSpeedViolationStatusPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)) * toolSpeedViolationStatusCount);		
				toolSpeedActiveStatusPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)) * toolSpeedActiveStatusCount);		
				axisRangeViolationStatusPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)) * axisRangeViolationStatusCount);		
				axisRangeActiveStatusPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)) * axisRangeActiveStatusCount);
				
				// The arguments follow a fixed pattern of capacity, ref count and ref pointer for
				// each array, so an added array needs all three in the same position.
				// driveModuleId is sent shifted by value and also passed by ref to receive the
				// module id.
				retVal = AdaptController.GetSafetySupervisionStatus(
					_clientId, (short)(driveModuleId - 1), getLastViolation, axesPositionsCount, ref axesPositionsCount, ref axesPositionsPtr,
					axesSpeedsCount, ref axesSpeedsCount, ref axesSpeedsPtr, tcpCount, ref tcpCount,
					ref tcpPtr, flangePositionCount, ref flangePositionCount, ref flangePositionPtr, flangeOrientationCount,
					ref flangeOrientationCount, ref flangeOrientationPtr,
					ref violationNumber, ref lastViolationType, ref lastViolatedSupervisionId,
					ref isSynchronized, ref toolId, ref driveModuleId, violatingSsvIdCount, ref violatingSsvIdCount, ref violatingSsvIdPtr,
					upperArmInViolationStatusCount, ref upperArmInViolationStatusCount, ref upperArmInViolationStatusPtr,
					toolPositionViolationStatusCount, ref toolPositionViolationStatusCount, ref toolPositionViolationStatusPtr, toolPositionActiveStatusCount,
					ref toolPositionActiveStatusCount, ref toolPositionActiveStatusPtr, toolSpeedViolationStatusCount, ref toolSpeedViolationStatusCount,
					ref toolSpeedViolationStatusPtr, toolSpeedActiveStatusCount, ref toolSpeedActiveStatusCount, ref toolSpeedActiveStatusPtr, axisRangeViolationStatusCount,
					ref axisRangeViolationStatusCount, ref axisRangeViolationStatusPtr, axisRangeActiveStatusCount, ref axisRangeActiveStatusCount,
					ref axisRangeActiveStatusPtr);

				// On a negative return nothing is copied, and status keeps its incoming value.
				if (retVal >= 0)
				{
					// The drive module id and tool id come back zero-based and are shifted to
					// one-based, so module 0 is reported as 1. Each array is copied with the count
					// the native call returned, not the 32-element capacity.
					status = new SupervisionStatus(
						(short)(driveModuleId + 1),
						isSynchronized,
						violationNumber,
						(short)(toolId + 1),
						GetManagedBoolArrayCopy(upperArmInViolationStatusPtr, upperArmInViolationStatusCount),
						GetManagedBoolArrayCopy(toolPositionViolationStatusPtr, toolPositionViolationStatusCount),
						GetManagedBoolArrayCopy(toolPositionActiveStatusPtr, toolPositionActiveStatusCount),
						GetManagedBoolArrayCopy(toolSpeedViolationStatusPtr, toolSpeedViolationStatusCount),
						GetManagedBoolArrayCopy(toolSpeedActiveStatusPtr, toolSpeedActiveStatusCount),
						GetManagedBoolArrayCopy(axisRangeViolationStatusPtr, axisRangeViolationStatusCount),
						GetManagedBoolArrayCopy(axisRangeActiveStatusPtr, axisRangeActiveStatusCount),
						lastViolationType,
						lastViolatedSupervisionId,
						GetManagedBoolArrayCopy(violatingSsvIdPtr, violatingSsvIdCount),
						GetManagedDoubleArrayCopy(axesPositionsPtr, axesPositionsCount),
						GetManagedDoubleArrayCopy(axesSpeedsPtr, axesSpeedsCount),
						GetManagedDoubleArrayCopy(tcpPtr, tcpCount),
						GetManagedDoubleArrayCopy(flangePositionPtr, flangePositionCount),
						GetManagedDoubleArrayCopy(flangeOrientationPtr, flangeOrientationCount));
				}
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "GetLastSafetyViolation", ex);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetLastSafetyViolation", ex);
			}
			finally
			{
				// Frees each buffer at most once, using whatever value its variable holds after
				// the call. The zero checks cover buffers never allocated because an earlier step
				// threw.
				if (axesSpeedsPtr != IntPtr.Zero)
					Marshal.FreeHGlobal(axesSpeedsPtr);
				if (violatingSsvIdPtr != IntPtr.Zero)
					Marshal.FreeHGlobal(violatingSsvIdPtr);
				if (axesPositionsPtr != IntPtr.Zero)
					Marshal.FreeHGlobal(axesPositionsPtr);
				if (tcpPtr != IntPtr.Zero)
					Marshal.FreeHGlobal(tcpPtr);
				if (flangePositionPtr != IntPtr.Zero)
					Marshal.FreeHGlobal(flangePositionPtr);
				if (flangeOrientationPtr != IntPtr.Zero)
					Marshal.FreeHGlobal(flangeOrientationPtr);

				if (upperArmInViolationStatusPtr != IntPtr.Zero)
					Marshal.FreeHGlobal(upperArmInViolationStatusPtr);
				if (toolPositionViolationStatusPtr != IntPtr.Zero)
					Marshal.FreeHGlobal(toolPositionViolationStatusPtr);
				if (toolPositionActiveStatusPtr != IntPtr.Zero)
					Marshal.FreeHGlobal(toolPositionActiveStatusPtr);
				if (toolSpeedActiveStatusPtr != IntPtr.Zero)
					Marshal.FreeHGlobal(toolSpeedActiveStatusPtr);
				if (toolSpeedViolationStatusPtr != IntPtr.Zero)
					Marshal.FreeHGlobal(toolSpeedViolationStatusPtr);
				if (axisRangeViolationStatusPtr != IntPtr.Zero)
					Marshal.FreeHGlobal(axisRangeViolationStatusPtr);
				if (axisRangeActiveStatusPtr != IntPtr.Zero)
					Marshal.FreeHGlobal(axisRangeActiveStatusPtr);
			}

			// Returns the raw native code, including negative failure codes, for the caller to
			// inspect.
			return retVal;
		}

		#endregion Safety supervision status

		#region Set/Get

		/// <summary>
		/// The native call fills all three ref arguments, including the autoCondition array, and
		/// its return value is not checked. A GeneralException is rethrown through the helper, and
		/// any other exception is wrapped.
		/// </summary>
		public void GetOperatingMode(ref OperatingModeType opMode, ref AutoCondition[] autoCondition, ref ExecutionCycle execCycle)
		{
			try
			{
				AdaptController.GetOperatingModeEx(_clientId, ref opMode, ref autoCondition, ref execCycle);
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "GetOperatingMode", ex);
			}
			catch (System.Exception ex) 
			{
				ExceptionHelp.GenerateException(this, "GetOperatingMode", ex);
			}
		}
		
		/// <summary>
		/// Acknowledges a collision detection through the shared Acknowledge call. It expects the
		/// same codes as the mode-change acknowledgements.
		/// </summary>
		public void AcknowledgeCollisionDetect()
		{
			int retval = 0;

			try
			{
				retval = AdaptController.Acknowledge(_clientId, Acknowledge.CollisionDetect);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "AcknowledgeCollisionDetect", ex);				
			}
			
			if (retval < 0)
			{
				ExceptionHelp.GenerateException(this, "AcknowledgeCollisionDetect", (ReturnCodeRobAPI)retval, new ReturnCodeRobAPI[]
					{
						ReturnCodeRobAPI.INVALID_PARAMETERS,
						ReturnCodeRobAPI.NOT_IN_MANUAL_MODE,
						ReturnCodeRobAPI.NOT_IN_AUTO_MODE,
						ReturnCodeRobAPI.NO_MASTERSHIP
					}, AdaptController.GetLastError(_clientId, retval));
			}

		}
		#endregion

		#region Mastership

		/// <summary>
		/// Requests mastership of one resource. ALREADY_HAVE_MASTERSHIP and PATHMOVE_MASTER_EXIST
		/// are treated as success, so requesting a resource that is already held does not raise.
		/// </summary>
		public void RequestMaster(MastershipResource resource)
		{
			int retVal = 0;

			try
			{
				// The assignment inside the condition keeps the code in retVal for the shared
				// failure check below.
				if ((retVal = AdaptController.RequestMaster(_clientId, resource)) < 0)
				{
					ReturnCodeRobAPI retCode = (ReturnCodeRobAPI)retVal;
					if((retCode == ReturnCodeRobAPI.ALREADY_HAVE_MASTERSHIP) ||
					   (retCode == ReturnCodeRobAPI.PATHMOVE_MASTER_EXIST)
					  )
					{
						retVal = 0;
					}
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "RequestMaster", ex);				
			}
			
			if (retVal < 0)
			{
				ExceptionHelp.GenerateException(this, "RequestMaster", (ReturnCodeRobAPI)retVal, new ReturnCodeRobAPI[]
				{
					ReturnCodeRobAPI.INVALID_PARAMETERS,
					ReturnCodeRobAPI.MASTERSHIP_RESOURCE_ALREADY_CONTROLLED,
					ReturnCodeRobAPI.ACCESS_DENIED,
					ReturnCodeRobAPI.ALREADY_HAVE_ANOTHER_RESOURCE_MASTERSHIP
				}, AdaptController.GetLastError(_clientId, retVal));
			}
		}

		/// <summary>
		/// Non-forced release: the overload's exceptions pass through ReThrowException if they are
		/// GeneralException, and anything else is wrapped.
		/// </summary>
		public void ReleaseMaster(MastershipResource resource)
		{
			try
			{
				ReleaseMaster(resource, false);
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "ReleaseMaster", ex);
			}
			catch (System.Exception ex) 
			{
				ExceptionHelp.GenerateException(this, "ReleaseMaster", ex);
			}
		}

		/// <summary>
		/// forced goes straight to the native release. After the two forgiven codes are cleared,
		/// only failures still negative reach GenerateException.
		/// </summary>
		public void ReleaseMaster(MastershipResource resource, bool forced)
		{
			int retVal = 0;

			try
			{
				if ((retVal = AdaptController.ReleaseMaster(_clientId, resource, forced)) < 0)
				{
					// ignore 'master has been changed' and 'master has been altered by system process'
					ReturnCodeRobAPI retCode = (ReturnCodeRobAPI)retVal;
					if((retCode == ReturnCodeRobAPI.NOT_MASTER) ||
					   (retCode == ReturnCodeRobAPI.PATHMOVE_MASTER_EXIST)
					  )
					{
						retVal = 0;
					}
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ReleaseMaster", ex);				
			}
			
			if (retVal < 0)
			{
				ExceptionHelp.GenerateException(this, "ReleaseMaster", (ReturnCodeRobAPI)retVal, new ReturnCodeRobAPI[]
					{
						ReturnCodeRobAPI.INVALID_PARAMETERS,
						ReturnCodeRobAPI.ACCESS_DENIED
					}, AdaptController.GetLastError(_clientId, retVal));
			}
		}

		/// <summary>
		/// Answers through GetCurrentMaster and keeps only its isMaster flag; the status, user,
		/// location and application values are discarded. If an exception is handled without
		/// throwing, the result is false.
		/// </summary>
		public bool IsMaster(MastershipResource resource)
		{
			MastershipStatus status = MastershipStatus.None;
			bool isMaster = false;
			string user = string.Empty;
			string location = string.Empty;
			string application = string.Empty;

			try
			{
				GetCurrentMaster(resource, ref status, ref user, ref location, ref application, ref isMaster);
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "IsMaster", ex);
			}
			catch (System.Exception ex) 
			{
				ExceptionHelp.GenerateException(this, "IsMaster", ex);
			}

			return isMaster;
		}

		/// <summary>
		/// Every ref argument is passed straight to the native call, which fills them in; no return
		/// code is checked here.
		/// </summary>
		public void GetCurrentMaster(MastershipResource Resource, ref MastershipStatus Status, ref string User, ref string Location, ref string Application, ref bool IsMaster)
		{
			try
			{
				AdaptController.GetCurrentMaster(_clientId, Resource, ref Status, ref User, ref Location, ref Application, ref IsMaster);
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "GetCurrentMaster", ex);
			}
			catch (System.Exception ex) 
			{
				ExceptionHelp.GenerateException(this, "GetCurrentMaster", ex);
			}
		}
		#endregion
	
		#region system commands

		/// <summary>
		/// The MAC address is cached in _macAddress, which GetIPSettings fills as a side effect.
		/// The first call goes through GetIPSettings and throws away the address, mask and gateway
		/// it returns. If that call fails without throwing, the cache stays null, address becomes
		/// null, and the next call tries again.
		/// </summary>
		public void GetMacAddress(ref string address)
		{
			try
			{
				if(_macAddress == null)
				{
					string addressdummy = string.Empty;
					string mask = string.Empty;
					string gateway = string.Empty;
					GetIPSettings(ref addressdummy, ref mask, ref gateway);
				}

				address = _macAddress;
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "GetMacAddress", ex);
			}
			catch (System.Exception ex) 
			{
				ExceptionHelp.GenerateException(this, "GetMacAddress", ex);
			}
		}

		/// <summary>
		/// All four native strings are converted and then freed only on success; on failure the ref
		/// arguments and _macAddress keep their earlier values.
		/// </summary>
		public void GetIPSettings(ref string address, ref string mask, ref string gateway)
		{
			int retval = 0;

			try
			{
				IntPtr addPtr, maskPtr, gatePtr, macPtr;
				retval = AdaptController.GetIPSettings(_clientId, out addPtr, out maskPtr, out gatePtr, out macPtr);
				if (retval >= 0)				
				{
					address = Marshal.PtrToStringUni(addPtr);
					mask = Marshal.PtrToStringUni(maskPtr);
					gateway = Marshal.PtrToStringUni(gatePtr);
					_macAddress = Marshal.PtrToStringUni(macPtr);
					AdaptController.FreeString(addPtr);
					AdaptController.FreeString(maskPtr);
					AdaptController.FreeString(gatePtr);
					AdaptController.FreeString(macPtr);
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetIPSettings", ex);				
			}
			
			// On a desktop host, for example, any negative code returns normally with nothing
			// changed. On WinCE in VC state, only SET_NOT_POSSIBLE_IN_VC is ignored, and other
			// codes raise.
			if (retval < 0)
			{
				/* Errors are only reported on WinCE in Virtual Controller state,
				 * where the SET_NOT_POSSIBLE_IN_VC error is ignored. */
				if  ((Environment.OSVersion.Platform != PlatformID.WinCE) ||
					(DclBase.ControllerType != ControllerType.VC) ||
					(retval == (int)ReturnCodeRobAPI.SET_NOT_POSSIBLE_IN_VC))
				{
					// Do not throw an exception
				}
				else
				{
					ExceptionHelp.GenerateException(this, "GetIPSettings", (ReturnCodeRobAPI)retval, new ReturnCodeRobAPI[]
						{
							ReturnCodeRobAPI.INVALID_PARAMETERS, 
							ReturnCodeRobAPI.NO_SPEECH_QUALITY_NIC, 
							ReturnCodeRobAPI.NO_OTHER_QUALITY_NIC,
							ReturnCodeRobAPI.NO_NOMINAL_QUALITY_NIC
						}, AdaptController.GetLastError(_clientId, retval));
				}
			}

		}

		/// <summary>
		/// Sends the three strings unchanged to the native call; the only code expected on failure
		/// is INVALID_PARAMETERS.
		/// </summary>
		public void SetIPSettings(string address, string mask, string gateway)
		{
			int retval = 0;

			try
			{
				retval = AdaptController.SetIPSettings(_clientId, address, mask, gateway);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "SetIPSettings", ex);				
			}
			
			if (retval < 0)
			{
				ExceptionHelp.GenerateException(this, "SetIPSettings", (ReturnCodeRobAPI)retval, new ReturnCodeRobAPI[]
					{
						ReturnCodeRobAPI.INVALID_PARAMETERS
					}, AdaptController.GetLastError(_clientId, retval));
			}
		}

		/// <summary>
		/// Passes the language string through unchanged, with the same single expected failure code
		/// as SetIPSettings.
		/// </summary>
		public void SetLanguage(string language)
		{
			int retval = 0;

			try
			{
				retval = AdaptController.SetLanguage(_clientId, language);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "SetLanguage", ex);				
			}
			
			if (retval < 0)
			{
				ExceptionHelp.GenerateException(this, "SetLanguage", (ReturnCodeRobAPI)retval, new ReturnCodeRobAPI[]
					{
						ReturnCodeRobAPI.INVALID_PARAMETERS
					}, AdaptController.GetLastError(_clientId, retval));
			}
		}

		/// <summary>
		/// Does not use _clientId and has no try block, so any exception from the native call
		/// reaches the caller unwrapped.
		/// </summary>
		public void SyncWithFileLoading()
		{
			AdaptController.SyncWithFileLoading();
		}

		/// <summary>
		/// Keeps the seconds and milliseconds of time; only errors are routed differently from the
		/// overload.
		/// </summary>
		public void SetTime(DateTime time)
		{
			try
			{
				SetTime(time, false);
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "SetTime", ex);
			}
			catch (System.Exception ex) 
			{
				ExceptionHelp.GenerateException(this, "SetTime", ex);
			}
		}

		/// <summary>
		/// Sends the date and time as separate integer fields, with no time-zone conversion of
		/// time. With resetSecs true, 10:15:42.250 is sent as 10:15:00.000.
		/// </summary>
		public void SetTime(DateTime time, bool resetSecs)
		{
			int retval = 0;
			int seconds = 0;
			int milli = 0;

			try
			{				
				if (!resetSecs)
				{
					seconds = time.Second;
					milli = time.Millisecond;
				}
				
				retval = AdaptController.SetTime(_clientId, time.Year, time.Month, time.Day,
					time.Hour, time.Minute, seconds, milli);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "SetTime", ex);				
			}
			
			if (retval < 0)
			{
				ExceptionHelp.GenerateException(this, "SetTime", (ReturnCodeRobAPI)retval, new ReturnCodeRobAPI[]
					{
						ReturnCodeRobAPI.INVALID_PARAMETERS, 
						ReturnCodeRobAPI.NO_MASTERSHIP
					}, AdaptController.GetLastError(_clientId, retval));
			}
		}


		/// <summary>
		/// Both paths are assigned only when the native call succeeds, and both native strings are
		/// freed right after copying.
		/// </summary>
		public void GetSystemPath(ref string systemPath, ref string releasePath)
		{
			int retval = 0;

			try
			{
				IntPtr systemPtr, releasePtr;
				retval = AdaptController.GetSystemPath(_clientId, out systemPtr, out releasePtr);
				if (retval >= 0)
				{
					systemPath = Marshal.PtrToStringUni(systemPtr);
					releasePath = Marshal.PtrToStringUni(releasePtr);
					AdaptController.FreeString(systemPtr);
					AdaptController.FreeString(releasePtr);
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetSystemPath", ex);				
			}
						
			if (retval < 0)
			{
				ExceptionHelp.GenerateException(this, "GetSystemPath", (ReturnCodeRobAPI)retval, new ReturnCodeRobAPI[]
					{
						ReturnCodeRobAPI.INVALID_PARAMETERS,
						ReturnCodeRobAPI.NO_SYSTEM_LOADED
					}, AdaptController.GetLastError(_clientId, retval));
			}
		}
				
		/// <summary>
		/// envPath is left as passed in on failure. NO_SYSTEM_LOADED is among the expected codes,
		/// the same as for GetSystemPath.
		/// </summary>
		public void GetEnvVariable(string envVar, ref string envPath)
		{
			int retval = 0;

			try
			{
				IntPtr envPtr;
				retval = AdaptController.GetEnvVariable(_clientId, envVar, out envPtr);
				if (retval >= 0)
				{
					envPath = Marshal.PtrToStringUni(envPtr);
					AdaptController.FreeString(envPtr);
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetEnvVariable", ex);				
			}

			if (retval < 0)
			{
				ExceptionHelp.GenerateException(this, "GetEnvVariable", (ReturnCodeRobAPI)retval, new ReturnCodeRobAPI[]
					{
						ReturnCodeRobAPI.INVALID_PARAMETERS,
						ReturnCodeRobAPI.NO_SYSTEM_LOADED
					}, AdaptController.GetLastError(_clientId, retval));
			}
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Reads the value from _cServer rather than AdaptController. If the reply is shorter than
		/// five characters, Substring throws before val is reassigned; the exception goes to
		/// HandleException, and val still holds the raw reply.
		/// </summary>
		public string VersionName
		{
			get
			{
				string val = string.Empty;

				try
				{
					_cServer.Get(Url, "VersionName", string.Empty, out val);
					val = val.Substring(5); // First sub string parameter is 05. We are only interested in the rest
				}
				catch (System.Exception ex)
				{
					ExceptionHelp.HandleException(this, "VersionName", ex);
				}

				return val;
			}
		}

		/// <summary>
		/// The getter copies and frees the native string only on success, so robName stays empty if
		/// a failure does not throw.
		/// </summary>
		public string Name
		{
			get
			{
				string robName= "";
				int retVal = 0;
				
				try
				{
					IntPtr ptr = IntPtr.Zero;
					retVal = AdaptController.GetName(_clientId, ref ptr);
					if (retVal >= 0)
					{
						robName = Marshal.PtrToStringUni(ptr);
						AdaptController.FreeString(ptr);
					}
				}
				catch (System.Exception ex)
				{
					ExceptionHelp.GenerateException(this, "Get Name", ex);				
				}

				if (retVal < 0)
				{
					ExceptionHelp.GenerateException(this, "Get Name", (ReturnCodeRobAPI)retVal, new ReturnCodeRobAPI[]
						{
							ReturnCodeRobAPI.INVALID_PARAMETERS
						}, AdaptController.GetLastError(_clientId, retVal));
				}

				return robName;			
			}
			// The setter sends value straight to the native call; it can fail for lack of
			// permission or while the system is starting.
			set
			{
				int retVal = 0;

				try
				{					
					retVal = AdaptController.SetName(_clientId, value);
				}
				catch (System.Exception ex)
				{
					ExceptionHelp.GenerateException(this, "Set Name", ex);				
				}
			
				if (retVal < 0)
				{
					ExceptionHelp.GenerateException(this, "Set Name", (ReturnCodeRobAPI)retVal, new ReturnCodeRobAPI[]
						{
							ReturnCodeRobAPI.INVALID_PARAMETERS,
							ReturnCodeRobAPI.NO_PERMISSION,
							ReturnCodeRobAPI.NOT_ALLOWED_WHILE_SYSTEM_STARTING
						}, AdaptController.GetLastError(_clientId, retVal));
				}
			}			
		}

		/// <summary>
		/// Mirrors Name: it copies and frees the native string on read, and on write it expects the
		/// same failure codes.
		/// </summary>
		public string Id
		{
			get
			{
				string id = "";
				int retVal = 0;
				
				try
				{
					IntPtr ptr = IntPtr.Zero;
					retVal = AdaptController.GetID(_clientId, ref ptr);
					if (retVal >= 0)
					{
						id = Marshal.PtrToStringUni(ptr);
						AdaptController.FreeString(ptr);
					}
				}
				catch (System.Exception ex)
				{
					ExceptionHelp.GenerateException(this, "Get ID", ex);				
				}

				if (retVal < 0)
				{
					ExceptionHelp.GenerateException(this, "Get ID", (ReturnCodeRobAPI)retVal, new ReturnCodeRobAPI[]
						{
							ReturnCodeRobAPI.INVALID_PARAMETERS
						}, AdaptController.GetLastError(_clientId, retVal));
				}

				return id;			
			}
			// Sends the new ID unchanged; failures raise with GetLastError text under the name
			// "Set ID".
			set
			{
				int retVal = 0;

				try
				{					
					retVal = AdaptController.SetID(_clientId, value);
				}
				catch (System.Exception ex)
				{
					ExceptionHelp.GenerateException(this, "Set ID", ex);				
				}
			
				if (retVal < 0)
				{
					ExceptionHelp.GenerateException(this, "Set ID", (ReturnCodeRobAPI)retVal, new ReturnCodeRobAPI[]
						{
							ReturnCodeRobAPI.INVALID_PARAMETERS,
							ReturnCodeRobAPI.NO_PERMISSION,
							ReturnCodeRobAPI.NOT_ALLOWED_WHILE_SYSTEM_STARTING
						}, AdaptController.GetLastError(_clientId, retVal));
				}
			}			
		}
		#endregion

	}
}
