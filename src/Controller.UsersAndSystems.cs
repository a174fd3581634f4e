/*
 * Wraps the native AdaptController calls for system identity, clock, restart, user logon and
 * logoff, user grants, installed systems and installed options, and turns their negative return
 * codes into exceptions through ExceptionHelp. Several values are fetched once and cached in
 * fields: the system name, user list XML, grants XML, the grant table `_grantsHash`, system
 * information and release information. Logon fills the current user and grants XML, and LogOff
 * clears these caches so the next user triggers fresh reads. Grant lookups fill `_grantsHash`
 * lazily from the grants XML the first time it is found empty. Most members follow one pattern:
 * call the native function, convert any thrown exception, then report a negative `ret` separately.
 */
using System;
using System.Collections;
using System.Xml;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Controller class
	/// </summary>
	public partial class Controller : DclBase, IDisposable
	{
      /// <summary>
      /// Get the system name.
      /// </summary>
      /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
      /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
      /// <exception cref="System.Exception">Exception occurs.</exception>
      public string SystemName
    	{
			// Returns the cached `_systemName` when it is already set, so only the first
			// successful read goes to the controller.
			get
  			{
				// `ret` starts at 0 so that an exception thrown before the native call, or a cache
				// hit, never reaches the return-code error branch below.
				int ret = 0;
				try
				{
               // An empty cache means no name has been stored yet; an empty name from the
               // controller is not cached, so the next read queries again.
               if (_systemName.Length == 0)
               {
                  string name = string.Empty;
                  IntPtr pStr = IntPtr.Zero;
                  // A non-negative return is success; the native string buffer is only read and
                  // freed on that path.
                  if ((ret = AdaptController.GetSystemName(_clientId, ref pStr)) >= 0) //OK
                  {
                     // The native buffer is copied into a managed string before FreeString
                     // releases it, so the pointer must not be used after the next line.
                     name = System.Runtime.InteropServices.Marshal.PtrToStringUni(pStr);
                     AdaptController.FreeString(pStr);
                     if (name.Length > 0)
                     {
                        _systemName =  name;
                     }
                  }
               }
				}
				catch(System.Exception e)
				{
					ExceptionHelp.GenerateException(this, "Get SystemName", e);
				}
			   // Runs after the try/catch, so a failing native call is reported with its code, a
			   // set of return codes and the text from `AdaptController.GetLastError`.
			   if (ret < 0) //ERROR
			   {
					ExceptionHelp.GenerateException(this, "Get SystemName", 
                                               (ReturnCodeRobAPI)ret,new ReturnCodeRobAPI[] {ReturnCodeRobAPI.OUT_OF_MEMORY},
                                               AdaptController.GetLastError(_clientId, ret));
	   		}
		 	return _systemName;
      }
   }

      /// <summary>
      /// Get and set the controller time.
     	/// </summary>
        /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
        /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
        /// <exception cref="System.Exception">Exception occurs.</exception>
      public DateTime Time
      {
			get
			{
				int ret = 0;
				// Stays `new DateTime()` (year 1, January 1, midnight) when the native call fails,
				// which is what would be returned if the error report does not throw.
				DateTime time = new DateTime();
            try
            {
               int year, month, day, hour, min, sec, ms;
               year = month = day = hour = min = sec = ms = 0;
               // The controller clock arrives as seven separate integer fields that are all zeroed
               // first so they hold defined values even if the call does not write them.
               ret = AdaptController.GetTime(_clientId, ref year, ref month, ref day, ref hour, ref min, ref sec, ref ms);
               if (ret >= 0) //OK
               {
                  // The DateTime constructor throws ArgumentOutOfRangeException for impossible
                  // fields such as month 0; that exception is caught below and passed to
                  // GenerateException.
                  time = new DateTime(year, month, day, hour, min, sec, ms);
               }
            }
            catch(System.Exception e)
            {
				ExceptionHelp.GenerateException(this, "Get Time", e);
            }
            if (ret < 0) //ERROR
            {
				ExceptionHelp.GenerateException(this, "Get Time", 
                                               (ReturnCodeRobAPI)ret,new ReturnCodeRobAPI[] {ReturnCodeRobAPI.OUT_OF_MEMORY},
                                               AdaptController.GetLastError(_clientId, ret));
            }
            return time;
         }
         set
         {
       		try
       		{
               // Writing delegates to SetTime; a GeneralException from it goes to
               // ReThrowException, and any other exception goes to GenerateException.
               SetTime(value);
		   	}
            catch(DRAVEVIO.Robotics.GeneralException e)
			{
				// The GeneralException clause must stay before the System.Exception clause, since
				// C# rejects a catch that an earlier clause already covers.
				ExceptionHelp.ReThrowException(this, "Set Time", e);
			}
            catch(System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "Set Time", e);
			}
         }
      }
		/// <summary>
		/// Restart the controller.
		/// </summary>
		/// <param name="mode">The restart mode.</param>
        /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
        /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
        /// <exception cref="System.Exception">Exception occurs.</exception>
	    public void Restart(RestartModeType mode)
	    {
			// Kept at 0 if the native call throws, so only the exception path is reported in that
			// case.
			int ret = 0;
	    	try
	    	{
				ret = AdaptController.Restart(_clientId, mode);
                // On every platform except Windows CE the method pauses five seconds after issuing
                // the restart, so callers block for that time.
                if (Environment.OSVersion.Platform != PlatformID.WinCE)
                {
                  System.Threading.Thread.Sleep(5000);
                }
            }
            catch(System.Exception e)
            {
				ExceptionHelp.GenerateException(this, "Restart", e);
            }
            // The codes passed here are the ones this call expects the native layer to return,
            // such as an invalid restart mode or a failed restart.
            if (ret < 0) //ERROR
            {
				ExceptionHelp.GenerateException(this, "Restart", 
                   (ReturnCodeRobAPI)ret,new ReturnCodeRobAPI[] 
                        {ReturnCodeRobAPI.OUT_OF_MEMORY, ReturnCodeRobAPI.INVALID_MODULE,
                    ReturnCodeRobAPI.INVALID_RESTART_MODE, ReturnCodeRobAPI.RESTART_FAILED,
                    ReturnCodeRobAPI.UNKNOWN_OPTION, ReturnCodeRobAPI.REMOTE_NOT_ENABLED },
                  AdaptController.GetLastError(_clientId, ret));
            }
        }
		/// <summary>
		/// Login so user can access the controller.
		/// </summary>
		/// <param name="User">Cannot be string.Empty.</param>
		/// <param name="Password">Can be string.Empty.</param>
        /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
        /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
        /// <exception cref="System.Exception">Exception occurs.</exception>
        public void Logon(string User, string Password)
	    {
            // `ret` is reused by every native call in this method, so the error branch at the end
            // reports whichever step failed last.
            int ret = 0;
	    	try
	    	{
               uint processId = 0;
               // RegisterClient also returns the process id through `processId`, which is later
               // stored as DclBase.ClientID.
               if ((ret = AdaptController.RegisterClient(_clientId, User, Password, ref processId))<0)
               {
                  NetTrace.Write("[Dcl.Controller] RegisterClient FAILED 0x{0:X}\n",ret);
                  DclConsole.WriteLine("[Dcl.Controller] RegisterClient FAILED 0x{0:X}",ret);
               }
               else
               {
                  // The system id lookup and the up-and-running call happen only on the first
                  // successful registration of this controller; the flag is cleared even when
                  // GetSystemId fails.
                  if(_bFirstConnect)
                  {
                     string systemUrl = string.Empty;
                     IntPtr pStr = IntPtr.Zero;
                     // If GetSystemId fails here, `ret` turns negative, LogonUser below is skipped
                     // and the failure is reported at the end of the method.
                     if ((ret = AdaptController.GetSystemId(_clientId, ref pStr)) >= 0) //OK
                     {
                        systemUrl = System.Runtime.InteropServices.Marshal.PtrToStringUni(pStr);
                        AdaptController.FreeString(pStr);
                        if (systemUrl.Length > 0)
                        {
                           // The system id becomes a path-like URL: an id of "abc" gives Url
                           // "/abc", which is also copied into the shared DclBase.ControllerUrl.
                           Url = "/" + systemUrl;
                           DclBase.ControllerUrl = Url;
                        }
                     }
                     // Uses the shared ControllerUrl, which keeps its previous value when the
                     // system id came back empty or failed.
                     AdaptController.RobAPI_IsUpAndRunning(DclBase.ControllerUrl, processId);
                     _bFirstConnect = false;
                  }
                  // DclBase.ClientID is shared state, updated to the process id from the latest
                  // successful registration.
                  if(processId != DclBase.ClientID)
                  {
                     DclBase.ClientID = processId;
                  }
                  // The command server and event server are created once and reused on later
                  // logons.
                  if(null == _cServer)
                  {
                     _cServer = Internal.CmdServer.CreateCmdServer();
                  }
                  if(null == _eServer)
                  {
                     _eServer = Internal.EventServer.CreateEventServer();
                  }
               }
               // LogonUser is attempted only when registration and, on the first connect, the
               // system id lookup did not fail.
               if (ret>=0)
               {
                  if ((ret = AdaptController.LogonUser(_clientId, User))<0)
                  {
                     NetTrace.Write("[Dcl.Controller] LogonUser FAILED 0x{0:X}\n",ret);
                     DclConsole.WriteLine("[Dcl.Controller] LogonUser FAILED 0x{0:X}",ret);
                  }
                  else
                  {
                     // The current user and grants XML are cached only after LogonUser succeeds;
                     // `_grantsHash` is not touched here and is filled later on the first grant
                     // lookup.
                     _currentUser = User;
                     string grants;
                     AdaptController.GetUserGrants(_clientId, out grants);
                     _grantsXml = grants;
                     // IsSoftSafety is refreshed only when the controller boot level is
                     // BootLevel.System; otherwise it keeps its previous value.
                     if(BootLevel.System == Level)
                     {
                        IsSoftSafety = IsOptionPresent("SOSAF");
                     }
                  }
               }
            }
            catch(DRAVEVIO.Robotics.GeneralException e)
			{
				ExceptionHelp.ReThrowException(this,"Logon", e);
			}
	         catch(System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "Logon", e);
			}
            // A negative `ret` from RegisterClient, GetSystemId or LogonUser ends up here with the
            // logon-related return codes.
            if (ret < 0) //ERROR
            {
				ExceptionHelp.GenerateException(this, "Logon", 
                   (ReturnCodeRobAPI)ret,new ReturnCodeRobAPI[] 
                        {ReturnCodeRobAPI.REMOTE_NOT_ENABLED, ReturnCodeRobAPI.OUT_OF_MEMORY,
                        ReturnCodeRobAPI.UNKNOWN_USER, ReturnCodeRobAPI.UAS_NOT_RUNNING, ReturnCodeRobAPI.ALREADY_LOGGED_ON, ReturnCodeRobAPI.INVALID_PASSWORD },
                   AdaptController.GetLastError(_clientId, ret));
            }
		}
		/// <summary>
		/// Logoff without releasing rw mastership.
		/// </summary>
        /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
        /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
        /// <exception cref="System.Exception">Exception occurs.</exception>
	    public void LogOff()
	    {
			int ret = 0;
	    	try
	    	{
               // ReleaseMaster is called for both the Rapid and Cfg resources before the native
               // logoff, so any mastership held on them is released first.
               ReleaseMaster(MastershipResource.Rapid, true);
               ReleaseMaster(MastershipResource.Cfg, true);
               // The cached fields below are cleared whatever LogOffUser returns, as long as
               // nothing threw.
               ret = AdaptController.LogOffUser(_clientId);
               // The cached user, grants XML, grant table and user list are cleared, so the next
               // reads fetch them again for whoever logs on next.
               _currentUser = string.Empty;
               _grantsXml = string.Empty;
               _grantsHash.Clear();
               _usersXml = String.Empty;
               IsSoftSafety = false;
            }
            catch(DRAVEVIO.Robotics.GeneralException e)
			{
				ExceptionHelp.ReThrowException(this,"LogOff", e);
			}
	         catch(System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "LogOff", e);
			}
            // A NOT_LOGGED_ON result is reported like any other error code from this call.
            if (ret < 0) //ERROR
            {
				ExceptionHelp.GenerateException(this, "LogOff", 
                   (ReturnCodeRobAPI)ret,new ReturnCodeRobAPI[] 
                        {ReturnCodeRobAPI.OUT_OF_MEMORY, ReturnCodeRobAPI.NOT_LOGGED_ON},
                   AdaptController.GetLastError(_clientId, ret));
            }
         }
      /// <summary>
      /// Get the name of the current user in the controller.
      /// </summary>
      /// <param name="User">string</param>
      /// <exception cref="System.Exception">Exception occurs.</exception>
      public void GetCurrentUser(out string User)
      {
         // Queries the controller on every call instead of reading `_currentUser`, and throws
         // nothing itself: on failure or a null pointer `User` is left empty.
         User = string.Empty;
         IntPtr ptr;
         // The pointer is checked against IntPtr.Zero before conversion, so a successful call with
         // no string also yields an empty user.
         if (AdaptController.GetCurrentUser(_clientId, out ptr) >= 0 && ptr != IntPtr.Zero)
         {
            User = System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr);
            AdaptController.FreeString(ptr);
         }
      }
      /// <summary>
      /// Raw user list XML, fetched once while `_usersXml` is empty and reused until LogOff clears
      /// it.
      /// </summary>
      private string UserList
      {
		get
		{
                try
                {
                  // If the controller returns an empty list, the cache stays empty and the next
                  // read asks the controller again.
                  if (_usersXml.Length == 0)
                  {
                     string xml;
                     AdaptController.GetUserList(_clientId, out xml);
                     _usersXml = xml;
                  }
                }
                catch(DRAVEVIO.Robotics.GeneralException e)
			    {
				   ExceptionHelp.ReThrowException(this, "Get UserList", e);
			    }
                catch(System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Get UserList", e);
                }
          return _usersXml;
      }
      }
		/// <summary>
		/// Get list of users.
		/// </summary>
		/// <returns>ArrayList (string)</returns>
        /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
        /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
        /// <exception cref="System.Exception">Exception occurs.</exception>
      public ArrayList GetUserList()
      {
         // Returned empty when the cached XML is empty, when no reader can be created, or when no
         // User element is found.
         ArrayList list = new ArrayList();
         XmlTextReader reader = null;
         try
         {
            string xml = this.UserList;
            if (xml.Length > 0)
            {
               reader = XmlParser.CreateReader(xml);
					if (reader != null)
					{
						string userName;
	               // Each `User` element contributes its `name` attribute, in document order;
	               // duplicates are kept.
	               while(XmlParser.FindElement(reader, "User", "name", out userName))
	               {
	                  list.Add(userName);
	               }
					}
	         }
	     }
         catch(DRAVEVIO.Robotics.GeneralException e)
		 {
			ExceptionHelp.ReThrowException(this,"GetUserList", e);
		 }
		 catch(System.Exception e)
		 {
			ExceptionHelp.GenerateException(this,"GetUserList", e);
		 }
         finally
         {
            // The reader is closed in finally so it is released on both success and exception
            // paths.
            if (reader != null)
            {
               reader.Close();
            }
         }
   		return list;
      }

      /// <summary>
      /// Get list of Grants
      /// </summary>
      private string GrantList
      {
		  // Grants XML read by GetUserGrants; normally filled by Logon and fetched here only while
		  // it is still empty.
		  get
		  {
            try
            {
            // Returns the cached XML directly, so a non-empty value is never refreshed until
            // LogOff clears it.
            if(_grantsXml != string.Empty)
            {
               return _grantsXml;
            }

            string grants;
            AdaptController.GetUserGrants(_clientId,out grants);
            _grantsXml = grants;
    		}
    		catch(System.Exception e)
	   		{
		    	ExceptionHelp.GenerateException(this, "get GrantList", e);
	   		}
    		return _grantsXml;
      }
      }
      ///<summary>Check user grants for the specific User_Authorization_System (UAS) Grant.</summary>
      /// <param name="grant">The grant to search for.</param>
      /// <param name="result">The grant found.</param>
      /// <returns>true if the grant exist; otherwise false.</returns>
      public bool GetUserGrant(UASGrant grant, out Grant result)
      {
         // Returns false with Grant.Empty when the grant is not held or cannot be looked up.
         bool returnVal = false;
         result = Grant.Empty;
		 try
		 {
            // A UASGrant without a mapped string becomes an empty name, which never matches a key
            // because empty names are not added to `_grantsHash`.
            string grantStr = ConvertUASGrantToUASString(grant);
            returnVal = GetUserGrant(grantStr, out result);
		 }
		 catch(System.Exception e)
		 {
			ExceptionHelp.GenerateException(this,"GetUserGrant", e);
         }
         return returnVal;
      }
      ///<summary>Check user grants for the specific User_Authorization_System (UAS) Grant.</summary>
      ///<param name="name">The grant to search for.</param>
      ///<param name="result">The grant found.</param>
      ///<returns>true if the grant name found; otherwise false.</returns>
      public bool GetUserGrant(string name, out Grant result)
      {
         // Both out values start at their not-found state so callers get defined values even when
         // an exception is converted.
         bool returnVal = false;
         result = Grant.Empty;
		 try
		 {
            Grant grant = CheckUASRights(name);
            // A grant counts as held only if the lookup found one and its Name equals the
            // requested name exactly, which is case-sensitive.
            if (grant != null && grant.Name == name)
            {
               result = grant;
               returnVal = true;
            }
		 }
		 catch(System.Exception e)
		 {
			ExceptionHelp.GenerateException(this,"GetUserGrant", e);
         }
         return returnVal;
      }
      ///<summary>Get a list of user grants.</summary>
      /// <param name="User">string. Can be empty.</param>
      /// <returns>The list of grants.</returns>
      public Grant[] GetUserGrants(string User)
      {
         // The array is sized from the grant table at entry, so with an empty table and no grants
         // XML the result is a zero-length array.
         Grant[] arrayGrant = new Grant[_grantsHash.Count];
         XmlTextReader reader = null;
         try
         {
				ArrayList list = new ArrayList();
            // Once the table is filled, results come from it and the grants XML is not parsed
            // again.
            if (_grantsHash.Count != 0)
			   {
				   int i = 0;
				   // Hashtable enumeration order is not defined, so the returned grants have no
				   // guaranteed order on this path.
				   IDictionaryEnumerator enu = _grantsHash.GetEnumerator();
				   while (enu.MoveNext())
            		{
                           arrayGrant[i] = (Grant)enu.Value;
					i++;
				   }
            }
		      else if (this.GrantList.Length > 0)
		      {
					// First pass reads every `Grant` element's `name` attribute; these grants get
					// an empty value.
					reader = XmlParser.CreateReader(GrantList);
					Grant nameGrant;
					if (reader != null)
					{
						string s = string.Empty;
                  // Elements whose name is empty are skipped, so an empty string never becomes a
                  // table key.
                  while (XmlParser.FindElement(reader, "Grant","name", out s))
                  {
		    				if(s != string.Empty)
							{
                              nameGrant = new Grant(s, string.Empty);
                              list.Add(nameGrant);
                              try
                              {
                                 // Duplicate names keep the first grant in the table but still
                                 // appear in `list`; with two `Grant` elements named A, this call
                                 // returns two entries while later calls return one.
                                 if (!(_grantsHash.ContainsKey(nameGrant.Name)))
                                 {
                                    _grantsHash.Add(nameGrant.Name, nameGrant);
                                 }
                                 else
                                 {
                                    // A repeated name is only traced, not treated as an error.
                                    NetTrace.Write("[Dcl.Controller] GetUserGrants - Grant '{0}' already added...\n", nameGrant.Name);
                                 }
                              }
                              catch (System.Exception ex)
                              {
	                  ExceptionHelp.TraceHandledSystemExceptions(this, "GetUserGrants Grant", ex,"");
                              }
						   }
						}
						// The first reader is closed before `reader` is reassigned, because the
						// finally block only closes the latest one.
						reader.Close();
					}
					// A second reader is needed because XmlTextReader reads forward only and the
					// first pass has already consumed the document.
					reader = XmlParser.CreateReader(GrantList);
					if (reader != null)
					{
						string n = string.Empty;
                  // Second pass reads `ApplicationGrant` elements, keyed by their `key` attribute;
                  // since this pass runs after the Grant pass, a Grant named A wins over an
                  // ApplicationGrant keyed A in the table.
                  while (XmlParser.FindElement(reader, "ApplicationGrant", "key",out n))
                  {
		   				if (n != string.Empty)
                  {
	  		      		// The `value` attribute is read from the reader's current element; when
	  		      		// absent, the grant gets an empty value.
	  		      		string v = reader.GetAttribute("value");
	  			      	if (v != null)
                     {
      		      			nameGrant = new Grant(n, v);
                     }
					      else {
      	    		   			nameGrant = new Grant(n, string.Empty);
                     }
                           list.Add(nameGrant);
                           try
                           {
                              if (!(_grantsHash.ContainsKey(nameGrant.Name)))
                              {
                                 _grantsHash.Add(nameGrant.Name, nameGrant);
                              }
                              else
                              {
                                 NetTrace.Write("[Dcl.Controller] GetUserGrants - ApplicationGrant '{0}' already added...\n", nameGrant.Name);
                              }
                           }
                           catch (System.Exception ex)
                           {
                              ExceptionHelp.TraceHandledSystemExceptions(this, "GetUserGrants ApplicationGrant", ex,"");
                           }
				   	}
					}
					}
					// The parse path returns the list in document order, Grant elements first and
					// ApplicationGrant elements second.
					arrayGrant = this.ToGrantArray(list);
		      }
    		}
    		catch(System.Exception e)
	   		{
		    	ExceptionHelp.GenerateException(this, "GetUserGrants", e);
	   		}
	   		finally
	   		{
		    	if (reader != null)
		    	{
			 		reader.Close();
		    	}
	   		}
      // If an exception is converted and does not throw, this returns the array allocated at
      // entry.
      return arrayGrant;
      }
      ///<summary>Check user grants for the specific User_Authorization_System (UAS) Grant.</summary>
      /// <param name="grant">The grant to search for.</param>
      /// <returns>The grant found or null.</returns>
      public Grant CheckUASRights(UASGrant grant)
     {
         Grant returnVal = null;
         try
         {
            string grantStr = ConvertUASGrantToUASString(grant);
            returnVal = CheckUASRights(grantStr);
         }
         catch(System.Exception e)
         {
        ExceptionHelp.GenerateException(this,"CheckUASRights", e);
         }
         return returnVal;
      }
        ///<summary>Check user grants for the specific User_Authorization_System (UAS) Grant.</summary>
        /// <param name="grantName">The grant to search for.</param>
        /// <returns>The grant found or null.</returns>
		public Grant CheckUASRights(string grantName)
      {
         Grant returnVal = null;
         try
         {
            // Fills the table on first use from the grants XML; if that XML is empty the table
            // stays empty and each later call tries again.
            if (_grantsHash.Count == 0)
            {
               GetUserGrants(_currentUser);
            }
            // Lookup is by exact name; a missing grant returns null rather than throwing.
            if (_grantsHash.ContainsKey(grantName))
			   {
               returnVal = (Grant)_grantsHash[grantName];
			   }
         }
         catch(System.Exception e)
		   {
			   ExceptionHelp.GenerateException(this,"CheckUASRights", e);
		   }
		   return returnVal;
      }

      ///<summary>Convert an UASGrant type to UAS User grant string.</summary>
      /// <param name="grant">The grant to convert.</param>
      /// <returns>The string with the generated User_Authorization_System grant.</returns>
		public static string ConvertUASGrantToUASString(UASGrant grant)
        {
            // Maps each UASGrant value to its controller grant string; ConvertUASStringToUASGrant
            // holds the reverse mapping, so a new grant needs a case in both switches.
            string strRet = string.Empty;
            try
   	        {
                switch(grant)
			    {
				    case UASGrant.ManageUASSettings:
                        strRet = "UAS_UAS_ADMINISTRATION";
                        break;
				    case UASGrant.ModifyConfiguration:
                        strRet = "UAS_CFG_WRITE";
                        break;
				    case UASGrant.BackupAndSave:
                        strRet = "UAS_BACKUP";
                        break;
				    case UASGrant.Calibration:
                        strRet = "UAS_CALIBRATE";
                        break;
				    case UASGrant.ModifyControllerProperties:
                        strRet = "UAS_CONTROLLER_PROPERTIES_WRITE";
                        break;
				    case UASGrant.DeleteLog:
                        strRet = "UAS_EVENTLOG_CLEAR";
                        break;
				    case UASGrant.ReadAccessToControllerDisks:
                        strRet = "UAS_FTP_READ";
                        break;
				    case UASGrant.WriteAccessToControllerDisks:
                        strRet = "UAS_FTP_WRITE";
                        break;
				    case UASGrant.IOWriteAccess:
                        strRet = "UAS_IO_WRITE";
                        break;
				    case UASGrant.RemoteWarmStart:
                        strRet = "UAS_REMOTE_WARMSTART";
                        break;
				    case UASGrant.RestoreABackup:
                        strRet = "UAS_RESTORE";
                        break;
                  case UASGrant.EditRapidCode:
                        strRet = "UAS_RAPID_EDIT";
                        break;
                  case UASGrant.LoadProgram:
                        strRet = "UAS_RAPID_LOADPROGRAM";
                        break;
                  case UASGrant.PerformModPosAndHotEdit:
                        strRet = "UAS_RAPID_MODPOS";
                        break;
                  case UASGrant.ExecuteProgram:
                        strRet = "UAS_RAPID_EXECUTE";
                        break;
				    case UASGrant.ProgramDebug:
                        strRet = "UAS_RAPID_DEBUG";
                        break;
				    case UASGrant.AdministrationOfInstalledSystems:
                        strRet = "UAS_SYSTEM_ADMINISTRATION";
                        break;
                  case UASGrant.DecreaseProductionSpeed:
                        strRet = "UAS_SPEED_DECREASE";
                        break;
                  case UASGrant.SafetyControllerConfiguration:
                        strRet = "UAS_SAFETY_CONFIG";
                        break;
                  case UASGrant.ModifyCurrentValue:
                        strRet = "UAS_RAPID_CURRVALUE";
                        break;
                  case UASGrant.RevolutionCounterUpdate:
                        strRet = "UAS_REVOLUTION_COUNTER_UPDATE";
                        break;
						case UASGrant.FullAccess:
                        strRet = "UAS_FULL_ACCESS";
                        break;
					 // Any value without a case, including UASGrant.Empty, maps to an empty
					 // string, which no grant lookup will find.
					 default:
						 strRet = string.Empty;
						 break;
			     }
            }
            catch(System.Exception e)
            {
                strRet = string.Empty;
                ExceptionHelp.TraceHandledSystemExceptions("Dcl.Controller", "ConvertUASGrantToUASString", e, " Return string.Empty! ");
            }
            return strRet;
        }

        /// <summary>
        /// Convert UAS User grant string to UASGrant (type)
        /// </summary>
        /// <param name="strGrant">string</param>
        /// <returns>UASGrant</returns>
        /// <exception cref="System.Exception">Exception occurs.</exception>
        /// <exception cref="System.ArgumentNullException">The strGrant reference is null.</exception>
		public static UASGrant ConvertUASStringToUASGrant(string strGrant)
        {
            // Null is rejected explicitly, while an empty string is a valid input that maps to
            // UASGrant.Empty.
            if(strGrant == null)
            {
                throw new System.ArgumentNullException(" strGrant is null! ");
            }
            if (strGrant == string.Empty)
            {
                return UASGrant.Empty;
            }

            UASGrant returnVal = UASGrant.Empty;
            try
   	        {
                // Matching is exact and case-sensitive: "UAS_BACKUP" gives BackupAndSave, while
                // "uas_backup" falls to the default and gives UASGrant.Empty.
                switch(strGrant)
			    {
				    case "UAS_UAS_ADMINISTRATION":
                        returnVal = UASGrant.ManageUASSettings;
                        break;
				    case "UAS_CFG_WRITE":
                        returnVal = UASGrant.ModifyConfiguration;
                        break;
				    case "UAS_BACKUP":
                        returnVal = UASGrant.BackupAndSave;
                        break;
				    case "UAS_CALIBRATE":
                        returnVal = UASGrant.Calibration;
                        break;
				    case "UAS_CONTROLLER_PROPERTIES_WRITE":
                        returnVal = UASGrant.ModifyControllerProperties;
                        break;
				    case "UAS_EVENTLOG_CLEAR":
                        returnVal = UASGrant.DeleteLog;
                        break;
				    case "UAS_FTP_READ":
                        returnVal = UASGrant.ReadAccessToControllerDisks;
                        break;
				    case "UAS_FTP_WRITE":
                        returnVal = UASGrant.WriteAccessToControllerDisks;
                        break;
				    case "UAS_IO_WRITE":
                        returnVal = UASGrant.IOWriteAccess;
                        break;
				    case "UAS_REMOTE_WARMSTART":
                        returnVal = UASGrant.RemoteWarmStart;
                        break;
				    case "UAS_RESTORE":
                        returnVal = UASGrant.RestoreABackup;
                        break;
                  case "UAS_RAPID_EDIT":
                        returnVal = UASGrant.EditRapidCode;
                        break;
                  case "UAS_RAPID_LOADPROGRAM":
                        returnVal = UASGrant.LoadProgram;
                        break;
                  case "UAS_RAPID_MODPOS":
                        returnVal = UASGrant.PerformModPosAndHotEdit;
                        break;
                  case "UAS_RAPID_EXECUTE":
                        returnVal = UASGrant.ExecuteProgram;
                        break;
				    case "UAS_RAPID_DEBUG":
                        returnVal = UASGrant.ProgramDebug;
                        break;
				    case "UAS_SYSTEM_ADMINISTRATION":
                        returnVal = UASGrant.AdministrationOfInstalledSystems;
                        break;
                  case "UAS_SPEED_DECREASE":
                        returnVal = UASGrant.DecreaseProductionSpeed;
                        break;
                  case "UAS_SAFETY_CONFIG":
                        returnVal = UASGrant.SafetyControllerConfiguration;
                        break;
                  case "UAS_RAPID_CURRVALUE":
                        returnVal = UASGrant.ModifyCurrentValue;
                        break;
                  case "UAS_REVOLUTION_COUNTER_UPDATE":
                        returnVal = UASGrant.RevolutionCounterUpdate;
                        break;
				    case "UAS_FULL_ACCESS":
                        returnVal = UASGrant.FullAccess;
                        break;
					default:
						 returnVal = UASGrant.Empty;
						break;
			     }
            }
            catch(System.Exception e)
            {
                ExceptionHelp.ReThrowException("Dcl.Controller", "ConvertUASStringToUASGrant", e);
            }
            return returnVal;
        }
      /// <summary>
      /// Get the installed system names.
      /// </summary>
      /// <returns>string[], 0 length if no installed systems found.</returns>
      /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
      /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
      /// <exception cref="System.Exception">Exception occurs.</exception>
      public string[] InstalledSystems
      {
			get
			{
               // Starts as a zero-length array so a failed call or a count of zero returns an
               // empty array, not null.
               string[] systems = new string[0];
					int ret = 0;
					try
					{
						  IntPtr pObj;
						  // On success the count holds the number of names to read. For example,
						  // a count of 3 gives a three-slot array and three GetNextName calls.
						  int count = -1;
   					  if ((ret = AdaptController.GetInstalledSystems(_clientId, out pObj, out count)) >= 0) //OK
						  {
                  // The array is allocated only for a positive count; the loop below then runs
                  // exactly `count` times.
                  if (count > 0)
                  {
                     systems = new string[count];
                  }
                  int i = 0;
                  while (count > 0)
							{
                        IntPtr str;
                        // GetNextName signals success with 0; a slot whose name could not be read
                        // stays null while the index still advances.
                        if (AdaptController.GetNextName(pObj, out str) == 0)
							   {
                           systems[i] = System.Runtime.InteropServices.Marshal.PtrToStringUni(str);
								   AdaptController.FreeString(str);
                        }
                        i++;
                        count--;
                     }
						  }
                  // The native list object is freed after reading, on both the success and failure
                  // paths of GetInstalledSystems.
                  AdaptController.FreeObject(pObj);
					}
					catch(System.Exception e)
					{
						ExceptionHelp.GenerateException(this, "Get InstalledSystems", e);
					}
		         if (ret < 0) //ERROR
		         {
						ExceptionHelp.GenerateException(this, "Get InstalledSystems", 
                                                (ReturnCodeRobAPI)ret,new ReturnCodeRobAPI[] {ReturnCodeRobAPI.OUT_OF_MEMORY},
                                                AdaptController.GetLastError(_clientId, ret));
                  }
                  return systems;
            }
	   }
        /// <summary>
        /// Get and set the selected system.
     	/// </summary>
        /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
        /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
        /// <exception cref="System.Exception">Exception occurs.</exception>
        public string SelectedSystem
        {
			get
            {
                // Returned empty when no system is selected, since that case does not fill the
                // string.
                string system = string.Empty;
				int ret = 0;
				try
				{
					IntPtr pStr = IntPtr.Zero;
   					ret = AdaptController.GetSelectedSystem(_clientId,ref pStr);
					if (ret >= 0) //OK
					{
                  system = System.Runtime.InteropServices.Marshal.PtrToStringUni(pStr);
                  AdaptController.FreeString(pStr);
					}
				}
				catch(System.Exception e)
				{
					ExceptionHelp.GenerateException(this, "Get SelectedSystem", e);
				}
		         // SYSTEM_UNSELECTED is not treated as an error, so reading with no selected
		         // system returns an empty string instead of reporting a failure.
		         if (ret < 0 && ret != (int)ReturnCodeRobAPI.SYSTEM_UNSELECTED) //ERROR
		         {
                    ExceptionHelp.GenerateException(this, "Get SelectedSystem", 
                         (ReturnCodeRobAPI)ret,new ReturnCodeRobAPI[] {ReturnCodeRobAPI.OUT_OF_MEMORY},
                         AdaptController.GetLastError(_clientId, ret));
		         }
                return system;
            }
            set
            {
				  int ret = 0;
			   try
				{
				   // Setting null or an empty string deselects the current system; any other value
				   // selects the system with that name.
				   if(value != null && value.Length > 0)
				   {
					  ret = AdaptController.SelectSystem(_clientId, value); 
				   }
				   else
				   {
					  ret = AdaptController.DeselectSystem(_clientId); 
				   }
				}
				catch(System.Exception e)
				{
					ExceptionHelp.GenerateException(this, "Set SelectedSystem", e);
				}
		        if (ret < 0) //ERROR
		        {
					ExceptionHelp.GenerateException(this, "Set SelectedSystem", 
                         (ReturnCodeRobAPI)ret,new ReturnCodeRobAPI[] 
                              {ReturnCodeRobAPI.OUT_OF_MEMORY, ReturnCodeRobAPI.UNKNOWN_SYSTEM_NAME,
                              ReturnCodeRobAPI.SYSTEM_FAULTY, ReturnCodeRobAPI.REMOTE_NOT_ENABLED},
					      AdaptController.GetLastError(_clientId, ret));
		   		}
            }
        }
        /// <summary>
        /// Delete an installed system.
     	/// </summary>
        /// <param name="value">string.</param>
        /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
        /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
        /// <exception cref="System.Exception">Exception occurs.</exception>
        public void DeleteSystem(string value)
        {
           int ret = 0;
           try
            {
               // A null or empty name makes no native call and leaves `ret` at 0, so nothing
               // happens and nothing is reported.
               if(value != null && value.Length > 0 )
               {
                  ret = AdaptController.RemoveSystem(_clientId, value);
               }
            }
            catch(System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "DeleteSystem", e);
            }
            if (ret < 0) //ERROR
            {
			    ExceptionHelp.GenerateException(this, "DeleteSystem", 
                    (ReturnCodeRobAPI)ret,new ReturnCodeRobAPI[] 
                          {ReturnCodeRobAPI.OUT_OF_MEMORY, ReturnCodeRobAPI.UNKNOWN_SYSTEM_NAME,
                          ReturnCodeRobAPI.UNKNOWN_INSTALL_ID, ReturnCodeRobAPI.REMOTE_NOT_ENABLED},
                    AdaptController.GetLastError(_clientId, ret));
            }
        }

        /// <summary>
        /// Get the system information from the controller.
     	/// </summary>
        /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
        /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
        /// <exception cref="System.Exception">Exception occurs.</exception>
       public string SystemInformation
       {
		   get
		   {
            try
            {
                // System information is fetched once and cached in `_systemInfo`; an empty result
                // is fetched again on the next read.
                if (_systemInfo.Length == 0)
                {
                   // A null system name is passed here, while GetSystemInformation passes a
                   // caller-given name.
                   _systemInfo =  GetVersionInfo(null, VersionInfo.System);
                }
            }
            catch(DRAVEVIO.Robotics.GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "Get SystemInformation", e);
            }
            catch(System.Exception e)
			   {
				   ExceptionHelp.GenerateException(this, "Get SystemInformation", e);
            }
            return _systemInfo;
          }
        }

        /// <summary>
        /// Get the system release info from the controller.
     	/// </summary>
        /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
        /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
        /// <exception cref="System.Exception">Exception occurs.</exception>
       public string ReleaseInformation
       {
		   get
		   {
            try
            {
                if (_releaseInfo.Length == 0)
                {
                   // Cached like SystemInformation, in `_releaseInfo`, using VersionInfo.Release.
                   _releaseInfo = GetVersionInfo(null, VersionInfo.Release);
                }
            }
            catch(DRAVEVIO.Robotics.GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "Get ReleaseInformation", e);
            }
            catch(System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "Get ReleaseInformation", e);
            }
            return _releaseInfo;
          }
       }

       /// <summary>
	   /// Get the system release info from the controller with the specified system name.
     	/// </summary>
        /// <param name="systemName">string</param>
	    /// <returns>The release information.</returns>
        /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
        /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
        /// <exception cref="System.Exception">Exception occurs.</exception> 
       public string GetReleaseInformation(string systemName)
       {
          // Not cached: each call asks GetVersionInfo again for the named system.
          return GetVersionInfo(systemName, VersionInfo.Release);
       }

        /// <summary>
        /// Get the system information from the controller with the specified system name.
     	/// </summary>
        /// <param name="systemName">string</param>
		/// <returns>The system information.</returns>
        /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
        /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
        /// <exception cref="System.Exception">Exception occurs.</exception> 
       public string GetSystemInformation(string systemName)
       { 
         return GetVersionInfo(systemName, VersionInfo.System);
       }

       /// <summary>
       /// Get the system key string.
       /// </summary>
       /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
       /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
       /// <exception cref="System.Exception">Exception occurs.</exception>
       public string KeyString
       {
         get
         {
            string key = null;
            try
            {
               // Reads the `Key` element from the cached system information XML; stays null if an
               // exception is converted without throwing.
               key = XmlParser.GetElement(SystemInformation, "Key");
            }
            catch(DRAVEVIO.Robotics.GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "Get KeyString", e);
            }
            catch(System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "Get KeyString", e);
            }
            return key;
         }
		}
       /// <summary>
       /// Get the system serial number.
      /// </summary>
       /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
       /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
       /// <exception cref="System.Exception">Exception occurs.</exception>
       public string SerialNumber
       {
        get
        {
            string serial = null;
            try
            {
                // Reads the `SerialNo` element from the same cached system information XML used by
                // KeyString.
                serial = XmlParser.GetElement(SystemInformation, "SerialNo");
            }
            catch(DRAVEVIO.Robotics.GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "Get SerialNumber", e);
            }
            catch(System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "Get SerialNumber", e);
            }
            return serial;
        }
      }

      /// <summary>
      /// Get the RobotWare Version.
    	 /// </summary>
       /// <param name="major"></param>
       /// <param name="minor"></param>
       /// <param name="revision"></param>
       /// <param name="build"></param>
       /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
       /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
       /// <exception cref="System.Exception">Exception occurs.</exception> 
       public void GetRobotWareVersion(out string major, out string minor, out string revision, out string build)
       {
          XmlTextReader reader = null;
          // All four parts start empty so any part not found in the release XML comes back as an
          // empty string.
          major = minor = revision = build = string.Empty;
          try
          {
             reader = XmlParser.CreateReader(ReleaseInformation);
				 if (reader != null)
				 {
	             // The reader is forward-only, so each search continues after the previous one;
	             // the calls look for Major, Minor, Build, then Revision in that order.
	             XmlParser.FindElement(reader, "Major", out major);
               XmlParser.FindElement(reader, "Minor", out minor);
               XmlParser.FindElement(reader, "Build", out build);
               XmlParser.FindElement(reader, "Revision", out revision);
				 }
          }
          catch(DRAVEVIO.Robotics.GeneralException e)
          {
             ExceptionHelp.ReThrowException(this, "GetRobotWareVersion", e);
          }
          catch(System.Exception e)
          {
             ExceptionHelp.GenerateException(this, "GetRobotWareVersion", e);
          }
          finally
          {
             if (reader != null)
             {
                reader.Close();
             }
          }
       }
      /// <summary>
      /// Get the (human readable) installed system options.
     	/// </summary>
      /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
      /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
      /// <exception cref="System.Exception">Exception occurs.</exception>
       public string[] InstalledOptions
        {
        get
        {
         // Null is returned only when an exception is converted without throwing; otherwise the
         // result is whatever GetOptions builds from the system information.
         string[] arrayStr = null;
         try
         {
            string info = this.SystemInformation;
            arrayStr = GetOptions(info);
         }
         catch(DRAVEVIO.Robotics.GeneralException e)
         {
            ExceptionHelp.ReThrowException(this, "Get InstalledOptions", e);
         }
         catch(System.Exception e)
         {
            ExceptionHelp.GenerateException(this, "Get InstalledOptions", e);
         }
         return arrayStr;
        }
       }
        /// <summary>
      /// Get the installed system options.
      /// </summary>
      /// <param name="options">Option[]</param>
      /// <returns>int</returns>
      /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
      /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
      /// <exception cref="System.Exception">Exception occurs.</exception>
      public int GetInstalledOptions(out Option[] options)
     {
        // The return value is the array length, or 0 when GetAllOptions returns null.
        int count = 0;
        options = null;
        try
        {
         options = GetAllOptions(this.SystemInformation);
         if (options != null)
         {
            count = options.Length;
         }
        }
        catch(DRAVEVIO.Robotics.GeneralException e)
        {
            ExceptionHelp.ReThrowException(this, "Get InstalledOptions", e);
        }
        catch(System.Exception e)
        {
            ExceptionHelp.GenerateException(this, "Get InstalledOptions", e);
        }
        return count;
     }

      /// <summary>
      /// Check if the option is installed.
     	/// </summary>
      /// <param name="Option">string</param>
      /// <returns>true or false</returns>
      /// <exception cref="DRAVEVIO.Robotics.GeneralException">If NetAPI error occurs.</exception>
      /// <exception cref="DRAVEVIO.Robotics.Exception">If controller error occurs.</exception>
      /// <exception cref="System.Exception">Exception occurs.</exception>
      public bool IsOptionPresent(string Option)
      {
		 bool isPresent = false;
         int ret = 0;
		   try
		   {
            // Asks the controller directly each time; `isPresent` keeps false when the call fails
            // or throws.
            ret = AdaptController.IsOptionPresent(_clientId, Option, ref isPresent); 
		   }
		   catch(System.Exception e)
		   {
			   ExceptionHelp.GenerateException(this, "IsOptionPresent", e);
		   }
		   if (ret < 0) //ERROR
		   {
              ExceptionHelp.GenerateException(this, "IsOptionPresent", 
                   (ReturnCodeRobAPI)ret,new ReturnCodeRobAPI[] 
                        {ReturnCodeRobAPI.OUT_OF_MEMORY},
                   AdaptController.GetLastError(_clientId, ret));
		   }
	   	return isPresent;
      }

      /// <summary>
      /// Builds the structured option list from system information XML; each top-level option
      /// carries the sub-options read right after it.
      /// </summary>
      private Option[] GetAllOptions(string info)
      {
         XmlTextReader reader = null;
        	Option[] arrayOption = null;
         try
         {
            ArrayList list = new ArrayList();
            // Set before the reader is created, so a null reader yields a zero-length array; null
            // is returned only if an exception occurs before this line.
            arrayOption = new Option[0];
            reader = XmlParser.CreateReader(info);
				if (reader != null)
				{
					string s;
					// Both `Option` and `AdditionalOption` elements count as top-level options,
					// each named by its `descr` attribute.
					string[] groups = new string[2] { "Option", "AdditionalOption"};
					while (XmlParser.FindElement(reader, groups, "descr", out s))
					{
						// GetSubOptions reads from the same reader at its current position, so it
						// must run right after each FindElement and before the next search moves
						// the reader on.
						Option[] options = GetSubOptions(reader);
						Option option = new Option(s, options);
						list.Add(option);
					}
					// Options are returned in the order they appear in the XML.
					arrayOption = this.ToOptionArray(list);
				}
        	}
        	catch(System.Exception e)
        	{
            	ExceptionHelp.GenerateException(this, "GetAllOptions", e);
        	}
        	finally
        	{
            	if (reader != null)
            	{
               		reader.Close();
            	}
        	}
   		return arrayOption;
      }
   }
}
