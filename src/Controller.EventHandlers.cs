/*
 * Static callbacks take event-server messages, turn each text payload into a typed argument
 * object, and pass it to the listeners held in static delegate holders. Each handler first checks
 * its holder under its own lock. If no listener is left, it unsubscribes from the server and
 * clears the fields, so teardown happens on the next event rather than when the last listener
 * leaves. Otherwise it copies the invocation list under the lock and calls each listener outside
 * it, catching exceptions per listener. Mastership events arrive through three domain
 * subscriptions that share one handler; the MastershipChange accessor creates them on the first
 * add and drops them on the last remove. GetTagData pulls "-Tag value" fields out of the payloads.
 */
using System;
using System.Diagnostics;
using System.Resources;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Internal;


namespace DRAVEVIO.Robotics.Dcl
{
	public partial class Controller:DclBase, IDisposable
	{

		#region Methods
		#region EventHandlers
		/// <summary>
		/// The payload is a mode name that the adapter decodes for connection _clientId. An empty
		/// name or a negative _clientId only writes a trace line and calls no listener. A null Data
		/// throws on Length and ends in the outer catch.
		/// </summary>
		private static void OnSafetyModeChange(EventServerMsg eventMsg)
		{
			try{
				string modeName = eventMsg.Data;
				Delegate[] listeners;

				// Removes event subscription if there are no event handlers
				lock(_lockSafetyMode)
				{
					// The holder can exist with Size 0 after listeners are removed through it.
					// Treating that case like null ends the server subscription, so events stop
					// arriving for an empty list.
					if ( (_evtSafetyMode == null) || (_evtSafetyMode.Size == 0) )
					{
						if ((_subSafetyMode != null) && (_eServer != null))
							_eServer.Unsubscribe(_subSafetyMode);
						_subSafetyMode = null;
						_evtSafetyMode = null;
					}
				}

				if (_evtSafetyMode != null)
				{
					if ( (modeName.Length > 0) && (_clientId >= 0) )
					{
						listeners = null;
						// The mode is replaced whenever a snapshot exists, and arguments are built
						// only in that case. So Error is never what listeners receive.
						SafetyModeStatus mode = DRAVEVIO.Robotics.Dcl.SafetyModeStatus.Error;			// Default value
						lock(_lockSafetyMode)
						{
							if (_evtSafetyMode != null)
							{
								listeners = _evtSafetyMode.GetInvocationList();
							}
							if (listeners != null)
							{
								// Decoding runs only when there is someone to notify, and it runs
								// inside the same lock as the snapshot.
								mode = AdaptController.UnpackSafetyMode(_clientId, modeName);
							}
						}

						if (listeners != null)
						{
							// One argument object is shared by every listener, and the sender is
							// null because the handlers are static.
							Controller.SafetyModeTypeArgs args = new DRAVEVIO.Robotics.Dcl.Controller.SafetyModeTypeArgs(mode, eventMsg.Time);
							// Listeners are called one at a time rather than through the multicast
							// delegate. A throwing listener is logged through ExceptionHelp, and
							// the ones after it still run.
							for (int i = 0; i < listeners.Length; ++i)
							{
								Delegate d = listeners[i];
								try
								{
									((DRAVEVIO.Robotics.Dcl.Controller.SafetyModeChangeHandler)d)(null, args);
								}
								catch( Exception e)
								{
									ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnSafetyModeChange", e);
								}
							}
						}
					}
					else
					{
						NetTrace.Write("[Dcl.Controller] OnSafetyModeChange() - No data in event message");
					}
				}
			}
			catch(Exception e)
			{
				ExceptionHelp.HandleException("Dcl.Controller/Controller.cs","OnSafetyModeChange",e);
			}
		}

