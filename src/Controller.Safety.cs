/*
 * Links a Controller to services on the controller side. Event-server callbacks turn connection
 * and netscan messages into ConnectionStatus values for subscribed ConnectionHandler delegates.
 * Command-server get/set requests read and write the time server, the time zone and the system
 * inbox. Native AdaptController calls cover the safety and IO configurations, the safety mode and
 * the status queries. Both callbacks first drop their event-server subscription under their own
 * lock once no handler remains, then copy the handler list under that lock and call each handler
 * outside it with a null sender. Command-server readings are parsed by cutting a fixed-length
 * prefix off the reply, and most native wrappers return the native int code, or
 * DclReturnCode.Failed after handing an exception to ExceptionHelp.
 */
using DRAVEVIO.Robotics;
using System;
using DRAVEVIO.Robotics.Dcl.Internal;
using System.Runtime.InteropServices;
using System.Text;

namespace DRAVEVIO.Robotics.Dcl
{
	public partial class Controller: DclBase, IDisposable
	{

        #region static methods
        /// <summary>
        /// Static callback for connection messages from the event server, so it works only on the
        /// static fields guarded by _lockConnection. It first checks under the lock whether any
        /// handler is still attached. When the event is null or its Size is zero, it unsubscribes
        /// _subConnection from _eServer if both exist and clears both fields, so later messages
        /// raise nothing.
        /// </summary>
        static void OnConnect(EventServerMsg eventMsg)
        {
            try
            {
                NetTrace.Write("[Dcl.Controller] OnConnect: 0x{0:x}\n", eventMsg.Status);

                // The cleanup and the later handler snapshot both use _lockConnection, so a
                // handler list that is being emptied is not read halfway through.
                lock (_lockConnection)
                {
                    if ((null == _evtConnection) || (0 == _evtConnection.Size))
                    {
                        // Unsubscribe is called only when both the server and the subscription
                        // exist. Clearing the two fields below happens either way, so a second
                        // empty check finds nothing left to unsubscribe.
                        if ((null != _eServer) && (null != _subConnection))
                        {
                            _eServer.Unsubscribe(_subConnection);
                        }
                        _subConnection = null;
                        _evtConnection = null;
                    }
                }

                // This read is outside the lock. If the block above just cleared the event,
                // nothing is raised for this message.
                if (null != _evtConnection)
                {
                    // Status 0 means Connected. A nonzero status becomes Disconnected only when it
                    // casts to AdaptDead or AdaptDeadInternal. Any other nonzero code keeps the
                    // Connected default, so an unrelated error code still reports Connected.
                    ConnectionStatus connectionStatus = ConnectionStatus.Connected;
                    if (eventMsg.Status == 0)
                    {
                        connectionStatus = ConnectionStatus.Connected;
                    }
                    else
                    {
                        // The raw status is read as a ReturnCodeRobAPI value only for the
                        // comparison below. It is not kept or passed on.
                        ReturnCodeRobAPI reason = (ReturnCodeRobAPI)eventMsg.Status;
                        if (reason == ReturnCodeRobAPI.AdaptDead
                            || reason == ReturnCodeRobAPI.AdaptDeadInternal)
                        {
                            connectionStatus = ConnectionStatus.Disconnected;
                        }
                    }

                    NetTrace.Write("[Dcl.Controller] OnConnect status: {0}\n", connectionStatus);
                    // The event time comes from the server message, not from the local clock, so
                    // handlers see when the server raised the event.
                    ConnectionArgs eventArgs = new ConnectionArgs(connectionStatus, eventMsg.Time);
                    // The invocation list is taken while holding the lock and walked after
                    // releasing it, so handlers do not run while _lockConnection is held.
                    Delegate[] delegates = null;
                    lock (_lockConnection)
                    {
                        // Checked again inside the lock because another thread may have cleared
                        // the event after the unlocked check above.
                        if (null != _evtConnection)
                        {
                            delegates = _evtConnection.GetInvocationList();
                        }
                    }
                    if (null != delegates)
                    {
                        // Each handler gets its own try block, so one handler that throws does not
                        // stop the rest from being called. The sender is null because this
                        // callback is static and has no instance to pass.
                        foreach (ConnectionHandler connectionHandler in delegates)
                        {
                            try
                            {
                                connectionHandler(null, eventArgs);
                            }
                            catch (Exception ex)
                            {
                                ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnConnect", ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                // Anything outside the handler calls, such as the unsubscribe, is reported here
                // and not rethrown back into the event server.
                ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnConnect", ex2);
            }
        }

        /// <summary>
        /// Instance callback for netscan messages. It uses _lockNetConnection for the same pattern
        /// as the connection callback: unsubscribe and clear the fields once no handler is left,
        /// otherwise decode the message and notify. A message for another controller's net id is
        /// ignored.
        /// </summary>
        private void OnNet(EventServerMsg eventMsg)
        {
            try
            {
                lock (_lockNetConnection)
                {
                    // No handler left, so the netscan subscription is dropped and this controller
                    // stops receiving further messages.
                    if ((null == _evtNetConnection) || (0 == _evtNetConnection.Size))
                    {
                        if (null != _eServer)
                        {
                            // use backup to avoid null-ref exception: after decoupling, 
                            // there can be a situation where _subNetscan.Target is already
                            // changed to null
                            Subscription subscription = null;
                            if (null != _subNetscan)
                            {
                                subscription = (Subscription)_subNetscan.Target;
                            }
                            if (null != subscription)
                            {
                                _eServer.Unsubscribe(subscription);
                            }
                        }
                        // All three fields are cleared together, including _subNetscanHoldRef,
                        // which keeps the subscription referenced. Clearing them leaves no stale
                        // subscription that a later event could reach.
                        _subNetscan = null;
                        _subNetscanHoldRef = null;
                        _evtNetConnection = null;
                    }
                }

                // Reaching here with the fields cleared above skips all decoding for this message.
                if (null != _evtNetConnection)
                {
                    // The data is split on ';'. The first token is the net id, the second the
                    // status and the third the sub-status. For example "abc;5;2" gives id "abc",
                    // status 5 and sub-status 2. Fewer than three tokens or a non-numeric value
                    // throws, which the outer catch handles, so no handler is called for that
                    // message.
                    string netscanInfo = eventMsg.Data;
                    NetTrace.Write("[Dcl.Controller] OnNet {0} '{1}'\n", _netId, netscanInfo);
                    // Decode the string if the netid of this controller is matching with 
                    // the one on the received event otherwise it is not handled
                    char[] delim = { ';' };
                    // Only the first three tokens are read. Any extra tokens after the sub-status
                    // are ignored.
                    string[] tokens = netscanInfo.Split(delim);
                    string netId = tokens[0];
                    // Plain string equality, so the comparison is case-sensitive and an id with
                    // extra whitespace does not match.
                    if (netId == _netId)
                    {
                        string strAdaptStatus = tokens[1];
                        string strAdaptSubStatus = tokens[2];
                        // Both numbers are converted before either is used, so a bad sub-status
                        // fails even when the status alone would decide the result.
                        int netSubStatus = Convert.ToInt32(strAdaptSubStatus);
                        int netStatus = Convert.ToInt32(strAdaptStatus);
                        // CtrlAvailable as the status gives Connected whatever the sub-status.
                        // Otherwise the sub-status CtrlLostRestart gives Restarting. Every other
                        // combination gives Disconnected.
                        ConnectionStatus connectionStatus = ConnectionStatus.Connected;
                        if (netStatus == (int)NetEventStatus.CtrlAvailable)
                        {
                            connectionStatus = ConnectionStatus.Connected;
                        }
                        else if (netSubStatus == (int)NetEventReason.CtrlLostRestart)
                        {
                            connectionStatus = ConnectionStatus.Restarting;
                        }
                        else
                        {
                            connectionStatus = ConnectionStatus.Disconnected;
                        }
                        if (connectionStatus == ConnectionStatus.Connected)
                        {
                            // we have to reinstate the user's login information to be able to access
                            // protected resources.
                            AdaptController.LogonUser(_clientId, _currentUser);
                        }
                        // As in the connection callback, the handler list is copied under the lock
                        // and each handler runs outside it in its own try block.
                        ConnectionArgs eventArgs = new ConnectionArgs(connectionStatus, eventMsg.Time);
                        Delegate[] delegates = null;
                        lock (_lockNetConnection)
                        {
                            if (null != _evtNetConnection)
                            {
                                delegates = _evtNetConnection.GetInvocationList();
                            }
                        }
                        if (null != delegates)
                        {
                            foreach (ConnectionHandler connHandler in delegates)
                            {
                                try
                                {
                                    connHandler(null, eventArgs);
                                }
                                catch (Exception exp)
                                {
                                    ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnNet handler", exp);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnNet", ex);
            }
        }
        #endregion

        #region Dcl.Controller methods
        /// <summary>
        /// Runs a command-server get for the given url and property. While at least one Controller
        /// instance exists, the shared _cServer is used and the call runs with _lockRefCountObj
        /// held. Otherwise a temporary CmdServer is created for this one call and disposed by the
        /// using block. The return value is the command server's own code.
        /// </summary>
        public static int CallCmdServer(string url, string property, string arg, out string result)
        {
            // The out value is set first so it is assigned on every path, including the exception
            // paths.
            result = String.Empty;
            CmdServer cs;
            try
            {
                lock (_lockRefCountObj)
                {
                    // Checking the count and using _cServer under the same lock keeps the shared
                    // server from being taken away between the check and the call.
                    if (_noOfInstances > 0)
                    {
                        return _cServer.Get(url, property, arg, out result);
                    }
                }
                // else create a temporary command server instance
                using (cs = CmdServer.CreateCmdServer())
                {
                    return cs.Get(url, property, arg, out result);
                }
            }
            catch (GeneralException gEx)
            {
                // A GeneralException goes to ReThrowException and any other exception to
                // GenerateException. The final Failed return is reached only if that helper
                // returns without throwing.
                ExceptionHelp.ReThrowException("Controller.cs", "CallCmdServer", gEx);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException("Controller.cs", "CallCmdServer", ex);
            }
            return (int)DclReturnCode.Failed;
        }

        #region TimeServer and TimeZone functions
        /// <summary>
        /// Test if time server is working.
        /// </summary>
        /// <param name="tmServer">Time server to test.</param>
        public DateTime? TestTimeServer(string tmServer)
        {
            // Asks the controller to test a time server through a command-server set with an out
            // reply. The reply after its first seven characters is parsed as seconds since
            // 1970-01-01 00:00:00. For example, a reply whose text after seven characters is "90"
            // gives 00:01:30 on that day. An empty reply, one of seven characters or fewer, an
            // unparsable number or any exception gives null.
            try
            {
                string ret;
                string param = string.Format("-timeserver {0}", tmServer);
                // The set's return code is not checked. Only the reply text decides the result.
                _cServer.Set(Url, "TestTimeServer", param, out ret);                
                if ( !string.IsNullOrEmpty(ret) && ret.Length > 7)  
                    return new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(Double.Parse(ret.Substring(7)));                                
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException("Controller.cs", "TestTimeServer", ex);
            }
            return null;
        }

        /// <summary>
        /// Set time zone.
        /// </summary>
        /// <param name="timeZone">Time zone to set.</param>
        public void SetTimeZone(string timeZone)
        {
            try
            {
                // Sends "-timezone " followed by the given text, unchanged and unquoted. A failure
                // is handed to HandleException, so the caller gets no error and no return code.
                string param = string.Format("-timezone {0}", timeZone);
                _cServer.Set(Url, "TimeZone", param);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException("Controller.cs", "SetTimeZone", ex);
            }
        }

        /// <summary>
        /// Get time zone
        /// </summary>
        public string GetTimeZone()
        {
            try
            {
                string ret;
                // A value is returned only when the code is strictly greater than Ok, so a code
                // equal to Ok also gives an empty string. The first ten characters of the reply
                // are dropped, so a 15-character reply yields its last five characters.
                int result = _cServer.Get(Url, "TimeZone", string.Empty, out ret);
                if (result > (int)DclReturnCode.Ok && !string.IsNullOrEmpty(ret) && ret.Length > 10)
                    return ret.Substring(10);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException("Controller.cs", "GetTimeZone", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Set time server.
        /// </summary>
        /// <param name="tmServer">Time server to set.</param>
        public void SetTimeServer(string tmServer)
        {
            try
            {
                // Same command form as TestTimeServer, but sent to the TimeServer property, which
                // stores the server rather than testing it.
                string param = string.Format("-timeserver {0}", tmServer);
                _cServer.Set(Url, "TimeServer", param);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException("Controller.cs", "SetTimeServer", ex);
            }
            

        }

        /// <summary>
        /// Get time server
        /// </summary>
        public string GetTimeServer()
        {
            try
            {
                string ret;
                // Same rule as GetTimeZone, with a twelve-character prefix: the reply must be
                // longer than twelve characters and the code strictly above Ok.
                int result = _cServer.Get(Url, "TimeServer", string.Empty, out ret);
                if (result > (int)DclReturnCode.Ok && !string.IsNullOrEmpty(ret) && ret.Length > 12)
                    return ret.Substring(12);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException("Controller.cs", "GetTimeServer", ex);
            }
            return string.Empty;
        }
        #endregion
        #endregion


        #region SafetyController configuration
        /// <summary>
		/// This method gets the safety configuration details
		/// </summary>
		/// <returns> Instance of SafetyConfiguration </returns>
        private SafetyConfiguration GetSafetyConfigurationInformation(RobScorchConfigCreationInfo creationInfo, RobScorchConfigVersion configVersion, RobScorchConfigValidationInfo validationInfo, RobScorchConfigLockInfo lockInfo, IntPtr data, int size)
        {
            // Builds the safety configuration from structures already filled and converted by the
            // public overload. It copies size bytes from the native data pointer into a managed
            // array and formats them as hex with GetCheckSum. Only the major version number is
            // kept. Validation fields are set only when IsValidated is true, and lock fields only
            // when IsLocked is true. The result replaces _objSafetyConfiguration and is also
            // returned. Any exception leaves the field null and returns null.
            try
            {
                _objSafetyConfiguration = new SafetyConfiguration();
                // A negative size makes the array allocation throw, which the catch turns into a
                // null result. Size zero gives an empty array, which GetCheckSum turns into an
                // empty string.
                byte[] checksum = new byte[size];
                Marshal.Copy(data, checksum, 0, size);
                _objSafetyConfiguration.SafetyUniqueName = creationInfo.ConfigurationName;                
                _objSafetyConfiguration.SafetyCheckSum = GetCheckSum(checksum);
                _objSafetyConfiguration.SafetyCreatedBy = creationInfo.CreatedBy;
                _objSafetyConfiguration.SafetyVersionNo = Convert.ToString(configVersion.MajorVersion);
                _objSafetyConfiguration.SafetyCreatedDateAndTime = creationInfo.CreationDate;
                if (validationInfo.IsValidated)
                {
                    _objSafetyConfiguration.SafetyValidatedBy = validationInfo.ValidatedBy;
                    _objSafetyConfiguration.SafetyValidatedDateAndTime = validationInfo.ValidationDate;
                }
                if (lockInfo.IsLocked)
                {
                    // A locked configuration gets an empty controller id. An unlocked one keeps
                    // whatever the new SafetyConfiguration started with.
                    _objSafetyConfiguration.SafetyControllerID = string.Empty;
                    _objSafetyConfiguration.SafetyLockedBy = lockInfo.LockedBy;
                    _objSafetyConfiguration.SafetyLockedDateAndTime = lockInfo.LockDate;
                }
            }
            catch (GeneralException genEx)
            {
                ExceptionHelp.HandleException(this, "GetConfigurationInfo", genEx);
                _objSafetyConfiguration = null;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "GetConfigurationInfo", ex);
                _objSafetyConfiguration = null;
            }
            return _objSafetyConfiguration;
        }
        /// <summary>
        /// This method retrieves Safety Security details. Safety Security details include like checksum, filename, version,
        /// createdby, createddatetime,validatedby, validateadatetime, locked by, lockeddatetime of Safety Security Configuration.
        /// </summary>
        /// <returns> Instance of SafeyConfiguration </returns>		
        public SafetyConfiguration GetSafetyConfigurationInformation()
        {
            // Reads the safety configuration through AdaptController.GetCreationInfo, which fills
            // the structures by ref and returns each text field as a separate native UTF-16 string
            // pointer. Each string is copied into managed form and then released with FreeString.
            // The private overload builds the result only when the code is at least Ok. A lower
            // code, or any exception, sets _objSafetyConfiguration to null and returns null.
            int result = (int)DclReturnCode.Failed;
            try
            {
                _objSafetyConfiguration = new SafetyConfiguration();
                RobScorchConfigCreationInfo creationInfo = new RobScorchConfigCreationInfo();
                RobScorchConfigVersion configVersion = new RobScorchConfigVersion();
                RobScorchConfigValidationInfo validationInfo = new RobScorchConfigValidationInfo();
                RobScorchConfigLockInfo lockInfo = new RobScorchConfigLockInfo();

                // All pointers start at zero. A pointer the native call leaves at zero becomes a
                // null string through PtrToStringUni.
                IntPtr valBy = IntPtr.Zero;
                IntPtr valDate = IntPtr.Zero;
                IntPtr crBy = IntPtr.Zero;
                IntPtr crDate = IntPtr.Zero;
                IntPtr locBy = IntPtr.Zero;
                IntPtr locDate = IntPtr.Zero;
                IntPtr cfgName = IntPtr.Zero;
                IntPtr pdata = IntPtr.Zero;
                int dataSize = 0;

                // The checksum data and its byte count come back as pdata and dataSize and are
                // only read later by the private overload.
                result = AdaptController.GetCreationInfo(_clientId, ref creationInfo, ref validationInfo, ref lockInfo, ref configVersion, ref pdata, ref dataSize,
                ref valBy, ref valDate, ref crBy, ref crDate, ref locBy, ref locDate, ref cfgName);

                // Each string is copied before its pointer is passed to FreeString, because
                // reading after release would touch memory the native side no longer holds. The
                // conversions run before the result check, so the strings are released whether or
                // not the call succeeded.
                validationInfo.ValidatedBy = Marshal.PtrToStringUni(valBy);
                //free unmanaged memory
                AdaptController.FreeString(valBy);
                validationInfo.ValidationDate = Marshal.PtrToStringUni(valDate);
                //free unmanaged memory
                AdaptController.FreeString(valDate);
                lockInfo.LockedBy = Marshal.PtrToStringUni(locBy);
                //free unmanaged memory
                AdaptController.FreeString(locBy);
                lockInfo.LockDate = Marshal.PtrToStringUni(locDate);
                //free unmanaged memory
                AdaptController.FreeString(locDate);
                creationInfo.CreatedBy = Marshal.PtrToStringUni(crBy);
                //free unmanaged memory
                AdaptController.FreeString(crBy);
                creationInfo.CreationDate = Marshal.PtrToStringUni(crDate);
                //free unmanaged memory
                AdaptController.FreeString(crDate);
                creationInfo.ConfigurationName = Marshal.PtrToStringUni(cfgName);
                //free unmanaged memory
                AdaptController.FreeString(cfgName);
                
                // Here a code equal to Ok counts as success, unlike the time-zone and time-server
                // getters, which need a code strictly above Ok.
                if (result >= (int)DclReturnCode.Ok)
                    return GetSafetyConfigurationInformation(creationInfo, configVersion, validationInfo, lockInfo, pdata, dataSize);
                else
                {
                    _objSafetyConfiguration = null;
                    return null;
                }
            }
            catch (GeneralException genEx)
            {
                ExceptionHelp.HandleException(this, "GetSafetyConfigurationDetails", genEx);                
                _objSafetyConfiguration = null;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "GetSafetyConfigurationDetails", ex);                
                _objSafetyConfiguration = null;
            }
            return null;
        }

        /// <summary>
        /// This method is used to set the safety configuration status to validated.        
        /// </summary>
        public int SetSafetyConfigurationValidated(string validatedBy)
        {
            // Passes the validator name straight to the native call and returns its code. A thrown
            // exception is handed to HandleException and gives DclReturnCode.Failed.
            try
            {
                return AdaptController.SetSafetyConfigurationValidated(_clientId, validatedBy);
            }
            catch (GeneralException genEx)
            {
                ExceptionHelp.HandleException(this, "SetSafetyConfigurationValidated", genEx);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "SetSafetyConfigurationValidated", ex);
            }
            return (int)DclReturnCode.Failed;
        }

        /// <summary>
        /// This method is used to set the safety configuration status to not validated.
        /// </summary>
        public int SetSafetyConfigurationNotValidated()
        {
            try
            {
                // Takes no name, unlike the validated variant. Only the client id is sent.
                return AdaptController.SetSafetyConfigurationNotValidated(_clientId);
            }
            catch (GeneralException genEx)
            {
                ExceptionHelp.HandleException(this, "SetSafetyConfigurationNotValidated", genEx);                
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "SetSafetyConfigurationNotValidated", ex);                
            }
            return (int)DclReturnCode.Failed;
        }

        /// <summary>
        /// This method is used to set the safety configuration status to locked.
        /// </summary>
        public int SetSafetyConfigurationLocked(string lockedBy)
        {
            try
            {
                // Same pattern as SetSafetyConfigurationValidated, with the name of the user who
                // locks the configuration.
                return AdaptController.SetSafetyConfigurationLocked(_clientId, lockedBy);
            }
            catch (GeneralException genEx)
            {
                ExceptionHelp.HandleException(this, "SetSafetyConfigurationLocked", genEx);               
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "SetSafetyConfigurationLocked", ex);                
            }
            return (int)DclReturnCode.Failed;
        }

        /// <summary>
        /// This method is used to set the safety configuration status to unlocked.
        /// </summary>
        public int SetSafetyConfigurationUnLocked()
        {
            try
            {
                return AdaptController.SetSafetyConfigurationUnLocked(_clientId);
            }
            catch (GeneralException genEx)
            {
                ExceptionHelp.HandleException(this, "SetSafetyConfigurationUnLocked", genEx);                
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "SetSafetyConfigurationUnLocked", ex);                
            }
            return (int)DclReturnCode.Failed;
        }

        /// <summary>
        /// This method is used to Load the safety configuration. 
        /// </summary>
        public int LoadSafetyConfigurationFile(string path)
        {
            try
            {
                // The path is passed to the native load unchanged. Nothing here checks that the
                // file exists.
                return AdaptController.LoadSafetyConfigurationFile(_clientId, path);
            }
            catch (GeneralException genEx)
            {
                ExceptionHelp.HandleException(this, "LoadSafetyConfigurationFile", genEx);                
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "LoadSafetyConfigurationFile", ex);                
            }
            return (int)DclReturnCode.Failed;
        }
        #endregion 

        #region SafetyIOController
        /// <summary>
        /// This function gets the I/O configuration details. 
        /// </summary>
        /// <returns>IOConfiguration. Instance of an IOConfiguration type</returns>
        private IOConfiguration GetSafetyIOConfigurationInformation(RobScorchConfigCreationInfo creationInfo, RobScorchConfigVersion configVersion, RobScorchConfigValidationInfo validationInfo, RobScorchConfigLockInfo lockInfo, IntPtr data, int size)
        {
            // Same construction as the safety configuration reader, filling IOConfiguration fields
            // instead. Here the field is replaced before the try, so the fresh object is kept even
            // when the structures are empty. An exception still sets the field to null. The lock
            // block and the validation block set separate fields, so their order does not change
            // the result.
            _objIOConfiguration = new IOConfiguration();
            try
            {
                byte[] checksum = new byte[size];
                Marshal.Copy(data, checksum, 0, size);
                _objIOConfiguration.IoUniqueName = creationInfo.ConfigurationName;
                _objIOConfiguration.IoCheckSum = GetCheckSum(checksum);
                _objIOConfiguration.IoCreatedBy = creationInfo.CreatedBy;
                _objIOConfiguration.IoVersionNo = Convert.ToString(configVersion.MajorVersion);
                _objIOConfiguration.IoCreatedDateAndTime = creationInfo.CreationDate;
                if (lockInfo.IsLocked)
                {
                    _objIOConfiguration.IoControllerID = string.Empty;
                    _objIOConfiguration.IoLockedBy = lockInfo.LockedBy;
                    _objIOConfiguration.IoLockedDateAndTime = lockInfo.LockDate;
                }
                if (validationInfo.IsValidated)
                {
                    _objIOConfiguration.IoValidatedBy = validationInfo.ValidatedBy;
                    _objIOConfiguration.IoValidatedDateAndTime = validationInfo.ValidationDate;
                }
            }
            catch (GeneralException genEx)
            {
                ExceptionHelp.HandleException(this, "GetSafetyIOConfigurationDetails", genEx);                
                _objIOConfiguration = null;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "GetSafetyIOConfigurationDetails", ex);                
                _objIOConfiguration = null;
            }
            return _objIOConfiguration;
        }

        /// <summary>
        /// This function retrieves the IO Configuration Details. IO Configuration details include creationinfo,version,checksum,
        /// validationinfo, lock information etc. of the IO.
        /// </summary>
        /// <returns> Instance of IOConfiguration </returns>
        public IOConfiguration GetSafetyIOConfigurationInformation()
        {
            // Same steps as the safety configuration reader, but calls GetIOConfigurationInfo. The
            // native strings are converted and released before the result is checked, and a code
            // below Ok, or any exception, gives null and clears _objIOConfiguration.
            int result = (int)DclReturnCode.Failed;
            _objIOConfiguration = new IOConfiguration();
            try
            {
                RobScorchConfigCreationInfo creationInfo = new RobScorchConfigCreationInfo();
                RobScorchConfigVersion configVersion = new RobScorchConfigVersion();
                RobScorchConfigValidationInfo validationInfo = new RobScorchConfigValidationInfo();
                RobScorchConfigLockInfo lockInfo = new RobScorchConfigLockInfo();

                IntPtr valBy = IntPtr.Zero;
                IntPtr valDate = IntPtr.Zero;
                IntPtr crBy = IntPtr.Zero;
                IntPtr crDate = IntPtr.Zero;
                IntPtr locBy = IntPtr.Zero;
                IntPtr locDate = IntPtr.Zero;
                IntPtr cfgName = IntPtr.Zero;
                IntPtr pdata = IntPtr.Zero;
                int dataSize = 0;

                result = AdaptController.GetIOConfigurationInfo(_clientId, ref creationInfo, ref validationInfo,
                    ref lockInfo, ref configVersion, ref pdata, ref dataSize, ref valBy, ref valDate, ref crBy, ref crDate, ref locBy, ref locDate, ref cfgName);

                // Each pointer is read with PtrToStringUni before FreeString releases it, as in
                // the safety reader.
                validationInfo.ValidatedBy = Marshal.PtrToStringUni(valBy);
                //free unmanaged memory
                AdaptController.FreeString(valBy);
                validationInfo.ValidationDate = Marshal.PtrToStringUni(valDate);
                //free unmanaged memory
                AdaptController.FreeString(valDate);
                lockInfo.LockedBy = Marshal.PtrToStringUni(locBy);
                //free unmanaged memory
                AdaptController.FreeString(locBy);
                lockInfo.LockDate = Marshal.PtrToStringUni(locDate);
                //free unmanaged memory
                AdaptController.FreeString(locDate);
                creationInfo.CreatedBy = Marshal.PtrToStringUni(crBy);
                //free unmanaged memory
                AdaptController.FreeString(crBy);
                creationInfo.CreationDate = Marshal.PtrToStringUni(crDate);
                //free unmanaged memory
                AdaptController.FreeString(crDate);
                creationInfo.ConfigurationName = Marshal.PtrToStringUni(cfgName);
                //free unmanaged memory
                AdaptController.FreeString(cfgName);
                
                // At least Ok is success. The private overload then replaces the placeholder
                // created at the top of this method.
                if (result >= (int)DclReturnCode.Ok)
                    return GetSafetyIOConfigurationInformation(creationInfo, configVersion, validationInfo, lockInfo, pdata, dataSize);
                else
                {
                    _objIOConfiguration = null;
                    return null;
                }
            }
            catch (GeneralException genEx)
            {
                ExceptionHelp.HandleException(this, "GetSafetyIOConfigurationDetails", genEx);                
                _objIOConfiguration = null;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "GetSafetyIOConfigurationDetails", ex);                
                _objIOConfiguration = null;
            }
            return null;
        }

        /// <summary>
        /// This method is used to retrieve the safety io locked information.
        /// </summary>
        public IOConfiguration GetSafetyIOLockedInformation()
        {
            // Does not query the controller. It stores a newly constructed IOConfiguration in the
            // field and returns it, so no lock details come back from here.
            _objIOConfiguration = new IOConfiguration();
            try
            {
                return _objIOConfiguration;
            }
            catch (GeneralException genEx)
            {
                ExceptionHelp.HandleException(this, "GetSafetyIOLockedinformation", genEx);
                
                _objIOConfiguration = null;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "GetSafetyIOLockedinformation", ex);
                
                _objIOConfiguration = null;
            }
            return null;
        }

        /// <summary>
        /// This method is used to retrieve the safety io validated information.
        /// </summary>
        public IOConfiguration GetSafetyIOValidatedInformation()
        {
            // Like GetSafetyIOLockedInformation, this returns a newly constructed IOConfiguration
            // without any native call, so no validation details are filled in.
            _objIOConfiguration = new IOConfiguration();
            try
            {
                return _objIOConfiguration;
            }
            catch (GeneralException genEx)
            {
                ExceptionHelp.HandleException(this, "GetSafetyIOValidatedInformation", genEx);                
                _objIOConfiguration = null;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "GetSafetyIOValidatedInformation", ex);                
                _objIOConfiguration = null;
            }
            return null;
        }

