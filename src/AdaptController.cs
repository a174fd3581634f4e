/*
 * Declares bindings to the native controller library and a few managed wrappers over them. Nearly
 * every import takes an integer client handle, which Connect or ReConnect fill in, and returns an
 * int result code that the wrappers treat as failed when negative. The wrappers follow one order:
 * call the native function, copy any returned UTF-16 pointers or record arrays into managed
 * strings and arrays, release the native memory with the matching Free function, and only then
 * check the code. Failures are passed to ExceptionHelp along with text from GetLastError, which
 * asks the library for its own message about the same client.
 */
using System;
using System.Runtime.InteropServices;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Declared abstract and holds only static members, so it is used as a namespace for the
	/// imports and is never instantiated.
	/// </summary>
	abstract class AdaptController
	{
		/// <summary>
		/// CharSet.Unicode marshals the path as a wide UTF-16 string. The int result follows the
		/// convention used across this class: negative means failure.
		/// </summary>
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int LoadSafetyConfigurationFile(int client, string path);
		
		/// <summary>
		/// url is input only. client, netId, type and level are written back by the native side,
		/// and the client value written here is the handle every later per-client call passes.
		/// </summary>
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int Connect(string url, ref int client, ref uint netId, ref ControllerType type, ref BootLevel level);
		
		/// <summary>
		/// Returns void, so there is no result code to check when closing a client.
		/// </summary>
		[DllImport("AdaptController.dll")]
		internal static extern void Disconnect(int client);
		
		[DllImport("AdaptController.dll")]
		internal static extern int Restart(int client, Controller.RestartModeType mode);
		
		/// <summary>
		/// All seven date and time parts come back through separate ref ints rather than one
		/// struct.
		/// </summary>
		[DllImport("AdaptController.dll")]
		internal static extern int GetTime(int client, ref int refYear, ref int refMonth, ref int refDay,
			ref int refHour, ref int refMin, ref int refSec, ref int refMillisec);
        [DllImport("AdaptController.dll")]
		internal static extern int SetTime(int client, int iYear, int iMonth, int iDay,
			int iHour, int iMin, int iSec, int iMillisec);
		
		/// <summary>
		/// The name comes back as a native string pointer. The wrappers in this class copy such
		/// pointers with Marshal.PtrToStringUni and then hand them to FreeString.
		/// </summary>
		[DllImport("AdaptController.dll")]
		internal static extern int GetName(int client, ref IntPtr refName);
		
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int SetName(int client, string name);

		[DllImport("AdaptController.dll")]
		internal static extern int GetID(int client, ref IntPtr refID);
		
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int SetID(int client, string ID);
        
        [DllImport("AdaptController.dll")]
        internal static extern int GetSystemName(int client, ref IntPtr refName);
        
        [DllImport("AdaptController.dll")]
        internal static extern int GetSystemId(int client, ref IntPtr refId);

        /// <summary>
        /// Returns two separate native string pointers through out parameters, one for each path.
        /// </summary>
        [DllImport("AdaptController.dll")]
        internal static extern int GetSystemPath(int client, out IntPtr sysPath, out IntPtr relPath);

		/// <summary>
		/// Four out string pointers, one each for address, mask, gateway and MAC.
		/// </summary>
		[DllImport("AdaptController.dll")]
		internal static extern int GetIPSettings(int client, out IntPtr refAddress, out IntPtr refMask,
			out IntPtr refGateway, out IntPtr refMac);
		
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int SetIPSettings(int client, string address, string mask, string gateway);
		
		[DllImport("AdaptController.dll")]
		internal static extern int GetIPMethod(int client, ref IPMethod method);
			
		/// <summary>
		/// Releases a string allocated by the native library. It is called right after
		/// Marshal.PtrToStringUni has copied the text into a managed string, so the managed copy
		/// stays valid after the free.
		/// </summary>
		[DllImport("AdaptController.dll")]
		internal static extern void FreeString(IntPtr str);

		[DllImport("AdaptController.dll")]
		internal static extern void FreeObject(IntPtr refObj);

		[DllImport("AdaptController.dll")]
		internal static extern int GetLockState(int client, ref Controller.OperatingModeLockStateType refState);

		/// <summary>
		/// EntryPoint maps this managed name to a differently named export. The PIN is passed as an
		/// unsigned int, not as text.
		/// </summary>
		[DllImport("AdaptController.dll", EntryPoint="LockOPModePinCode", CharSet=CharSet.Unicode)]
		internal static extern int LockOperationMode(int client, uint pinCode);
		
		/// <summary>
		/// permanent is passed as an int rather than a bool, so callers pass 0 or non-zero.
		/// </summary>
		[DllImport("AdaptController.dll", EntryPoint="LockOPModePinCode2", CharSet=CharSet.Unicode)]
        internal static extern int LockOperationMode2(int client, uint pinCode, int permanent);

		[DllImport("AdaptController.dll", EntryPoint="UnlockOPModePinCode", CharSet=CharSet.Unicode)]
		internal static extern int UnLockOperationMode(int client, uint pinCode);
		
		[DllImport("AdaptController.dll")]
		internal static extern int GetMode(int client, ref Controller.OperatingModeType refMode);
		
		/// <summary>
		/// Besides the mode and cycle, returns a block of auto conditions: a pointer, an element
		/// count and a per-element byte size, which GetOperatingModeEx hands to
		/// ParseAutoConditions.
		/// </summary>
		[DllImport("AdaptController.dll")]
		internal static extern int GetMode2(int client, ref Controller.OperatingModeType refMode,
			out IntPtr conditions, ref int count, ref int size, ref ExecutionCycle refCycle);
		
		[DllImport("AdaptController.dll")]
		internal static extern int GetState(int client, ref Controller.StateType refState);
        
		[DllImport("AdaptController.dll")]
        internal static extern int SetControllerState(int client, Controller.StateType state);

		[DllImport("AdaptController.dll")]
        internal static extern int SetControllerStateKeyLess(int client, Controller.StateType state);

		[DllImport("AdaptController.dll")]
		internal static extern int GetEnergyState(int client, ref SystemEnergyState refState);
		
		[DllImport("AdaptController.dll")]
        internal static extern int GetSpeedRatio(int client, ref int refRatio);
        
		[DllImport("AdaptController.dll")]
        internal static extern int SetSpeedRatio(int client, int ratio);

		[DllImport("AdaptController.dll")]
        internal static extern int RequestMaster(int client, MastershipResource resource);
        
		/// <summary>
		/// A managed bool parameter uses the default P/Invoke marshalling, a 4-byte Win32 BOOL.
		/// </summary>
		[DllImport("AdaptController.dll")]
        internal static extern int ReleaseMaster(int client, MastershipResource resource, bool forced);
        
		/// <summary>
		/// Raw import. The overload below with the same name takes ref strings and does the pointer
		/// handling.
		/// </summary>
		[DllImport("AdaptController.dll")]
		internal static extern int GetCurrentMaster(int client, MastershipResource resource,
			ref MastershipStatus status, out IntPtr refUser, out IntPtr refLocation, 
			out IntPtr refApp, ref bool me);
		
		/// <summary>
		/// Wraps the raw GetCurrentMaster. status and hasMaster are written directly by the native
		/// call, and the three text values come back as pointers that are copied and freed one by
		/// one. Any string whose pointer is zero keeps the value the caller passed in.
		/// </summary>
		internal static void GetCurrentMaster(int client, MastershipResource resource,
			ref MastershipStatus status, ref string User, ref string Location,
            ref string Application, ref bool hasMaster)
		{
			// res starts at 0, so if the native call itself throws, the res < 0 check below is
			// skipped and only the catch block reports the failure.
			int res = 0;
			try
			{
				IntPtr refUser,refLocation,refApp;
				res = GetCurrentMaster(client, resource, ref status, out refUser, 
					out refLocation, out refApp, ref hasMaster);
				// Pointers are only read when the call succeeded. On failure they are left
				// untouched.
				if (res >= 0)
				{
					if (refUser != IntPtr.Zero)
					{
						User = Marshal.PtrToStringUni(refUser);
						FreeString(refUser);
					}
					if (refLocation != IntPtr.Zero)
					{
						Location = Marshal.PtrToStringUni(refLocation);
						FreeString(refLocation);
					}
					if (refApp != IntPtr.Zero)
					{
						Application = Marshal.PtrToStringUni(refApp);
						FreeString(refApp);
					}
				}
			}
			catch (Exception e)
			{
				// Handles exceptions from the P/Invoke call or from copying the strings.
				ExceptionHelp.GenerateException("AdaptController.cs",
					"GetCurrentMaster", e);
			}
			// Kept outside the try, so whatever GenerateException raises here is not caught and
			// rewrapped by the handler above. RC_NO_MASTERSHIP is passed as an extra list to
			// GenerateException along with the native error text.
			if (res < 0)
				ExceptionHelp.GenerateException("AdaptController.cs",
					"GetCurrentMaster", (ReturnCodeRobAPI)res, 
					new ReturnCodeRobAPI[] {ReturnCodeRobAPI.RC_NO_MASTERSHIP},
					GetLastError(client, res));
		}
		
        [DllImport("AdaptController.dll")]
        internal static extern int GrantManualPrivileges(int client, int user, Controller.ManualModePrivileges mode);
        
		/// <summary>
		/// Raw import. userId and mode are written by the native side, while user, location and
		/// application come back as string pointers.
		/// </summary>
		[DllImport("AdaptController.dll")]
        internal static extern int GetPendingRMMPRequest(int client, out IntPtr refUser,
			out IntPtr refLocation, out IntPtr refApp, ref int userId, ref Controller.ManualModePrivileges mode);

		/// <summary>
		/// Same pattern as the GetCurrentMaster wrapper. userId and Mode are filled by the native
		/// call itself, and only the three strings need copying and freeing. A zero pointer leaves
		/// the caller's string unchanged.
		/// </summary>
		internal static void GetPendingRMMPRequest(int client, ref int userId,
				ref Controller.ManualModePrivileges Mode, ref string User,
				ref string Location, ref string Application)
		{
			int res = 0;
			try
			{
				IntPtr refUser,refLocation,refApp;
				res = GetPendingRMMPRequest(client, out refUser, out refLocation, 
					out refApp, ref userId, ref Mode);
				if (res >= 0)
				{
					if (refUser != IntPtr.Zero)
					{
						User = Marshal.PtrToStringUni(refUser);
						FreeString(refUser);
					}
					if (refLocation != IntPtr.Zero)
					{
						Location = Marshal.PtrToStringUni(refLocation);
						FreeString(refLocation);
					}
					if (refApp != IntPtr.Zero)
					{
						Application = Marshal.PtrToStringUni(refApp);
						FreeString(refApp);
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("AdaptController.cs",
					"GetPendingRMMPRequest", e);
			}
			if (res < 0)
				ExceptionHelp.GenerateException("AdaptController.cs",
					"GetPendingRMMPRequest", (ReturnCodeRobAPI)res, 
					new ReturnCodeRobAPI[] {ReturnCodeRobAPI.RC_NO_MASTERSHIP},
					GetLastError(client, res));
		}
		
		[DllImport("AdaptController.dll")]
		internal static extern int Acknowledge(int client, Controller.Acknowledge mode);
		
		/// <summary>
		/// The result is written through a ref bool, and the int return only reports whether the
		/// query itself worked.
		/// </summary>
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int IsOptionPresent(int client, string Option, ref bool bPresent);
	
		/// <summary>
		/// EntryPoint maps LogonUser to the native Logon export. LogOffUser below is mapped to
		/// Logoff in the same way.
		/// </summary>
		[DllImport("AdaptController.dll", EntryPoint="Logon", CharSet=CharSet.Unicode)]
		internal static extern int LogonUser(int client, string user);
	
		[DllImport("AdaptController.dll", EntryPoint="Logoff")]
		internal static extern int LogOffUser(int client);
		
		/// <summary>
		/// User and password go out as wide strings. pCid is written back by the native side.
		/// </summary>
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int RegisterClient(int client, string pUser, string pPassword, ref uint pCid);
	
		/// <summary>
		/// Raw imports returning one native string pointer each. The wrappers below turn
		/// GetUserList and GetUserGrants results into text.
		/// </summary>
		[DllImport("AdaptController.dll")]
		internal static extern int GetUserList(int client, out IntPtr refList);
	
		[DllImport("AdaptController.dll")]
		internal static extern int GetCurrentUser(int client, out IntPtr refUser);

		[DllImport("AdaptController.dll")]
		internal static extern int GetUserGrants(int client, out IntPtr refData);

		/// <summary>
		/// Returns the user list as one string. On success with a zero pointer the result is an
		/// empty string. On a failed call it stays empty and the failure is reported after the try.
		/// </summary>
		internal static void GetUserList(int client, out string xml)
		{
			int res = 0;
			// Needed for definite assignment of the out parameter: the catch path can be reached
			// before the try block assigns xml.
			xml = null;
			try
			{
				IntPtr p;
				// Reset to empty before the call, so a successful call that returns no pointer
				// yields "" rather than null.
				xml = string.Empty;
				res = GetUserList(client, out p);
				if (res >= 0 && p != IntPtr.Zero)
				{
					xml = Marshal.PtrToStringUni(p);
					FreeString(p);
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("AdaptController.cs",
					"GetUserList", e);
			}
			if (res < 0)
				ExceptionHelp.GenerateException("AdaptController.cs",
					"GetUserList", (ReturnCodeRobAPI)res, 
					new ReturnCodeRobAPI[] {ReturnCodeRobAPI.RC_NO_MASTERSHIP},
					GetLastError(client, res));
		}

		/// <summary>
		/// Mirrors GetUserList for the grants text, with the same empty-string and error handling.
		/// </summary>
		internal static void GetUserGrants(int client, out string xml)
		{
			int res = 0;
			xml = null;
			try
			{
				IntPtr p;
				xml = string.Empty;
				res = GetUserGrants(client, out p);
				if (res >= 0 && p != IntPtr.Zero)
				{
					xml = Marshal.PtrToStringUni(p);
					FreeString(p);
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("AdaptController.cs",
					"GetUserGrants", e);
			}
			if (res < 0)
				ExceptionHelp.GenerateException("AdaptController.cs",
					"GetUserGrants", (ReturnCodeRobAPI)res,
					new ReturnCodeRobAPI[] {ReturnCodeRobAPI.RC_NO_MASTERSHIP},
					GetLastError(client, res));
		}
		
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int GetEnvVariable(int client, string envVar, out IntPtr envPath);

		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int SaveDiagnosticsInfo(int client, string path);
		
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int Backup(int client, string path);
		
		/// <summary>
		/// Restore returns an error-info pointer through errInfo. x and y are passed through
		/// unchanged as unsigned ints.
		/// </summary>
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int Restore(int client, string path, uint x, uint y, out IntPtr errInfo, bool tempBackupDelete);
		
		/// <summary>
		/// Takes the same arguments as Restore except for the temporary-backup flag, and returns
		/// its own errInfo pointer.
		/// </summary>
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int CheckRestore(int client, string path, uint x, uint y, out IntPtr errInfo);
		
		[DllImport("AdaptController.dll")]
		internal static extern int GetBackupState(int client, ref int refState);
		
		[DllImport("AdaptController.dll")]
		internal static extern int GetVersionInfo(int client, Controller.VersionInfo info, out IntPtr refInfo);
		
		[DllImport("AdaptController.dll")]
		internal static extern int GetVersionInfoEx(int client, string system, Controller.VersionInfo info, out IntPtr refInfo);

		/// <summary>
		/// Returns a pointer and a size through out parameters. GetNextName below takes a pointer
		/// parameter of the same name instead of a client handle.
		/// </summary>
		[DllImport("AdaptController.dll")]
		internal static extern int GetInstalledSystems(int client, out IntPtr refSystems, out int refSize);
		
		[DllImport("AdaptController.dll")]
		internal static extern int GetNextName(IntPtr refSystems, out IntPtr refName);
		
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
        internal static extern int GetSelectedSystem(int client, ref IntPtr refName);
        
 		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
        internal static extern int SelectSystem(int client, string name);
        
 		[DllImport("AdaptController.dll")]
        internal static extern int DeselectSystem(int client);
        
 		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
        internal static extern int RemoveSystem(int client, string name);
        
		/// <summary>
		/// Managed mirror of one native storage-device record, read with Marshal.PtrToStructure.
		/// The three int flags are turned into bools by comparing with zero, and namePtr points to
		/// native text that is copied before FreeStorageDevices runs.
		/// </summary>
		private struct RobStorageDevice
        {
            public IntPtr namePtr;
            public StorageDeviceType deviceType;
            public int enabled;
            public int readOnly;
            public int show;
            
            /// <summary>
            /// Copies the pointer value, not the text, so both structs refer to the same native
            /// string.
            /// </summary>
            public RobStorageDevice(RobStorageDevice robDevice)
            {
				this.namePtr = robDevice.namePtr;
				this.deviceType = robDevice.deviceType;
				this.enabled = robDevice.enabled;
				this.readOnly = robDevice.readOnly;
				this.show = robDevice.show;
            }
        }

		/// <summary>
		/// Fills a pointer to a block of records, the record count, and the byte size of one
		/// record, which GetStorageDevices uses as the stride.
		/// </summary>
		[DllImport("AdaptController.dll")]
        internal static extern int GetStorageDevices(int client, ref IntPtr refData, ref int count, ref int size);
       
       	/// <summary>
       	/// Private, and called only from the GetStorageDevices wrapper, once, with the same pointer
       	/// and count the native call returned.
       	/// </summary>
       	[DllImport("AdaptController.dll")]
		private static extern void FreeStorageDevices(IntPtr refData, int count);
		
		[DllImport("AdaptController.dll")]
		internal static extern int GetCollisionDetectState(int client,  ref CollisionDetectState state);
        
		/// <summary>
		/// The private Unpack imports parse a message string. dataLen is passed as msg.Length,
		/// which is a count of UTF-16 characters, not bytes.
		/// </summary>
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		private static extern int UnpackSafetyMode(int client, string msg, int dataLen, ref SafetyModeStatus refMode);

		[DllImport("AdaptController.dll", EntryPoint="UnpackOPModePinCodeLockState", CharSet=CharSet.Unicode)]
		private static extern int UnpackOperationModeLockState(int client, string msg, int dataLen, ref Controller.OperatingModeLockStateType refState);

		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		private static extern int UnpackOperationMode2(int client, string msg, int dataLen, ref Controller.OperatingModeType refMode,
			out IntPtr conditions, ref int count, ref int size, ref ExecutionCycle refCycle);
		
		/// <summary>
		/// Frees the whole condition block in one call. ParseAutoConditions calls it after copying
		/// every element.
		/// </summary>
		[DllImport("AdaptController.dll")]
		private static extern void FreeAutoConditions(IntPtr conditions);
		
		/// <summary>
		/// Managed mirror of one native auto-condition element. ParseAutoConditions copies its two
		/// fields into the public AutoCondition type.
		/// </summary>
		private struct RobAutoCondition
        {
			public AutoConditionType type;
			public AutoConditionConfiguration config;
			
			public RobAutoCondition(AutoConditionType t, AutoConditionConfiguration c)
			{
				type = t;
				config = c;
			}
		}
		
		/// <summary>
		/// Used by GetLastError to fetch the native message for a client. GetLastErrorInfoGeneral
		/// below does the same without a client handle.
		/// </summary>
		[DllImport("AdaptController.dll")]
        internal static extern int GetLastErrorInfo(int client, ref IntPtr refName);
        
		[DllImport("AdaptController.dll")]
        internal static extern int GetLastErrorInfoGeneral(ref IntPtr refName);

		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int SetLanguage(int client, string lang);
		
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
        internal static extern void SyncWithFileLoading();
		
		/// <summary>
		/// Imported from a separate native library, not the one the rest of this class binds to.
		/// </summary>
		[DllImport("AdaptFileSystem.dll", CharSet=CharSet.Unicode)]
		internal static extern void RobAPI_IsUpAndRunning(string url, uint ccid);

		/// <summary>
		/// Same output shape as GetStorageDevices: block pointer, record count and byte size per
		/// record. The GetPSCUnits wrapper reads it and releases it with FreePSCUnits.
		/// </summary>
		[DllImport("AdaptController.dll")]
		internal static extern int GetPSCUnits(int client, ref IntPtr refData, ref int count, ref int size);
      
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int SetPSCConfigCode(int client, int id, string code);
     
     	[DllImport("AdaptController.dll")]
		internal static extern void FreePSCUnits(IntPtr refData, int count);
		
		/// <summary>
		/// Same signature as Connect. client and the other ref values are written back in the same
		/// way.
		/// </summary>
		[DllImport("AdaptController.dll")]
		internal static extern int ReConnect(string url, ref int client, ref uint netId,
			ref ControllerType type, ref BootLevel level);
				
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int TestTimeServer(int client, string tmServer, ref int year,
			ref int month, ref int day, ref int hour, ref int min, ref int sec, ref int millisec);

		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int SetTimeZone(int client, string timeZone);

		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int GetTimeZone(int client, ref string timeZone);

		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int SetTimeServer(int client, string tmServer);
		
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int GetTimeServer(int client, ref string tmServer);

		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int GetConfigStatus(int clientID, ref CurrentConfigStatus currentConfigStatus);
		
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int GetLoadOperationStatus(int clientID, ref LoadOperationStatus loadOperationStatus);
		
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int GetSafetyModeStatus(int clientID, ref SafetyModeStatus safetyModeStatus);

		/// <summary>
		/// EntryPoint maps this name to GetSafetyViolationStatus. Each array is passed as an input
		/// element count, an output element count written back, and a ref pointer, in that order,
		/// for every array argument.
		/// </summary>
		[DllImport("AdaptController.dll", EntryPoint="GetSafetyViolationStatus", CharSet=CharSet.Unicode)]
		internal static extern int GetSafetySupervisionStatus(int clientID,
																short driveModuleIndex,
																bool lastViolation,
																int cElemsAxesPositionsIn,
																ref int cElemsAxesPositionsOut,
																ref IntPtr axesPositions,
																int cElemsAxesSpeedsIn,
																ref int cElemsAxesSpeedsOut,
																ref IntPtr axesSpeeds,
																int cElemsTcpIn,
																ref int cElemsTcpOut,
																ref IntPtr tcp,
																int cElemsFlangePositionIn,
																ref int cElemsFlangePositionOut,
																ref IntPtr flangePosition,
																int cElemsFlangeOrientationIn,
																ref int cElemsFlangeOrientationOut,
																ref IntPtr flangeOrientation,
																ref int violationNumber,
																ref RobScorchViolationType lastViolationType,
																ref int lastViolationInstanceId,
																ref bool isSynchronized,
																ref short toolId,
																ref short driveModuleId,
																int cElemsViolatingSsvIdIn,
																ref int cElemsViolatingSsvIdOut,
																ref IntPtr violatingSsvId,
																int cElemsUpperArmInViolationStatusIn,
																ref int cElemsUpperArmInViolationStatusOut,
																ref IntPtr upperArmInViolationStatus,
																int cElemsToolPositionViolationStatusIn,
																ref int cElemsToolPositionViolationStatusOut,
																ref IntPtr toolPositionViolationStatus,
																int cElemsToolPositionActiveStatusIn,
																ref int cElemsToolPositionActiveStatusOut,
																ref IntPtr toolPositionActiveStatus,
																int cElemsToolSpeedViolationStatusIn,
																ref int cElemsToolSpeedViolationStatusOut,
																ref IntPtr toolSpeedViolationStatus,
																int cElemsToolSpeedActiveStatusIn,
																ref int cElemsToolSpeedActiveStatusOut,
																ref IntPtr toolSpeedActiveStatus,
																int cElemsAxisRangeViolationStatusIn,
																ref int cElemsAxisRangeViolationStatusOut,
																ref IntPtr axisRangeViolationStatus,
																int cElemsAxisRangeActiveStatusIn,
																ref int cElemsAxisRangeActiveStatusOut,
																ref IntPtr axisRangeActiveStatus);
		/// <summary>
		/// Returns the configuration info structs plus a data block with its size, and several
		/// separate native string pointers for names and dates. GetCreationInfo below has the same
		/// parameter list.
		/// </summary>
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int GetIOConfigurationInfo(int client,
			ref RobScorchConfigCreationInfo creationInfo,
			ref RobScorchConfigValidationInfo validationInfo,
			ref RobScorchConfigLockInfo lockInfo, 
			ref RobScorchConfigVersion configVersion,
			ref IntPtr data, ref int size,
			ref IntPtr pValBy, ref IntPtr pValDate, ref IntPtr pCrBy,
			ref IntPtr pCrDate, ref IntPtr pLkBy, ref IntPtr pLkDate,
			ref IntPtr pCfgName);
		
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int SetOperationMode(int client, Controller.OperatingModeType mode);

		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int ResetSafetyControllerToFactoryDefault(int client);

		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int SetSafetyMode(int client,
			SafetyModeStatus syncInfo);

		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int GetCreationInfo(int client, ref RobScorchConfigCreationInfo creationInfo,
			ref RobScorchConfigValidationInfo  validationInfo,
			ref RobScorchConfigLockInfo lockInfo,
			ref RobScorchConfigVersion configVersion,
			ref IntPtr data, ref int size,
			ref IntPtr pValBy, ref IntPtr pValDate, ref IntPtr pCrBy,
			ref IntPtr pCrDate, ref IntPtr pLkBy, ref IntPtr pLkDate,
			ref IntPtr pCfgName);

		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int SyncSoftware(int client,
			int driveModuleIndex);
											  
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int SetSafetyConfigurationLocked(int client,
			string lockedBy);

		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int SetSafetyConfigurationUnLocked(int client);


		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int SetSafetyConfigurationValidated(int client,
			string validatedBy);

		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		internal static extern int SetSafetyConfigurationNotValidated(int client);

		/// <summary>
		/// EntryPoint maps this managed name to the native Reconfigure export.
		/// </summary>
		[DllImport("AdaptController.dll", EntryPoint="Reconfigure", CharSet=CharSet.Unicode)]
		internal static extern int LoadSafetyAndIoxmlfile(int client);
		
		/// <summary>
		/// Copies the native storage-device records into StorageDeviceInfo objects, converting each
		/// int flag to a bool. The block is freed once after every record has been copied.
		/// </summary>
		internal static void GetStorageDevices(int client, out StorageDeviceInfo[] devices)
		{
			int res = 0;
			devices = null;
			try
			{
				IntPtr data = IntPtr.Zero;
				int size = 0;
                int iCount = 0;
				res = GetStorageDevices(client, ref data, ref iCount, ref size);
				// Sized from iCount before res is checked. With count 0 the caller gets an empty
				// array, and if the call throws first, devices stays null.
				devices = new StorageDeviceInfo[iCount];
				if (res >= 0 && data != IntPtr.Zero)
				{
					IntPtr o = data;
					for (int i = 0; i < iCount; ++i)
					{
						// Reads the record at the current position using the layout of
						// RobStorageDevice.
						RobStorageDevice robStorageDevice = (RobStorageDevice)Marshal.PtrToStructure(o, typeof(RobStorageDevice));
						// The name is copied into a managed string here, before FreeStorageDevices
						// releases the block.
						StorageDeviceInfo info = new StorageDeviceInfo(
							Marshal.PtrToStringUni(robStorageDevice.namePtr),
							robStorageDevice.deviceType,
							robStorageDevice.enabled != 0,
							robStorageDevice.readOnly != 0,
							robStorageDevice.show != 0);
						devices[i] = info;
						// Advances by the native size rather than Marshal.SizeOf. For example,
						// with size 24 the third record is read at data + 48.
						o = IntPtr.Add(o, size);
					}
					// Freed only on the success path, and only after every name has been copied.
					FreeStorageDevices(data, iCount);
				}
			}
			catch (Exception e )
			{
				ExceptionHelp.GenerateException("AdaptController.cs",
					"GetStorageDevices", e);
			}
			if (res < 0)
				ExceptionHelp.GenerateException("AdaptController.cs",
					"GetStorageDevices", (ReturnCodeRobAPI)res, 
					new ReturnCodeRobAPI[] {ReturnCodeRobAPI.RC_NO_MASTERSHIP},
					GetLastError(client, res));
		}
	
		/// <summary>
		/// Reads each PSC unit record as three 4-byte ints at offsets 0, 4 and 8 within a record of
		/// size bytes. For example, with size 16 and i = 2, Id is read at 32, Status at 36 and
		/// CallStatus at 40.
		/// </summary>
		internal static void GetPSCUnits(int client, out PSCUnit[] units)
		{
			// Starts as an empty array, so a failed call or a zero data pointer yields an empty
			// array instead of null.
			units = new PSCUnit[0];
			int res = 0;
			try
			{
				IntPtr data = IntPtr.Zero;
				int size = 0;
                int iCount = 0;
				res = GetPSCUnits(client, ref data, ref iCount, ref size);
				if (res >= 0 && data != IntPtr.Zero)
				{
					units = new PSCUnit[iCount];
					IntPtr o = data;
					// o is never advanced. Each record's position comes from the i*size offset
					// passed to ReadInt32 instead.
					for (int i = 0; i < iCount; ++i)
					{
						PSCUnit unit;
						unit.Id =         Marshal.ReadInt32(o, i*size + 0*4);
						unit.Status =     (PSCStatus)Marshal.ReadInt32(o, i*size + 1*4);
						unit.CallStatus = Marshal.ReadInt32(o, i*size + 2*4);
						units[i] = unit;
					}
					// Released after all records are read, with the same count the native call
					// returned.
					FreePSCUnits(data, iCount);
				}
			}
			catch (Exception e )
			{
				ExceptionHelp.GenerateException("AdaptController.cs",
					"GetPSCUnits", e);
			}
			if (res < 0)
				ExceptionHelp.GenerateException("AdaptController.cs",
					"GetPSCUnits", (ReturnCodeRobAPI)res, 
					new ReturnCodeRobAPI[] {ReturnCodeRobAPI.RC_NO_MASTERSHIP},
					GetLastError(client, res));
		}

		/// <summary>
		/// mode and executionCycle are written through the native call's ref parameters. conditions
		/// is replaced only when the call succeeds with count &gt; 0, otherwise the caller's array
		/// is left as passed. No extra return codes are listed for GenerateException here, unlike
		/// the master-related wrappers.
		/// </summary>
		internal static void GetOperatingModeEx(int client, ref Controller.OperatingModeType mode,
				ref AutoCondition[] conditions, ref ExecutionCycle executionCycle)
		{
			int res = 0;
			try
			{
				IntPtr data;
				int count = 0, size = 0;
				res = GetMode2(client, ref mode, out data, ref count, ref size, ref executionCycle);
				// Requires count > 0, so an empty condition list never reaches ParseAutoConditions
				// or FreeAutoConditions.
				if (res >= 0 && count > 0)
				{
					ParseAutoConditions(ref conditions, data, count, size);
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("AdaptController.cs",
					"GetOperatingModeEx", e);
			}
			if (res < 0)
				ExceptionHelp.GenerateException("AdaptController.cs",
					"GetOperatingModeEx", (ReturnCodeRobAPI)res, null,
					GetLastError(client, res));
		}
		
		/// <summary>
		/// Decodes a safety mode from a message string. mode starts as SafetyModeStatus.Error, so
		/// that value is returned whenever the native call does not write one. A null msg makes
		/// msg.Length throw, which the catch below handles.
		/// </summary>
		internal static SafetyModeStatus UnpackSafetyMode(int client, string msg)
		{
			int res = 0;
			SafetyModeStatus mode = SafetyModeStatus.Error;
			try
			{
				res = UnpackSafetyMode(client, msg, msg.Length, ref mode);
				if (res < 0)
					ExceptionHelp.GenerateException("AdaptController.cs",
						"UnpackSafetyMode", (ReturnCodeRobAPI)res, null,
						GetLastError(client, res));
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("AdaptController.cs",
					"UnpackSafetyMode", e);
			}
			return mode;
		}
	
		/// <summary>
		/// Same shape as UnpackSafetyMode, with OperatingModeLockStateType.Unknown as the value
		/// returned when nothing is written.
		/// </summary>
		internal static Controller.OperatingModeLockStateType UnpackOperationModeLockState(int client, string msg)
		{
			int res = 0;
			Controller.OperatingModeLockStateType state = Controller.OperatingModeLockStateType.Unknown;
			try
			{
				res = UnpackOperationModeLockState(client, msg, msg.Length, ref state);
				if (res < 0)
					ExceptionHelp.GenerateException("AdaptController.cs",
						"UnpackOperationModeLockState", (ReturnCodeRobAPI)res, null,
						GetLastError(client, res));
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("AdaptController.cs",
					"UnpackOperationModeLockState", e);
			}
			return state;
		}

		/// <summary>
		/// Decodes the mode, execution cycle and auto conditions from a message. mode defaults to
		/// Unknown, and conditions stays null unless the parsed count is positive. Error reports
		/// use the name UnpackAutoConditions.
		/// </summary>
		internal static Controller.OperatingModeType UnpackOperationMode(int client, string msg,
				out AutoCondition[] conditions, ref ExecutionCycle executionCycle)
		{
			int res = 0;
			Controller.OperatingModeType mode = Controller.OperatingModeType.Unknown;
			conditions = null;
			try
			{
				IntPtr data;
				int count = 0, size = 0;
				res = UnpackOperationMode2(client, msg, msg.Length, ref mode, out data, ref count, ref size, ref  executionCycle);
				if (res >= 0)
				{
					// Called on any success. ParseAutoConditions itself does nothing when count is
					// 0, leaving conditions null.
					ParseAutoConditions(ref conditions, data, count, size);
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("AdaptController.cs",
					"UnpackAutoConditions", e);
			}
			if (res < 0)
				ExceptionHelp.GenerateException("AdaptController.cs",
					"UnpackAutoConditions", (ReturnCodeRobAPI)res, null,
					GetLastError(client, res));
            return mode;
		}

		// Parse conditions from AdaptController
		private static void ParseAutoConditions(ref AutoCondition[] conditions, IntPtr refData, int count, int size)
		{
			try
			{
				if (count > 0)
				{
					conditions = new AutoCondition[count];
					IntPtr o = refData;
					for (int i = 0; i < count; ++i)
					{
						RobAutoCondition cond = (RobAutoCondition)Marshal.PtrToStructure(o, typeof(RobAutoCondition));
						conditions[i].Type = cond.type;
						conditions[i].Config = cond.config;
						// Steps by the native element size. For example, with size 12 the fourth
						// element is read at refData + 36.
						o = IntPtr.Add(o, size);
					}
					FreeAutoConditions(refData);
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.ReThrowException("AdaptController.cs",
					"ParseAutoConditions", e);
			}
		}

		/// <summary>
		/// Builds the message passed to GenerateException. It starts from a fallback such as
		/// "RobAPI return code: -5" and replaces it with the native text when GetLastErrorInfo
		/// succeeds. Exceptions during the lookup are swallowed, so building the message does not
		/// itself raise.
		/// </summary>
		internal static string GetLastError(int client, int hRes)
		{
			string err = string.Format("RobAPI return code: {0}", hRes);
			try
			{
				IntPtr errName = IntPtr.Zero;
				if (AdaptController.GetLastErrorInfo(client, ref errName) >= 0)
				{
					err = Marshal.PtrToStringUni(errName);
					AdaptController.FreeString(errName);
				}
			}
			catch (Exception)
			{
			}
			return err;
		}

		/// <summary>
		/// Same fallback and lookup as GetLastError, but uses the client-less native query, for
		/// failures that have no client handle.
		/// </summary>
		internal static string GetLastErrorGeneral(int hRes)
		{
			string err = string.Format("RobAPI return code: {0}", hRes);
			try
			{
				IntPtr errName = IntPtr.Zero;
				if (AdaptController.GetLastErrorInfoGeneral(ref errName) >= 0)
				{
					err = Marshal.PtrToStringUni(errName);
					AdaptController.FreeString(errName);
				}
			}
			catch (Exception)
			{
			}
			return err;
		}
	}
}