		/// <summary>
		/// This works like the safety-mode handler, but it uses the separate connection
		/// _clientIdSubscription. That connection is also closed during teardown.
		/// </summary>
		private static void OnModeChange(EventServerMsg eventMsg)
		{
			try{
				string modeName = eventMsg.Data;
				Delegate[] listeners;

				// Removes event subscription if there are no event handlers
				lock(_lockMode)
				{
					if ( (_evtMode == null) || (_evtMode.Size == 0) )
					{
						if ((_subMode != null) && (_eServer != null))
							_eServer.Unsubscribe(_subMode);
						_subMode = null;
						_evtMode = null;

						if(_clientIdSubscription >= 0)
						{
							AdaptController.Disconnect(_clientIdSubscription);
							_clientIdSubscription = -1;
						}
					}
				}

				if (_evtMode != null)
				{
					// An empty mode name and a negative connection id fall into the same trace
					// branch, so the "No data" message covers both cases.
					if ( (modeName.Length > 0) && (_clientIdSubscription >= 0) )
					{
						listeners = null;
						AutoCondition[] conditions = null;
						Controller.OperatingModeType mode = DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType.Unknown; // Default value
						// Passed by ref, so Once is what listeners get if the adapter
						// leaves it unchanged.
						ExecutionCycle cycle = ExecutionCycle.Once;	// Default value
						lock(_lockMode)
						{
							if (_evtMode != null)
							{
								listeners = _evtMode.GetInvocationList();
							}
							if (listeners != null)
							{
								// Conditions and cycle are filled only here. With no listeners
								// they stay null and Once.
								mode = AdaptController.UnpackOperationMode(_clientIdSubscription, modeName, out conditions, ref cycle);
							}
						}

						if (listeners != null)
						{
							// The arguments also carry the auto conditions and the execution cycle
							// that the adapter filled in along with the mode.
							Controller.OperatingModeTypeArgs args = new DRAVEVIO.Robotics.Dcl.Controller.OperatingModeTypeArgs(mode, conditions, cycle, eventMsg.Time);
							for (int i = 0; i < listeners.Length; ++i)
							{
								Delegate d = listeners[i];
								try
								{
									((DRAVEVIO.Robotics.Dcl.Controller.OperatingModeChangeHandler)d)(null, args);
								}
								catch( Exception e)
								{
									ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnModeChange", e);
								}
							}
						}
					}
					else
					{
						NetTrace.Write("[Dcl.Controller] OnModeChange() - No data in event message");
					}
				}
			}
			catch(Exception e)
			{
				ExceptionHelp.HandleException("Dcl.Controller/Controller.cs","OnModeChange",e);
			}
		}

