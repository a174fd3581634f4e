/*
 * Tests connecting, logon, user grants and the command channel. Each test creates its own
 * Controller instances instead of using AdminTest. The assembly attribute turns off parallel test
 * runs for all test classes. These tests change static DclBase settings (ControllerUrl, AutoLogin,
 * ClientID) that every Controller shares, so parallel runs would interfere.
 */
using System;
using System.Threading;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Dcl.Tests
{
	public class LogonTests
	{
		internal const string Admin = "Admin";
		internal const string AdminPassword = "robotics";

		private static string CurrentUser(Controller c)
		{
			string user;
			c.GetCurrentUser(out user);
			return user;
		}

		[Fact]
		public void ConnectAutoLoginAndDisconnectWithTheLastInstance()
		{
			// The URL is saved so it can be set back after the invalid-URL case.
			string url = DclBase.ControllerUrl;
			DclBase.AutoLogin = true;
			try
			{
				DclBase.ControllerUrl = "/nowhere";
				// A Controller built for an unknown URL throws in its constructor, with
				// INVALID_PARAMETERS as the HResult.
				Assert.Equal((int)ReturnCodeRobAPI.INVALID_PARAMETERS, Assert.Throws<GeneralException>(() => new Controller()).HResult);
				DclBase.ControllerUrl = url;
				Controller first = new Controller();
				Controller second = new Controller();
				Assert.True(first.ReConnect());
				Assert.Equal(ControllerType.VC, first.Type);
				// With AutoLogin on, each new Controller is logged on as Default User. Disposing
				// the first instance leaves the second logged on.
				Assert.Equal("Default User", CurrentUser(first));
				first.Dispose();
				Assert.Equal("Default User", CurrentUser(second));
				second.Dispose();
				// Only after the last instance is disposed does GetCurrentUser return an empty
				// string. A new instance then logs on again.
				Assert.Equal(string.Empty, CurrentUser(second));
				using (Controller again = new Controller())
				{
					Assert.Equal("Default User", CurrentUser(again));
				}
			}
			finally
			{
				// AutoLogin is static, so it is turned back off here even when an assertion fails.
				// Otherwise later tests would start logged on.
				DclBase.AutoLogin = false;
			}
		}

		[Fact]
		public void LogonRegistersTheClientAndLogOffEndsIt()
		{
			using (Controller c = new Controller())
			{
				c.Logon(Admin, AdminPassword);
				// Logon sets the static ClientID to a nonzero value. It also replaces the URL with
				// "/" plus a 36-character GUID-style id and copies it into DclBase.ControllerUrl.
				Assert.NotEqual(0u, DclBase.ClientID);
				Assert.Matches("^/[0-9A-F-]{36}$", c.Url);
				Assert.Equal(c.Url, DclBase.ControllerUrl);
				Assert.Equal(Admin, CurrentUser(c));
				Assert.Equal(new object[] { "Default User", Admin }, c.GetUserList().ToArray());
				c.LogOff();
				Assert.Equal(string.Empty, CurrentUser(c));
			}
		}

		[Fact]
		public void LogonAndLogOffRefusals()
		{
			using (Controller c = new Controller())
			{
				Assert.Equal((int)ReturnCodeRobAPI.UNKNOWN_USER,
					Assert.Throws<GeneralException>(() => c.Logon("Nobody", "x")).HResult);
				Assert.Equal((int)ReturnCodeRobAPI.INVALID_PASSWORD,
					Assert.Throws<GeneralException>(() => c.Logon(Admin, "wrong")).HResult);
				// LogOff without a logon throws NOT_LOGGED_ON.
				Assert.Equal((int)ReturnCodeRobAPI.NOT_LOGGED_ON,
					Assert.Throws<GeneralException>(() => c.LogOff()).HResult);
			}
		}

		[Fact]
		public void GrantsFollowTheUserLoggedOn()
		{
			using (Controller c = new Controller())
			{
				c.Logon("Default User", "<default-password>");
				Controller.Grant grant;
				Assert.True(c.GetUserGrant(UASGrant.BackupAndSave, out grant));
				Assert.Equal(UASGrant.BackupAndSave, grant.GrantValue);
				// GetUserGrant accepts an enum or a string and returns false for a grant the user
				// lacks. CheckUASRights returns null in that case, otherwise an entry whose Value
				// is "read" for Default User and "full" for Admin.
				Assert.False(c.GetUserGrant("UAS_CFG_WRITE", out grant));
				Assert.Null(c.CheckUASRights(UASGrant.ModifyConfiguration));
				Assert.Equal("read", c.CheckUASRights("UAS_APP_OPERATOR_VIEW").Value);
				Assert.Equal(5, c.GetUserGrants(string.Empty).Length);
				c.LogOff();
				// After LogOff the rights check throws instead of returning null.
				Assert.Throws<GeneralException>(() => c.CheckUASRights("UAS_APP_OPERATOR_VIEW"));

				c.Logon(Admin, AdminPassword);
				Assert.NotNull(c.CheckUASRights(UASGrant.ModifyConfiguration));
				Assert.Equal("full", c.CheckUASRights("UAS_APP_OPERATOR_VIEW").Value);
				Assert.Equal(14, c.GetUserGrants(string.Empty).Length);
				Assert.Equal("UAS_SAFETY_CONFIG", Controller.ConvertUASGrantToUASString(UASGrant.SafetyControllerConfiguration));
				Assert.Equal(UASGrant.SafetyControllerConfiguration, Controller.ConvertUASStringToUASGrant("UAS_SAFETY_CONFIG"));
				c.LogOff();
			}
		}

		[Fact]
		public void ChannelDeliversEventsAndCommandReplies()
		{
			string reply;
			using (Controller c = new Controller())
			{
				c.Logon(Admin, AdminPassword);
				Controller.StateType state = Controller.StateType.Unknown;
				ManualResetEventSlim got = new ManualResetEventSlim();
				// Nothing is changed after subscribing, so the event that arrives within five
				// seconds is sent on subscription and carries the current state.
				Controller.StateChangeHandler handler = (s, e) => { state = e.State; got.Set(); };
				c.StateChange += handler;
				Assert.True(got.Wait(5000));
				Assert.Equal(Controller.StateType.MotorsOff, state);
				c.StateChange -= handler;

				Assert.Equal("6.15.2", c.VersionName);
				// CallCmdServer is static and returns a positive value on success. After LogOff,
				// and outside the using block, it still answers through the static URL.
				Assert.True(Controller.CallCmdServer(c.Url, "VersionName", string.Empty, out reply) > 0);
				Assert.Equal("-ver 6.15.2", reply);
				c.LogOff();
			}
			Assert.True(Controller.CallCmdServer(DclBase.ControllerUrl, "VersionName", string.Empty, out reply) > 0);
			Assert.Equal("-ver 6.15.2", reply);
		}
	}
}