        /// <summary>
        /// This method restarts the controller and returns a new IO configuration.
        /// </summary>
        public IOConfiguration LoadIOXMLFileDetails(string path)
        {
            // The path argument is never used. The controller receives one warm-start request,
            // through Restart(), which swallows its errors.
            _objIOConfiguration = new IOConfiguration();
            try
            {
                // Restart's bool result is not checked, so the caller gets the same unpopulated
                // IOConfiguration whether or not the warm start was requested.
                Restart();
                return _objIOConfiguration;
            }
            catch (GeneralException genEx)
            {
                ExceptionHelp.HandleException(this, "LoadIOXMLFileDetails", genEx);                
                _objIOConfiguration = null;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "LoadIOXMLFileDetails", ex);                
                _objIOConfiguration = null;
            }
            return null;
        }

        /// <summary>
        /// This method restarts the controller.
        /// </summary>
        private bool Restart()
        {
            // Asks the native layer for a warm start of this client's controller. True means only
            // that the call did not throw, because its return value is not inspected. The bare
            // catch returns false for any exception without reporting it.
            try
            {
                AdaptController.Restart(_clientId, RestartModeType.WarmStart);
                return true;
            }
            catch
            {
            }
            return false;
        }
        #endregion

        #region SafetyMode
        /// <summary>
        /// This method sets the safety controller to supervision mode.
        /// </summary>
        public int SetSafetySupervisionMode()
        {
            try
            {
                // Supervision mode is the ActiveMode value of SafetyModeStatus. The native code is
                // returned as is.
                return AdaptController.SetSafetyMode(_clientId, SafetyModeStatus.ActiveMode);
            }
            catch (GeneralException genEx)
            {
                ExceptionHelp.HandleException(this, "SetSafetySupervisionMode", genEx);                
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "SetSafetySupervisionMode", ex);                
            }
            return (int)DclReturnCode.Failed;
        }

        /// <summary>
        /// This method sets the safety controller to commissioning mode.
        /// </summary>
        public int SetCommissioningMode()
        {
            try
            {
                // Passes CommissioningMode to the same native SetSafetyMode call used by the other
                // two mode setters.
                return AdaptController.SetSafetyMode(_clientId, SafetyModeStatus.CommissioningMode);
            }
            catch (GeneralException genEx)
            {
                ExceptionHelp.HandleException(this, "SetCommissionMode", genEx);                
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "SetCommissionMode", ex);                
            }
            return (int)DclReturnCode.Failed;
        }

        /// <summary>
        /// This method sets the safety controller to service mode.
        /// </summary>
        public int SetServiceMode()
        {
            try
            {
                // Passes ServiceMode. Like the other mode setters, it returns DclReturnCode.Failed
                // only when an exception is thrown.
                return AdaptController.SetSafetyMode(_clientId, SafetyModeStatus.ServiceMode);
            }
            catch (GeneralException genEx)
            {
                ExceptionHelp.HandleException(this, "SetServiceMode", genEx);                
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "SetServiceMode", ex);                
            }
            return (int)DclReturnCode.Failed;
        }
        #endregion

        #region SafetyController status
        /// <summary>
        /// This method synchronizes the safe system with the Safety Controller state.
        /// </summary>
        public int SyncSoftware(int driveModuleIndex)
        {
            try
            {
                // The drive module index goes to the native call unchecked, so any range rule is
                // the native side's.
                return AdaptController.SyncSoftware(_clientId, driveModuleIndex);
            }
            catch (GeneralException genEx)
            {
                ExceptionHelp.HandleException(this, "SyncSoftware", genEx);                
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "SyncSoftware", ex);                
            }
            return (int)DclReturnCode.Failed;
        }

        /// <summary>
        /// This function returns checksum as a string.
        /// </summary>
        public string GetCheckSum(byte[] checksum)
        {
            // Formats each byte as two uppercase hex digits, padding single digits with a leading
            // zero, and joins them with no separator. For example, bytes 0x0A and 0xFF give
            // "0AFF". An array of zero or one byte gives an empty string, and a null array throws
            // inside the try and also gives an empty string.
            StringBuilder sbChecksum = new StringBuilder();
            string strChecksum = string.Empty;
            try
            {
                if (checksum.Length > 1)
                {
                    for (int i = 0; i < checksum.Length; i++)
                    {
                        // ToString("X") drops leading zeros, so 0x0A becomes "A". The check pads
                        // it back to "0A" so every byte takes exactly two characters.
                        if ((checksum[i].ToString("X")).Length == 1)
                        {
                            sbChecksum.Append("0" + checksum[i].ToString("X"));
                        }
                        else
                        {
                            sbChecksum.Append((checksum[i].ToString("X")));
                        }
                    }
                    strChecksum = sbChecksum.ToString();
                }
                else
                {
                    strChecksum = string.Empty;
                }
            }
            catch (GeneralException genEx)
            {
                ExceptionHelp.HandleException(this, "GetCheckSum", genEx);               
                strChecksum = string.Empty;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "GetCheckSum", ex);                
                strChecksum = string.Empty;
            }
            return strChecksum;
        }

        /// <summary>
        /// This method gets the Safety Configuration Status.
        /// </summary>
        /// <param name="currentConfigStatus">Receives the current configuration status.</param>
        public int GetSafetyConfigStatus(ref CurrentConfigStatus currentConfigStatus)
        {
            try
            {
                // The status is written into the caller's ref argument by the native call. Any
                // exception gives Failed after being reported.
                return AdaptController.GetConfigStatus(_clientId, ref currentConfigStatus);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "GetSafetyConfigStatus", ex);                
                return (int)DclReturnCode.Failed;
            }
        }

        /// <summary>
        /// This method gets the Load Operation Status.
        /// </summary>
        public int GetLoadOperationStatus(ref LoadOperationStatus loadOperationStatus)
        {
            try
            {
                // Same pattern as GetSafetyConfigStatus, for the load operation status.
                return AdaptController.GetLoadOperationStatus(_clientId, ref loadOperationStatus);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "GetLoadOperationStatus", ex);                
                return (int)DclReturnCode.Failed;
            }
        }

        /// <summary>
        /// This method gets the safety controller status.
        /// </summary>
        /// <param name="currentConfigStatus">Receives the current configuration status.</param>
        /// <param name="safetyModeStatus">Receives the safety mode status.</param>
        /// <param name="loadOperationStatus">Receives the load operation status.</param>
        public int GetSafetyControllerStatus(ref CurrentConfigStatus currentConfigStatus, ref SafetyModeStatus safetyModeStatus, ref LoadOperationStatus loadOperationStatus)
        {
            try
            {
                // The three native queries run in a fixed order, and the first code below Ok is
                // returned at once. The later ref arguments then keep the values the caller passed
                // in. When all succeed, the load-operation code is the return value.
                int result = AdaptController.GetConfigStatus(_clientId, ref currentConfigStatus);
                if (result < (int)DclReturnCode.Ok)
                {
                    return result;
                }
                result = AdaptController.GetSafetyModeStatus(_clientId, ref safetyModeStatus);
                if (result < (int)DclReturnCode.Ok)
                {
                    return result;
                }
                result = AdaptController.GetLoadOperationStatus(_clientId, ref loadOperationStatus);
                return result;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "GetSafetyControllerStatus", ex);
            }
            return (int)DclReturnCode.Failed;
        }

        /// <summary>
        /// This method gets the Safety Mode Status.
        /// </summary>
        public int GetSafetyModeStatus(ref SafetyModeStatus safetyModeStatus)
        {
            try
            {
                // Queries only the mode. GetSafetyControllerStatus also runs this call, after the
                // configuration status.
                return AdaptController.GetSafetyModeStatus(_clientId, ref safetyModeStatus);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "GetSafetyModeStatus", ex);
            }
            return (int)DclReturnCode.Failed;
        }
        #endregion

        #region SystemInboxController
        public SystemInboxState GetSysInboxState()
        {
            // Undefined is kept for an empty reply, a failed command or a word not listed below.
            SystemInboxState inboxState = SystemInboxState.Undefined;
            try
            {
                string strResult;
                // Goes through the static CallCmdServer, so a shared or temporary command server
                // is used, and its return code is ignored.
                CallCmdServer(Url, "InboxState", string.Empty, out strResult);
                //If the result string is not null, then set the inbox state
                if (!String.IsNullOrEmpty(strResult))
                {
                    // The first seven characters are dropped with no length check. A nonempty
                    // reply shorter than seven characters makes Substring throw, and that
                    // exception goes to GenerateException. The remaining text must match one of
                    // the lowercase words exactly.
                    string opstate = strResult.Substring(7);
                    switch (opstate)
                    {
                        case "error":
                            inboxState = SystemInboxState.Error;
                            break;
                        case "empty":
                            inboxState = SystemInboxState.Empty;
                            break;
                        case "open":
                            inboxState = SystemInboxState.Open;
                            break;
                        case "loaded":
                            inboxState = SystemInboxState.Loaded;
                            break;
                        case "committed":
                            inboxState = SystemInboxState.Committed;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetSysInboxState", ex);
            }
            return inboxState;
        }

        public bool IsInboxBusy()
        {
            // False is kept unless the reply, after its first six characters, is exactly "true".
            // The match is case-sensitive, so "True" gives false.
            bool isBusy = false;
            try
            {
                string strResult;
                CallCmdServer(Url, "InboxIsBusy", string.Empty, out strResult);
                // If the result string is not null, then set the inbox IsBusy state.
                if (!String.IsNullOrEmpty(strResult) && strResult.Length > 6)
                {
                    string busy = strResult.Substring(6);
                    isBusy = (busy == "true");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "IsInboxBusy", ex);
            }
            return isBusy;
        }

        public string GetInboxPath()
        {
            // An empty reply or one of six characters or fewer leaves the path empty. Otherwise
            // everything after the first six characters is returned unchanged.
            string path = string.Empty;
            try
            {
                string strResult;
                CallCmdServer(Url, "InboxPath", string.Empty, out strResult);
                // If the result string is not null, then set the path.
                if (!String.IsNullOrEmpty(strResult) && strResult.Length > 6)
                {
                    path = strResult.Substring(6);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetInboxPath", ex);
            }
            return path;
        }

        public void InvokeInboxOperation(UpdateInboxOperation operation)
        {
            // An operation value not in the switch leaves cmd empty, so "-operation " is sent with
            // nothing after it.
            string cmd = string.Empty;
            try
            {
                // Process the inbox operation.
                switch (operation)
                {
                    case UpdateInboxOperation.Clear:
                        cmd = "clear";
                        break;
                    case UpdateInboxOperation.Open:
                        cmd = "open";
                        break;
                    case UpdateInboxOperation.PreCheck:
                        cmd = "precheck";
                        break;
                    case UpdateInboxOperation.LoadCompleted:
                        cmd = "load_completed";
                        break;
                    case UpdateInboxOperation.ApplyUpdate:
                        cmd = "apply_update";
                        break;
                }
                // The argument reads "-operation" followed by one word. For example, ApplyUpdate
                // produces "-operation apply_update".
                StringBuilder builder = new StringBuilder();
                builder.Append("-operation ");
                builder.Append(cmd);

                // Sent through the instance's _cServer, not the static CallCmdServer, and the
                // set's result is not checked.
                _cServer.Set(Url, "InboxOperation", builder.ToString());
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "InvokeInboxOperation", ex);
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Explicit interface implementation that only forwards to the base class Dispose. It is
        /// reached through an IDisposable reference, such as a using block.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }
        #endregion

        /// <summary>
        /// Holds one grant as a name and a value. The constructor is internal, so instances are
        /// created within this assembly.
        /// </summary>
        public class Grant : FPBase
        {
            private string _name;
            private string _value;
            /// <summary>
            /// Shared instance whose name and value are both empty strings. Its GrantValue is
            /// UASGrant.Empty without any conversion.
            /// </summary>
            static public readonly Grant Empty = new Grant(string.Empty, string.Empty);

            internal Grant(string name, string value)
            {
                _name = name;
                _value = value;
            }

            public string Name
            {
                get { return _name; }
            }

            public string Value
            {
                get { return _value; }
            }

            /// <summary>
            /// Converts the name, not the value, with Controller.ConvertUASStringToUASGrant. A null
            /// or empty name skips the conversion and gives UASGrant.Empty. A conversion that
            /// throws is traced and also gives UASGrant.Empty.
            /// </summary>
            public UASGrant GrantValue
            {
                get
                {
                    UASGrant retVal = UASGrant.Empty;
                    if (null != _name && _name != string.Empty)
                    {
                        try
                        {
                            retVal = Controller.ConvertUASStringToUASGrant(_name);
                        }
                        catch (Exception ex)
                        {
                            ExceptionHelp.TraceHandledSystemExceptions(this, "GrantValue", ex,
                                " Return UASGrant.Empty! ");
                        }

                    }
                    return retVal;
                }

            }
        }

        /// <summary>
        /// A named option with child options, forming a tree through SubOptions.
        /// </summary>
        public class Option : FPBase
        {
            private string _name;
            private Controller.Option[] _subOptions;

            /// <summary>
            /// Starts with an empty child array, so SubOptions is not null for options built this
            /// way.
            /// </summary>
            public Option(string Name)
            {
                try
                {
                    _name = Name;
                    _subOptions = new Controller.Option[0];
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Option", ex);
                }
            }

            /// <summary>
            /// Stores the given array as is. A null array stays null, and changes the caller makes
            /// to the array are seen through SubOptions.
            /// </summary>
            public Option(string Name, Controller.Option[] subOptions)
            {
                _name = Name;
                _subOptions = subOptions;
            }

            public string Name
            {
                get { return _name; }
            }

            public Controller.Option[] SubOptions
            {
                get { return _subOptions; }
            }

        }

        public partial class MastershipPrivilegesArgs : DclEventArgs
        {
            /// <summary>
            /// The alias, location, application and user id are stored only by the constructor.
            /// </summary>
            string _userAlias;

            string _location;

            string _appl;

            int _userID;

            ManualModePrivileges _privileges;
            /// <summary>
            /// Defaults to true. The constructor sets it to false only when the privileges equal
            /// kRapidSetMastership.
            /// </summary>
            bool _requestType = true;

            public MastershipPrivilegesArgs(string UserAlias, string Location, string Appl, int UserID,
                ManualModePrivileges Privileges, DateTime Time)
                : base(Time)
            {
                _userAlias = UserAlias;
                _location = Location;
                _appl = Appl;
                _userID = UserID;
                _privileges = Privileges;

                // Exact equality with kRapidSetMastership. Any other privileges value, including
                // one that combines it with others, keeps _requestType true.
                if (_privileges ==
                    ManualModePrivileges.kRapidSetMastership)
                {
                    _requestType = false;
                }
            }
            public ManualModePrivileges Privileges
            {
                get { return _privileges; }
            }
        }
	}
}