		/// <summary>
		/// The state name maps straight onto StateType through string comparison, with no adapter
		/// call. Unlike the mode handlers, an empty payload is not filtered out.
		/// </summary>
		private static void OnStateChange(EventServerMsg eventMsg)
		{
			try{
				string stateName = eventMsg.Data;

				// Removes event subscription if there are no event handlers
				lock(_lockState)
				{
					if ( (_evtState == null) || (_evtState.Size == 0) )
					{
						if ((_subState != null) && (_eServer != null))
						{
							_eServer.Unsubscribe(_subState);
						}
						_subState = null;
						_evtState = null;
					}
				}

				if (_evtState != null)
				{
					// A name that matches none of the branches, including an empty string, leaves
					// Unknown, and listeners are still called with it.
					StateType state = StateType.Unknown;

					// Several controller names collapse into one value. For example, "STAND_BY"
					// and "POWER_ON" both give MotorsOff, and "STB_EM_RESET" and "GRD_EM_RESET"
					// both give EmergencyStopReset.
					if (stateName == "STAND_BY" || stateName == "POWER_ON")
						state = StateType.MotorsOff;
					else if (stateName == "RUN" || stateName == "POWER_OFF")
						state = StateType.MotorsOn;
					else if (stateName == "INIT")
						state = StateType.Init;
					else if (stateName == "GUARD_STOP")
						state = StateType.GuardStop;
					else if (stateName == "EM_STOP")
						state = StateType.EmergencyStop;
					else if (stateName == "STB_EM_RESET" || stateName == "GRD_EM_RESET")
						state = StateType.EmergencyStopReset;
					else if (stateName == "SYS_FAIL")
						state = StateType.SysFail;

					Delegate[] listeners = null;
					lock(_lockState)
					{
						if (_evtState != null)
						{
							listeners = _evtState.GetInvocationList();
						}
					}

					if (listeners != null)
					{
						Controller.StateTypeArgs args = new DRAVEVIO.Robotics.Dcl.Controller.StateTypeArgs(state, eventMsg.Time);
						for (int i = 0; i < listeners.Length; ++i)
						{
							Delegate d = listeners[i];
							try
							{
								((DRAVEVIO.Robotics.Dcl.Controller.StateChangeHandler)d)(null, args);
							}
							catch( Exception e)
							{
								ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnStateChange", e);
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				ExceptionHelp.HandleException("Dcl.Controller/Controller.cs","OnStateChange",e);
			}
		}

		/// <summary>
		/// Data is read before the try block. An empty payload skips the listeners without any
		/// trace.
		/// </summary>
		private static void OnEnergyStateChange(EventServerMsg eventMsg)
		{
			string energyStateMsg = eventMsg.Data;
			try{
				// Removes event subscription if there are no event handlers
				lock(_lockEnergyState)
				{
					if ( (_evtEnergyState == null) || (_evtEnergyState.Size == 0) )
					{
						if ((_subEnergyState != null) && (_eServer != null))
							_eServer.Unsubscribe(_subEnergyState);
						_subEnergyState = null;
						_evtEnergyState = null;
					}
				}

				if ( (_evtEnergyState != null) && (energyStateMsg.Length > 0) )
				{
					SystemEnergyState energyState = SystemEnergyState.Unknown;
					// The payload is lowercased and matched by suffix, so case and any prefix text
					// do not matter. "notpaused" must be tested before "paused" because it also
					// ends with "paused". For example, a payload ending in "NotPaused" gives
					// NotPaused, and one ending in "Paused" gives Paused.
					string stateString = energyStateMsg.ToLower();

					if (stateString.EndsWith("notpaused"))
						energyState = SystemEnergyState.NotPaused;
					else if (stateString.EndsWith("paused"))
						energyState = SystemEnergyState.Paused;
					else if (stateString.EndsWith("blocked"))
						energyState = SystemEnergyState.Blocked;
					else if (stateString.EndsWith("resuming"))
						energyState = SystemEnergyState.Resuming;
					else if (stateString.EndsWith("pausing"))
						energyState = SystemEnergyState.Pausing;

					Delegate[] listeners = null;
					lock(_lockEnergyState)
					{
						if (_evtEnergyState != null)
						{
							listeners = _evtEnergyState.GetInvocationList();
						}
					}
					if (listeners != null)
					{
						Controller.EnergyStateArgs args = new DRAVEVIO.Robotics.Dcl.Controller.EnergyStateArgs(energyState, eventMsg.Time);
						for (int i = 0; i < listeners.Length; ++i)
						{
							Delegate d = listeners[i];
							try
							{
								((DRAVEVIO.Robotics.Dcl.Controller.EnergyStateChangeHandler)d)(null, args);
							}
							catch( Exception e)
							{
								ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnEnergyStateChange", e);
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				ExceptionHelp.HandleException("Dcl.Controller/Controller.cs","OnEnergyStateChange",e);
			}
		}

		/// <summary>
		/// The payload is expected to be a decimal integer, which is passed on unchanged in
		/// SpeedTypeArgs.
		/// </summary>
		private static void OnSpeedChange(EventServerMsg eventMsg)
		{
			string speedMsg = eventMsg.Data;
			try{
				// Removes event subscription if there are no event handlers
				lock(_lockSpeedChange)
				{
					if ( (_evtSpeed == null) || (_evtSpeed.Size == 0) )
					{
						if ((_subSpeed != null) && (_eServer != null))
							_eServer.Unsubscribe(_subSpeed);
						_subSpeed = null;
						_evtSpeed = null;
					}
				}

				// An empty payload is skipped silently. Unlike the mode handlers, it writes no
				// trace line.
				if ( (_evtSpeed != null) && (speedMsg.Length > 0) )
				{
					// A non-numeric payload throws here; the outer catch logs it and no listener
					// is called.
					int speed = System.Convert.ToInt32(speedMsg);		// percent

					Delegate[] listeners = null;
					lock(_lockSpeedChange)
					{
						if (_evtSpeed != null)
						{
							listeners = _evtSpeed.GetInvocationList();
						}
					}
					if (listeners != null)
					{
						Controller.SpeedTypeArgs args = new DRAVEVIO.Robotics.Dcl.Controller.SpeedTypeArgs(speed, eventMsg.Time);
						for (int i = 0; i < listeners.Length; ++i)
						{
							Delegate d = listeners[i];
							try
							{
								((DRAVEVIO.Robotics.Dcl.Controller.SpeedChangeHandler)d)(null, args);
							}
							catch( Exception e)
							{
								ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnSpeedChange", e);
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				ExceptionHelp.HandleException("Dcl.Controller/Controller.cs","OnSpeedChange",e);
			}
		}

		/// <summary>
		/// The payload carries a return code after a fixed prefix, and the code is handed to
		/// listeners as ReturnCodeRobAPI.
		/// </summary>
		private static void OnSystemDiagnosticsEvent(EventServerMsg eventMsg)
		{
			// Alert to the subscribers
			try
			{
				// Removes event subscription if there are no event handlers
				lock(_lockSystemDiagnostics)
				{
					if ( (_evtSystemDiagnostics == null) || (_evtSystemDiagnostics.Size == 0) )
					{
						if ((_subSystemDiagnostics != null) && (_eServer != null))
							_eServer.Unsubscribe(_subSystemDiagnostics);
						_subSystemDiagnostics = null;
						_evtSystemDiagnostics = null;
					}
				}

				if (_evtSystemDiagnostics != null)
				{
					string event_data = eventMsg.Data;
					const string statusMsg = "-pstatus ";
					// Payloads without the "-pstatus " prefix are dropped with no log. The
					// comparison uses StartsWith(string), which is culture-sensitive.
					if( event_data.StartsWith(statusMsg) )
					{
						string status_msg = event_data.Remove(0,statusMsg.Length);

						// The text after the prefix must be a plain integer. For example,
						// "-pstatus 0" gives 0, while trailing text such as "0 x" throws
						// FormatException. The outer catch handles that case, and no listener is
						// called.
						long returnCode = Convert.ToInt64(status_msg);

						// The enum cast keeps the low 32 bits of the code rather than throwing,
						// so a value such as -1 stays -1.
						SystemDiagnosticsEventArgs diagnosticsEventArgs = new SystemDiagnosticsEventArgs(eventMsg.Time, (ReturnCodeRobAPI)returnCode);
						Delegate[] listeners = null;
						lock(_lockSystemDiagnostics)
						{
							if (_evtSystemDiagnostics != null)
							{
								listeners = _evtSystemDiagnostics.GetInvocationList();
							}
						}
						if( listeners != null)
						{
							// This iterates over the snapshot, so listeners added or removed
							// during the loop do not affect this delivery.
							foreach(Delegate d in listeners)
							{
								SystemDiagnosticsEventHandler diagnosticsEventHandler = (SystemDiagnosticsEventHandler)d;
								try
								{
									diagnosticsEventHandler(null, diagnosticsEventArgs);
								}
								catch(Exception ex)
								{
									ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnSystemDiagnosticsEvent handler", ex);
								}
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnSystemDiagnosticsEvent", ex);
			}
		}

		/// <summary>
		/// The payload has the form "-BackupEvent &lt;status&gt;". Only a status beginning with
		/// "Error" or "Finished" reaches listeners; other statuses and other prefixes are written
		/// to the console.
		/// </summary>
		private static void OnBackupEvent(EventServerMsg eventMsg)
		{
			try
			{
				// Removes event subscription if there are no event handlers
				lock(_lockBackup)
				{
					if ( (_evtBackup == null) || (_evtBackup.Size == 0) )
					{
						if ((_subBackup != null) && (_eServer != null))
							_eServer.Unsubscribe(_subBackup);
						_subBackup = null;
						_evtBackup = null;
					}
				}

				if (_evtBackup != null)
				{
					// Alert to the subscribers
					string event_data = eventMsg.Data;
					const string backup_event = "-BackupEvent ";
					// The two branches below differ only in their arguments and log label. "Error"
					// gives success false with text "Error", and "Finished" gives success true
					// with text "OK". Both carry error code 0.
					if( event_data.StartsWith(backup_event) )
					{
						string backup_event_value = event_data.Remove(0,backup_event.Length);

						int errorCode = 0; // Unknown -- Event'FWU_event_info' doesn't contains error code
						// "Event ""FWU_event_info"" -Src ""RAPID/T_ROB1/BASE"" -TN ""EventLog"" -c 0 -d CheckPointL"
						if(backup_event_value.StartsWith("Error"))
						{
							// The snapshot is taken after the arguments are built, under the same
							// lock that the teardown step uses.
							BackupEventArgs args = new BackupEventArgs(false, "Error", errorCode, eventMsg.Time);
							Delegate[] listeners = null;
							lock(_lockBackup)
							{
								if (_evtBackup != null)
								{
									listeners = _evtBackup.GetInvocationList();
								}
							}
							if( listeners != null)
							{
								foreach(Delegate d in listeners)
								{
									BackupEventHandler eventHandler = (BackupEventHandler)d;
									try
									{
										eventHandler(null, args);
									}
									catch(Exception ex)
									{
										ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnBackupEvent handler Error", ex);
									}
								}
							}
						}
						else if(backup_event_value.StartsWith("Finished"))
						{
							BackupEventArgs args = new BackupEventArgs(true, "OK", errorCode, eventMsg.Time);
							Delegate[] listeners = null;
							lock(_lockBackup)
							{
								if (_evtBackup != null)
								{
									listeners = _evtBackup.GetInvocationList();
								}
							}
							if(listeners != null)
							{
								foreach(Delegate d in listeners)
								{
									BackupEventHandler eventHandler = (BackupEventHandler)d;
									try
									{
										eventHandler(null, args);
									}
									catch(Exception ex)
									{
										ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnBackupEvent handler Finished", ex);
									}
								}
							}
						}
						else
						{
							DclConsole.WriteLine("[Dcl.Controller] INVALID Backup event status: {0}", event_data);
						}
					}
					else
					{
						DclConsole.WriteLine("[Dcl.Controller] INVALID Backup event: {0}", event_data);
					}
				}
				else
				{
					// This message also appears on the first event after the last listener leaves,
					// because the teardown above has just cleared the holder.
					DclConsole.WriteLine("[Dcl.Controller] No subscribers for Backup event...");
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnBackupEvent", ex);
			}
		}

		/// <summary>
		/// Manual-mode privilege requests come through two subscriptions, request and state. Both
		/// are ended together when no listener is left.
		/// </summary>
		private static void OnMastershipRequest(EventServerMsg eventMsg)
		{
			try
			{
				// Removes event subscription if there are no event handlers
				lock(_lockManReqPriv)
				{
					if ( (_evtManRequestPriv == null) || (_evtManRequestPriv.Size == 0) )
					{
						if ((_subManPrivRequest != null) && (_eServer != null))
							_eServer.Unsubscribe(_subManPrivRequest);
						if ((_subManPrivState != null) && (_eServer != null))
							_eServer.Unsubscribe(_subManPrivState);
						_subManPrivState = null;
						_subManPrivRequest = null;
						_evtManRequestPriv = null;
					}
				}

				if (_evtManRequestPriv != null)
				{
					string privilegesData = eventMsg.Data;
					if ( (privilegesData != null) && (privilegesData.Length > 0) )
					{
						string username, locationname, appname, privilegesState;
						username = locationname = appname = string.Empty;

						int requestorId = 0;	// Unknown

						// The "-Req " tag is tried first, and "-State " is used only when it is
						// absent. The requestor id is read only in the "-Req " case, and otherwise
						// it stays 0.
						privilegesState = GetTagData("-Req ", privilegesData);
						if (privilegesState.Length == 0)
						{
							privilegesState = GetTagData("-State ", privilegesData);
						}
						else
						{
							// '-Req ' will always be used for remote (possible error if RemoteSystem service attribute is set to true
							requestorId = Convert.ToInt32(GetTagData("-Uid ", privilegesData));
						}

						Controller.ManualModePrivileges privileges = DRAVEVIO.Robotics.Dcl.Controller.ManualModePrivileges.None;
						// Only "modify", "execute", "cancel" and "none" produce a notification,
						// and the last two both mean None. Pending and short forms are traced and
						// dropped with an early return. Any other value is traced as invalid and
						// also returns before any listener is called.
						switch(privilegesState)
						{
							case "modify":
								privileges = DRAVEVIO.Robotics.Dcl.Controller.ManualModePrivileges.Modify;
								break;
							case "execute":
								privileges = DRAVEVIO.Robotics.Dcl.Controller.ManualModePrivileges.Execute;
								break;
							case "cancel":
							case "none":
								privileges = DRAVEVIO.Robotics.Dcl.Controller.ManualModePrivileges.None;
								break;
							case "pend_mod":
							case "pend_exe":
							case "mod":
							case "exe":
								NetTrace.Write(string.Format("[Dcl.Controller] OnMastershipRequest event: '{0}' ignored... [{1}]\n", privilegesData, Environment.TickCount));
								return;
							default:
								NetTrace.Write(string.Format("[Dcl.Controller] INVALID OnMastershipRequest event: '{0}' .... [{1}]\n", privilegesData, Environment.TickCount));
								return;
						}

						// User, location and application are read only when a privilege is
						// granted, so a None notification carries empty strings. For example, a
						// payload containing "-Req modify -Uid 5" gives Modify with requestor 5.
						if(privileges != DRAVEVIO.Robotics.Dcl.Controller.ManualModePrivileges.None)
						{
							username = GetTagData("-alias ", privilegesData);
							locationname = GetTagData("-loc ", privilegesData);
							appname = GetTagData("-app ", privilegesData);
						}

						MastershipPrivilegesArgs args = new MastershipPrivilegesArgs(username, locationname, appname, requestorId, privileges, eventMsg.Time);
						Delegate[] listeners = null;
						lock(_lockManReqPriv)
						{
							if (_evtManRequestPriv != null)
							{
								listeners = _evtManRequestPriv.GetInvocationList();
							}
						}
						if( listeners != null)
						{
							foreach(Delegate d in listeners)
							{
								MastershipPrivilegesHandler eventHandler = (MastershipPrivilegesHandler)d;
								try
								{
									eventHandler(null, args);
								}
								catch(Exception ex)
								{
									ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnMastershipRequest handler", ex);
								}
							}
						}
					}
					else
					{
						DclConsole.WriteLine("[Dcl.Controller] INVALID RMMPrivileges event: {0}", privilegesData);
					}
				}
				else
				{
					DclConsole.WriteLine("[Dcl.Controller] No subscribers for RMMPrivileges event...");
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnMastershipRequest", ex);
			}
		}


		/// <summary>
		/// This handler is shared by the CFG, RAPID and MOTION subscriptions. The res parameter
		/// tells listeners which domain the message came from, and all three subscriptions are
		/// ended together in teardown.
		/// </summary>
		private static void OnMastershipChanged(MastershipResource res, EventServerMsg eventMsg)
		{
			try
			{
				// Removes event subscription if there are no event handlers
				lock(_lockMastershipChange)
				{
					if ( (_evtMastership == null) || (_evtMastership.Size == 0) )
					{
						if ((_subMasterCFG != null) && (_eServer != null))
							_eServer.Unsubscribe(_subMasterCFG);
						if ((_subMasterRAPID != null) && (_eServer != null))
							_eServer.Unsubscribe(_subMasterRAPID);
						if ((_subMasterMOTION != null) && (_eServer != null))
							_eServer.Unsubscribe(_subMasterMOTION);
						_subMasterCFG = null;
						_subMasterRAPID = null;
						_subMasterMOTION = null;
						_evtMastership = null;
					}
				}

				if (_evtMastership != null)
				{
					string masterStatusData = eventMsg.Data;
					if ( (masterStatusData != null) && (masterStatusData.Length > 0) )
					{
						// "-Status " values map to Remote, Local or None. An unrecognised or
						// missing status stays None, and listeners are still notified.
						string statusData = GetTagData("-Status ", masterStatusData);
						MastershipStatus status = DRAVEVIO.Robotics.Dcl.MastershipStatus.None;
						switch(statusData)
						{
							case "HeldRemote":
								status = DRAVEVIO.Robotics.Dcl.MastershipStatus.Remote;
								break;
							case "HeldLocal":
								status = DRAVEVIO.Robotics.Dcl.MastershipStatus.Local;
								break;
							case "NoMaster":
								status = DRAVEVIO.Robotics.Dcl.MastershipStatus.None;
								break;
							default:
								break;
						}

						string uidString;
						int uid;
						uidString = GetTagData("-Uid ", masterStatusData);
						// A missing "-Uid " tag gives uid 0. A non-numeric uid throws, the outer
						// catch handles it, and nothing is delivered.
						if (uidString == string.Empty)
						{
							uid = 0;	// No uid
						}
						else
						{
							uid = Convert.ToInt32(uidString);
						}

						// Unlike the other argument objects, this one is not given the event time.
						MastershipArgs args = new MastershipArgs(status, uid, res);
						Delegate[] listeners = null;
						lock(_lockMastershipChange)
						{
							if (_evtMastership != null)
							{
								listeners = _evtMastership.GetInvocationList();
							}
						}
						if( listeners != null)
						{
							foreach(Delegate d in listeners)
							{
								MastershipChangeHandler eventHandler = (MastershipChangeHandler)d;
								try
								{
									eventHandler(null, args);
								}
								catch(Exception ex)
								{
									ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnMastershipChanged handler", ex);
								}
							}
						}
					}
					else
					{
						DclConsole.WriteLine("[Dcl.Controller] INVALID CFGMastershipChange event: {0}", masterStatusData);
					}
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnMastershipChanged", ex);
			}
		}

		/// <summary>
		/// The server callback takes only the message, so each of these three wrappers binds one
		/// MastershipResource and forwards to the shared handler.
		/// </summary>
		private static void OnMasterCFGChanged(EventServerMsg eventMsg)
		{
			try
			{
				OnMastershipChanged(MastershipResource.Cfg, eventMsg);
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnMasterCFGChanged", ex);
			}
		}

		private static void OnMasterRAPIDChanged(EventServerMsg eventMsg)
		{
			try
			{
				OnMastershipChanged(MastershipResource.Rapid, eventMsg);
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnMasterRAPIDChanged", ex);
			}
		}

		private static void OnMasterMOTIONChanged(EventServerMsg eventMsg)
		{
			try
			{
				OnMastershipChanged(MastershipResource.Motion, eventMsg);
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException("Dcl.Controller/Controller.cs", "OnMasterMOTIONChanged", ex);
			}
		}


		// Utility methods

		/// <summary>Gets Tag data: '-Tag data'
		/// </summary>
		/// <param name="Tag">Specifies the specific tag </param>
		/// <param name="Msg">Message containing the tag and data </param>
		/// <returns>The tag data associated with the specific tag</returns>
		private static string GetTagData(string Tag, string Msg)
		{
			// The method returns the value after the first occurrence of Tag. If that value starts
			// with a double quote, it takes the text up to the next quote or the end of the
			// string. Otherwise it takes the text up to the first space. For example, tag "-Uid "
			// in "-Uid 12 -x" gives "12", and tag "-app " in "-app \"My App\" -x" gives "My App".
			string data = string.Empty;
			try
			{
				int pos = Msg.IndexOf(Tag);
				if(pos >= 0)
				{
					string data_substr = Msg.Substring(pos);
					// remove the tag and get the xx part
					string after_tag = data_substr.Remove(0,Tag.Length);
					// If the tag ends the message, the remainder is empty and indexing it throws.
					// Control then goes to the catch block, which calls
					// ExceptionHelp.GenerateException.
					if(after_tag[0] == '"')
					{
						int i = 1;
						while(i < after_tag.Length && after_tag[i] != '"')
						{
							++i;
						}
						// An empty quoted value "" leaves i at 1, so the result stays empty.
						if(i > 1)
							data = after_tag.Substring(1,i-1);
					}
					else
					{
						string[] info = after_tag.Split(' ');
						data = info[0];
					}
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException("Dcl.Controller/Controller.cs", "GetTagData", ex);
			}
			return data;
		}
		#endregion
		#endregion

		#region Events

		/// <summary>Occurs when the controller mastership is changed. Access Control Method.
		/// </summary>
		/// <overloads> This event has two overloads:</overloads>
		public event MastershipChangeHandler MastershipChange
		{
			// Everything runs under _lockMastershipChange, so it cannot interleave with the
			// teardown in OnMastershipChanged. If _eServer is null, the listener is not stored at
			// all.
			add
			{
				try
				{
					// We don't care if the server is not available!
					lock(_lockMastershipChange)
					{
						if (_eServer != null)
						{
							if(_evtMastership == null)
							{
								// The first listener creates three subscriptions to
								// CurrentMasterUid, one per domain. They are built with the same
								// interval, filter and priority, and each one is routed to its
								// wrapper.
								_subMasterCFG = new DataSubscription(base.Url, "CurrentMasterUid", "-Domain CFG",
									true, new EventServerHandler(OnMasterCFGChanged),
									1000u, EventFilter.Value, EventPriority.High);
								_subMasterRAPID = new DataSubscription(base.Url, "CurrentMasterUid", "-Domain RAPID",
									true, new EventServerHandler(OnMasterRAPIDChanged),
									1000u, EventFilter.Value, EventPriority.High);
								_subMasterMOTION = new DataSubscription(base.Url, "CurrentMasterUid", "-Domain MOTION",
									true, new EventServerHandler(OnMasterMOTIONChanged),
									1000u, EventFilter.Value, EventPriority.High);
								try
								{
									// If the second or third Subscribe throws, the earlier ones
									// are ended, and the exception is rethrown to the caller.
									_eServer.Subscribe(ref _subMasterCFG);
									_eServer.Subscribe(ref _subMasterRAPID);
									_eServer.Subscribe(ref _subMasterMOTION);
									try
									{
										// The holder is created only after all three subscriptions
										// succeed. If creating it or adding the listener throws
										// GeneralException, the subscriptions are ended and the
										// fields cleared. The exception is only traced, so the
										// caller's add leaves no listener behind.
										_evtMastership = new StaticDelegate<MastershipChangeHandler>();
										_evtMastership.Add(this, value);
							   		}
									catch(GeneralException ex)
									{
										_eServer.Unsubscribe(_subMasterCFG);
										_eServer.Unsubscribe(_subMasterRAPID);
										_eServer.Unsubscribe(_subMasterMOTION);
										_subMasterCFG = null;
										_subMasterRAPID = null;
										_subMasterMOTION = null;
										_evtMastership = null;
										ExceptionHelp.TraceHandledSystemExceptions(this, "add CFGMastershipChange", ex);
									}
								}
								catch(GeneralException ex)
								{
									_eServer.Unsubscribe(_subMasterCFG);
									_eServer.Unsubscribe(_subMasterRAPID);
									_eServer.Unsubscribe(_subMasterMOTION);
									ExceptionHelp.ReThrowException(this, "add CFGMastershipChange", ex);
								}
							}
							else
							{
								// Later listeners join the existing holder and reuse the three
								// subscriptions. Because the fields are static, the subscriptions
								// are shared by every Controller instance.
								_evtMastership.Add(this, value);
							}
						}
					}
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(this, "add CFGMastershipChange", ex);
				}
			}
			remove
			{
				try
				{
					// We don't care if the server is not available!
					lock(_lockMastershipChange)
					{
						if (_evtMastership != null)
						{
							_evtMastership.Remove(this, value);
							if ( _evtMastership.Size < 1 )
							{
								_evtMastership = null;
							}
						}
						if (_evtMastership == null)
						{
							if (_eServer != null)
							{
								if(_subMasterCFG != null)
								{
									_eServer.Unsubscribe(_subMasterCFG);
								}
								if(_subMasterRAPID != null)
								{
									_eServer.Unsubscribe(_subMasterRAPID);
								}
								if(_subMasterMOTION != null)
								{
									_eServer.Unsubscribe(_subMasterMOTION);
								}
							}
							// The fields are cleared even when _eServer is null, so the next add
							// builds fresh subscriptions.
							_subMasterCFG = null;
							_subMasterRAPID = null;
							_subMasterMOTION = null;
						}
					}
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(this, "remove CFGMastershipChange", ex);
				}
			}
		}
		#endregion
	}
}
