/*
 * Tests operating mode, controller state, speed ratio, mastership, manual-mode privileges and a
 * warm restart on a controller logged on as Admin. Most tests subscribe an Events queue, act on
 * the controller and then wait for a matching event. Handlers are kept in locals so the same
 * delegate can be removed at the end. Tests that change the mode, speed or privileges put back
 * Auto and 100 % in finally blocks, so later tests start from those values.
 */
using System;
using System.Linq;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.Tests
{
	public class ModeTests : AdminTest
	{
		/// <summary>
		/// Asking for Auto only reaches AutoChange; the acknowledge finishes the switch, as
		/// OperatingMode checks below show.
		/// </summary>
		private void BackToAuto()
		{
			_c.SetOperationMode(Controller.OperatingModeType.Auto);
			_c.AcknowledgeAutoChange();
		}

		[Fact]
		public void OperatingMode()
		{
			Events<Controller.OperatingModeTypeArgs> modes = new Events<Controller.OperatingModeTypeArgs>();
			Controller.OperatingModeChangeHandler handler = modes.Add;
			_c.OperatingModeChange += handler;
			try
			{
				// The first event after subscribing carries the current mode, Auto. Waiting for it
				// here empties the queue, so later waits see only changes.
				modes.Next(e => e.OperatingMode == Controller.OperatingModeType.Auto);
				// With the speed at 50 %, the manual-mode event that follows lists a SpeedOverride
				// auto condition.
				_c.SpeedRatio = 50;
				Assert.Equal(0, _c.SetOperationMode(Controller.OperatingModeType.ManualReducedSpeed));
				Controller.OperatingModeTypeArgs manual = modes.Next(e => e.OperatingMode == Controller.OperatingModeType.ManualReducedSpeed);
				Assert.Contains(manual.AutoConditions, a => a.Type == AutoConditionType.SpeedOverride);

				Controller.OperatingModeType mode = Controller.OperatingModeType.Unknown;
				AutoCondition[] conditions = null;
				ExecutionCycle cycle = ExecutionCycle.AsIs;
				// All three ref values are overwritten. The conditions come back in the order
				// SpeedOverride, RunMode, and the cycle is Once.
				_c.GetOperatingMode(ref mode, ref conditions, ref cycle);
				Assert.Equal(Controller.OperatingModeType.ManualReducedSpeed, mode);
				Assert.Equal(new[] { AutoConditionType.SpeedOverride, AutoConditionType.RunMode }, conditions.Select(a => a.Type));
				Assert.Equal(ExecutionCycle.Once, cycle);

				// ManualFullSpeed stays in ManualFullSpeedChange until acknowledged. Auto likewise
				// stays in AutoChange until AcknowledgeAutoChange.
				_c.SetOperationMode(Controller.OperatingModeType.ManualFullSpeed);
				Assert.Equal(Controller.OperatingModeType.ManualFullSpeedChange, _c.OperatingMode);
				_c.AcknowledgeManualFullSpeedChange();
				Assert.Equal(Controller.OperatingModeType.ManualFullSpeed, _c.OperatingMode);
				_c.SetOperationMode(Controller.OperatingModeType.Auto);
				Assert.Equal(Controller.OperatingModeType.AutoChange, _c.OperatingMode);
				_c.AcknowledgeAutoChange();
				modes.Next(e => e.OperatingMode == Controller.OperatingModeType.Auto);

				// Lock and unlock return status codes instead of throwing. With pin 1234 locked, a
				// mode change and an unlock with 4321 both return negative values, and only 1234
				// unlocks.
				Assert.Equal(0, _c.LockOperationMode(1234));
				Assert.Equal(Controller.OperatingModeLockStateType.Locked, _c.OperatingModeLockState);
				Assert.True(_c.SetOperationMode(Controller.OperatingModeType.ManualReducedSpeed) < 0);
				Assert.True(_c.UnLockOperationMode(4321) < 0);
				Assert.Equal(0, _c.UnLockOperationMode(1234));
				// With true, LockOperationModeEx gives PermanentLock, yet UnLockOperationMode with
				// the same pin still ends in UnLocked.
				_c.LockOperationModeEx(77, true);
				Assert.Equal(Controller.OperatingModeLockStateType.PermanentLock, _c.OperatingModeLockState);
				_c.UnLockOperationMode(77);
				Assert.Equal(Controller.OperatingModeLockStateType.UnLocked, _c.OperatingModeLockState);
				// Acknowledging when no change is pending throws. The two acknowledges report
				// different codes.
				Assert.Equal((int)ReturnCodeRobAPI.NOT_IN_AUTO_MODE, Code(() => _c.AcknowledgeAutoChange()));
				Assert.Equal((int)ReturnCodeRobAPI.NOT_IN_MANUAL_MODE, Code(() => _c.AcknowledgeManualFullSpeedChange()));
			}
			finally
			{
				_c.OperatingModeChange -= handler;
				// 100 is set back here even when an assertion fails.
				_c.SpeedRatio = 100;
			}
		}

		[Fact]
		public void ControllerState()
		{
			Events<Controller.StateTypeArgs> states = new Events<Controller.StateTypeArgs>();
			Events<Controller.EnergyStateArgs> energy = new Events<Controller.EnergyStateArgs>();
			Controller.StateChangeHandler handler = states.Add;
			Controller.EnergyStateChangeHandler energyHandler = energy.Add;
			_c.StateChange += handler;
			_c.EnergyStateChange += energyHandler;
			Assert.Equal(Controller.StateType.MotorsOff, _c.State);
			Assert.Equal(0, _c.SetControllerState(Controller.StateType.MotorsOn));
			states.Next(e => e.State == Controller.StateType.MotorsOn);
			Assert.Equal(Controller.StateType.MotorsOn, _c.State);
			// The keyless call also returns 0, and its MotorsOff event is awaited like the one for
			// MotorsOn.
			Assert.Equal(0, _c.SetControllerStateKeyLess(Controller.StateType.MotorsOff));
			states.Next(e => e.State == Controller.StateType.MotorsOff);
			Assert.Equal(SystemEnergyState.NotPaused, _c.EnergyState);
			// The energy event arrives without any change being made, carrying the current
			// NotPaused state.
			Assert.Equal(SystemEnergyState.NotPaused, energy.Next(e => true).State);
			Assert.Equal(CollisionDetectState.Init, _c.CollisionDetectionState);
			_c.AcknowledgeCollisionDetect();
			_c.StateChange -= handler;
			_c.EnergyStateChange -= energyHandler;
		}

		[Fact]
		public void SpeedRatio()
		{
			Events<Controller.SpeedTypeArgs> speeds = new Events<Controller.SpeedTypeArgs>();
			Controller.SpeedChangeHandler handler = speeds.Add;
			_c.SpeedRatioChange += handler;
			_c.SpeedRatio = 40;
			speeds.Next(e => e.SpeedRatio == 40);
			Assert.Equal(40, _c.SpeedRatio);
			// 100 is accepted and 101 is refused with ArgumentOutOfRangeException. No
			// SpeedRatioChange is awaited for the refused value.
			Assert.Throws<ArgumentOutOfRangeException>(() => _c.SpeedRatio = 101);
			_c.SpeedRatio = 100;
			_c.SpeedRatioChange -= handler;
		}

		[Fact]
		public void Mastership()
		{
			Events<Controller.MastershipArgs> changes = new Events<Controller.MastershipArgs>();
			Controller.MastershipChangeHandler handler = changes.Add;
			_c.MastershipChange += handler;
			// The second connection stays open until the end of this block and is disconnected
			// before the handler is removed.
			using (OtherClient other = new OtherClient())
			{
				_c.RequestMaster(MastershipResource.Rapid);
				// The event for this client's own Rapid request has status Remote. Its UserID
				// equals the static ClientID cast to int.
				Controller.MastershipArgs held = changes.Next(e => e.Resource == MastershipResource.Rapid && e.MasterStatus == MastershipStatus.Remote);
				Assert.Equal((int)DclBase.ClientID, held.UserID);
				Assert.True(_c.IsMaster(MastershipResource.Rapid));
				MastershipStatus status = MastershipStatus.None;
				string user = null, location = null, application = null;
				bool me = false;
				// The holder is reported as the logged-on alias, the machine name and the name of
				// the current process.
				_c.GetCurrentMaster(MastershipResource.Rapid, ref status, ref user, ref location, ref application, ref me);
				Assert.Equal(new[] { LogonTests.Admin, Environment.MachineName, System.Diagnostics.Process.GetCurrentProcess().ProcessName },
					new[] { user, location, application });

				// The other client's native calls return codes instead of throwing. It is refused
				// Rapid, which this client holds, but gets Cfg, so this client's own Cfg request
				// then throws the same code.
				Assert.Equal((int)ReturnCodeRobAPI.MASTERSHIP_RESOURCE_ALREADY_CONTROLLED, OtherClient.RequestMaster(other.Client, MastershipResource.Rapid));
				Assert.Equal(0, OtherClient.RequestMaster(other.Client, MastershipResource.Cfg));
				Assert.Equal((int)ReturnCodeRobAPI.MASTERSHIP_RESOURCE_ALREADY_CONTROLLED, Code(() => _c.RequestMaster(MastershipResource.Cfg)));
				// A plain release of Cfg, which the other client holds, leaves IsMaster false. The
				// overload with true is followed by a Cfg event with status None.
				_c.ReleaseMaster(MastershipResource.Cfg);
				Assert.False(_c.IsMaster(MastershipResource.Cfg));
				_c.ReleaseMaster(MastershipResource.Cfg, true);
				changes.Next(e => e.Resource == MastershipResource.Cfg && e.MasterStatus == MastershipStatus.None);

				_c.ReleaseMaster(MastershipResource.Rapid);
				changes.Next(e => e.Resource == MastershipResource.Rapid && e.MasterStatus == MastershipStatus.None);
				Assert.False(_c.IsMaster(MastershipResource.Rapid));
			}
			_c.MastershipChange -= handler;
		}

		[Fact]
		public void ManualModePrivileges()
		{
			Events<Controller.MastershipPrivilegesArgs> requests = new Events<Controller.MastershipPrivilegesArgs>();
			Controller.MastershipPrivilegesHandler handler = requests.Add;
			_c.MasterShipOtherClient += handler;
			// In manual reduced speed, a Rapid mastership request raises MasterShipOtherClient
			// asking for Modify privileges. GetPendingRMMPRequest returns the same client, alias,
			// location and application.
			_c.SetOperationMode(Controller.OperatingModeType.ManualReducedSpeed);
			try
			{
				_c.RequestMaster(MastershipResource.Rapid);
				Controller.MastershipPrivilegesArgs request = requests.Next(e => true);
				Assert.Equal(Controller.ManualModePrivileges.Modify, request.Privileges);
				Assert.Equal((int)DclBase.ClientID, request.UserID);
				Assert.Equal(LogonTests.Admin, request.UserAlias);
				Controller.MastershipPrivilegesArgs pending = _c.GetPendingRMMPRequest();
				Assert.Equal(new object[] { request.UserID, request.UserAlias, request.Location, request.Appl },
					new object[] { pending.UserID, pending.UserAlias, pending.Location, pending.Appl });

				// Granting Execute and then denying each raise one more event, carrying Execute
				// and then None.
				_c.GrantManualModePrivileges(request.UserID, Controller.ManualModePrivileges.Execute);
				Assert.Equal(Controller.ManualModePrivileges.Execute, requests.Next(e => true).Privileges);
				_c.DenyManualModePrivileges(request.UserID);
				Assert.Equal(Controller.ManualModePrivileges.None, requests.Next(e => true).Privileges);
				_c.ReleaseMaster(MastershipResource.Rapid);
			}
			finally
			{
				_c.MasterShipOtherClient -= handler;
				BackToAuto();
			}
		}

		[Fact]
		public void Restart()
		{
			Events<Controller.ConnectionArgs> connection = new Events<Controller.ConnectionArgs>();
			Events<Controller.ConnectionArgs> net = new Events<Controller.ConnectionArgs>();
			Controller.ConnectionHandler connectionHandler = connection.Add, netHandler = net.Add;
			_c.Connection += connectionHandler;
			_c.NetConnection += netHandler;
			// A warm start is seen on both events: Connection goes Disconnected then Connected,
			// and NetConnection goes Restarting then Connected. The Admin logon survives it.
			_c.Restart(Controller.RestartModeType.WarmStart);
			connection.Next(e => e.Status == ConnectionStatus.Disconnected);
			connection.Next(e => e.Status == ConnectionStatus.Connected);
			net.Next(e => e.Status == ConnectionStatus.Restarting);
			net.Next(e => e.Status == ConnectionStatus.Connected);
			string user;
			_c.GetCurrentUser(out user);
			Assert.Equal(LogonTests.Admin, user);
			_c.Connection -= connectionHandler;
			_c.NetConnection -= netHandler;
		}
	}
}
