/*
 * Tests the safety controller's configuration, mode, IO configuration and supervision status. Each
 * instance has its own temporary folder. Dispose first resets the safety controller to factory
 * default, so a configuration loaded, validated or locked in one test does not carry into the
 * next. It then logs off through the base class and deletes the folder.
 */
using System;
using System.IO;
using DRAVEVIO.Robotics.Dcl;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.Tests
{
	public class SafetyTests : AdminTest
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "dcl-tests-" + Guid.NewGuid().ToString("N"));

		public SafetyTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public override void Dispose()
		{
			_c.ResetSafetyControllerToFactoryDefault();
			base.Dispose();
			Directory.Delete(_dir, true);
		}

		private CurrentConfigStatus Status()
		{
			// The starting Mismatch value is always overwritten by the ref call.
			CurrentConfigStatus status = CurrentConfigStatus.Mismatch;
			_c.GetSafetyConfigStatus(ref status);
			return status;
		}

		[Fact]
		public void SafetyConfiguration()
		{
			string file = Path.Combine(_dir, "cell.sxml");
			// Any three bytes are accepted. The loaded configuration takes its name from the file
			// name and its creator from the logged-on user, and gets a 32-digit uppercase hex
			// checksum.
			File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
			Assert.Equal(0, _c.LoadSafetyConfigurationFile(file));
			SafetyConfiguration loaded = _c.GetSafetyConfigurationInformation();
			Assert.Equal("cell.sxml", loaded.SafetyUniqueName);
			Assert.Equal(LogonTests.Admin, loaded.SafetyCreatedBy);
			Assert.Matches("^[0-9A-F]{32}$", loaded.SafetyCheckSum);
			Assert.Equal(CurrentConfigStatus.Loaded, Status());

			// Changing one byte and loading again changes the checksum.
			File.WriteAllBytes(file, new byte[] { 1, 2, 4 });
			_c.LoadSafetyConfigurationFile(file);
			Assert.NotEqual(loaded.SafetyCheckSum, _c.GetSafetyConfigurationInformation().SafetyCheckSum);
			// Locking before validating returns a negative code. After validating, locking
			// succeeds and both names are recorded.
			Assert.True(_c.SetSafetyConfigurationLocked("Validator") < 0);
			Assert.Equal(0, _c.SetSafetyConfigurationValidated("Validator"));
			Assert.Equal(0, _c.SetSafetyConfigurationLocked("Locker"));
			SafetyConfiguration locked = _c.GetSafetyConfigurationInformation();
			Assert.Equal(new[] { "Validator", "Locker" }, new[] { locked.SafetyValidatedBy, locked.SafetyLockedBy });
			Assert.Equal(CurrentConfigStatus.Locked, Status());
			LoadOperationStatus load = LoadOperationStatus.Error;
			_c.GetLoadOperationStatus(ref load);
			// While locked, the load operation status reads Declined.
			Assert.Equal(LoadOperationStatus.Declined, load);
			// Unlocking and then clearing validation brings the status back to Loaded.
			_c.SetSafetyConfigurationUnLocked();
			_c.SetSafetyConfigurationNotValidated();
			Assert.Equal(CurrentConfigStatus.Loaded, Status());
			_c.ResetSafetyControllerToFactoryDefault();
			// After the reset no configuration is loaded and the information is null. Loading a
			// file that does not exist returns a negative code.
			Assert.Null(_c.GetSafetyConfigurationInformation());
			Assert.True(_c.LoadSafetyConfigurationFile(Path.Combine(_dir, "missing.sxml")) < 0);
		}

		[Fact]
		public void SafetyMode()
		{
			Events<Controller.SafetyModeTypeArgs> modes = new Events<Controller.SafetyModeTypeArgs>();
			Controller.SafetyModeChangeHandler handler = modes.Add;
			_c.SafetyModeChange += handler;
			try
			{
				// The first event after subscribing carries the current ActiveMode.
				modes.Next(e => e.SafetyMode == SafetyModeStatus.ActiveMode);
				Assert.Equal(0, _c.SetCommissioningMode());
				modes.Next(e => e.SafetyMode == SafetyModeStatus.CommissioningMode);
				_c.SetServiceMode();
				SafetyModeStatus mode = SafetyModeStatus.Error;
				_c.GetSafetyModeStatus(ref mode);
				Assert.Equal(SafetyModeStatus.ServiceMode, mode);
				// After SetSafetySupervisionMode, the combined status call reports ActiveMode.
				_c.SetSafetySupervisionMode();
				CurrentConfigStatus config = CurrentConfigStatus.Mismatch;
				LoadOperationStatus load = LoadOperationStatus.Error;
				Assert.Equal(0, _c.GetSafetyControllerStatus(ref config, ref mode, ref load));
				Assert.Equal(SafetyModeStatus.ActiveMode, mode);
				// Drive module 0 syncs and returns 0; module 7 returns a negative code.
				Assert.Equal(0, _c.SyncSoftware(0));
				Assert.True(_c.SyncSoftware(7) < 0);
			}
			finally
			{
				_c.SafetyModeChange -= handler;
			}
		}

		[Fact]
		public void IOConfiguration()
		{
			// The IO configuration reported is the factory one, locked by Factory.
			IOConfiguration io = _c.GetSafetyIOConfigurationInformation();
			Assert.Equal("SafetyIO.xml", io.IoUniqueName);
			Assert.Equal("Factory", io.IoLockedBy);
			Assert.Matches("^[0-9A-F]{32}$", io.IoCheckSum);
			Assert.NotNull(_c.GetSafetyIOLockedInformation());
			Assert.NotNull(_c.GetSafetyIOValidatedInformation());

			Events<Controller.ConnectionArgs> net = new Events<Controller.ConnectionArgs>();
			Controller.ConnectionHandler handler = net.Add;
			_c.NetConnection += handler;
			// The test never creates this file, yet the call returns details and restarts the
			// network connection: Restarting comes first, and the next event is Connected.
			Assert.NotNull(_c.LoadIOXMLFileDetails(Path.Combine(_dir, "io.xml")));
			net.Next(e => e.Status == ConnectionStatus.Restarting);
			Assert.Equal(ConnectionStatus.Connected, net.Next(e => true).Status);
			_c.NetConnection -= handler;
		}

		[Fact]
		public void SupervisionStatus()
		{
			// A new status reports DriveModuleId 0 until filled. After SyncSoftware(0), the query
			// for module 1 fills it, and module 2 returns a negative code.
			SupervisionStatus status = new SupervisionStatus();
			Assert.Contains("DriveModuleId: 0", status.ToString());
			_c.SyncSoftware(0);
			Assert.Equal(0, _c.GetSafetySupervisionStatus(1, true, ref status));
			Assert.Equal(1, status.DriveModuleId);
			Assert.True(status.IsSynchronized);
			Assert.Equal(6, status.GetAxesPositions().Length);
			Assert.Equal(new[] { 515.0, 0, 712 }, status.GetTCP());
			Assert.Equal(new[] { 374.0, 0, 630 }, status.GetFlangePosition());
			Assert.Equal(4, status.GetFlangeOrientation().Length);
			Assert.False(status.HasViolation(SupervisionType.ToolPositionSupervision));
			Assert.Contains("DriveModuleId: 1", status.ToString());
			Assert.True(_c.GetSafetySupervisionStatus(2, true, ref status) < 0);
		}
	}
}
