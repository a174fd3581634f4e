/*
 * Covers backup, restore, diagnostics, storage devices, safety-controller units and the system
 * inbox on a controller logged on as Admin. Each test instance has its own temporary folder,
 * created in the constructor and deleted in Dispose. BackupFinished feeds one Events queue, so
 * MakeBackup and the restore steps block until the controller reports that a started operation has
 * finished. Dispose removes the handler first, then lets the base class log off and dispose the
 * controller, and deletes the folder last.
 */
using System;
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.Tests
{
	public class BackupTests : AdminTest
	{
		/// <summary>
		/// The GUID in "N" format (32 hex digits, no hyphens) gives every instance a folder of its
		/// own, so instances never share files.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "dcl-tests-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Backups, restores and restore checks all report here, and every wait takes the next
		/// event whatever it holds. Each started operation must therefore have its event taken
		/// before the next one starts, or a later wait would get an older completion.
		/// </summary>
		private readonly Events<Controller.BackupEventArgs> _finished = new Events<Controller.BackupEventArgs>();

		public BackupTests()
		{
			Directory.CreateDirectory(_dir);
			_c.BackupFinished += _finished.Add;
		}

		public override void Dispose()
		{
			_c.BackupFinished -= _finished.Add;
			base.Dispose();
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// Backup returns while the work is still running: BackupInProgress is true right after the
		/// call and false once the finished event has arrived. That event is awaited for up to ten
		/// seconds.
		/// </summary>
		private string MakeBackup(string name)
		{
			string dir = Path.Combine(_dir, name);
			_c.Backup(dir);
			Assert.True(_c.BackupInProgress);
			Assert.True(_finished.Next(e => true).Succeeded);
			Assert.False(_c.BackupInProgress);
			return dir;
		}

		[Fact]
		public void Backup()
		{
			// A second backup in the same session checks that the controller is free again once
			// the first has finished.
			MakeBackup("first");
			string dir = MakeBackup("backup");
			Assert.Contains("id=", File.ReadAllText(Path.Combine(dir, "BACKINFO.txt")));
		}

		[Fact]
		public void Restore()
		{
			string name = _c.Name;
			string dir = MakeBackup("restore");
			// CheckRestore also raises BackupFinished, so its event is taken here before Restore
			// starts.
			_c.CheckRestore(dir, Controller.RestoreInclude.All, Controller.RestoreIgnore.None);
			Assert.True(_finished.Next(e => true).Succeeded);
			_c.Name = "Renamed after backup";
			_c.Restore(dir, Controller.RestoreInclude.All, Controller.RestoreIgnore.None, false);
			Assert.True(_finished.Next(e => true).Succeeded);
			Assert.Equal(name, _c.Name);

			_c.SetTimeZone("America/Chicago");
			_c.Name = "Renamed again";
			// With Cfg and ControllerSettings this overload puts back both the name and the time
			// zone. The test also expects the backup folder to be gone afterwards.
			_c.Restore(false, dir, Controller.RestoreInclude.Cfg, Controller.RestoreIncludeControllerSettings.ControllerSettings,
				Controller.RestoreIgnore.None, true);
			Assert.True(_finished.Next(e => true).Succeeded);
			Assert.Equal(name, _c.Name);
			Assert.NotEqual("America/Chicago", _c.GetTimeZone());
			Assert.False(Directory.Exists(dir));

			// An empty folder is refused with BACKUP_FILES_NOT_VALID by both CheckRestore and this
			// Restore overload. The code is read from the exception's HResult.
			string none = Directory.CreateDirectory(Path.Combine(_dir, "none")).FullName;
			Assert.Equal((int)ReturnCodeRobAPI.BACKUP_FILES_NOT_VALID,
				Code(() => _c.CheckRestore(none, Controller.RestoreInclude.All, Controller.RestoreIgnore.None)));
			Assert.Equal((int)ReturnCodeRobAPI.BACKUP_FILES_NOT_VALID,
				Code(() => _c.Restore(true, none, Controller.RestoreInclude.All, Controller.RestoreIncludeControllerSettings.None,
					Controller.RestoreIgnore.None, false)));
		}

		[Fact]
		public void RestoreOfAnotherSystemNeedsIgnoreSystemId()
		{
			string dir = MakeBackup("other");
			string info = Path.Combine(dir, "BACKINFO.txt");
			// BACKINFO.txt is rewritten to name another system. Restore then refuses it with
			// INVALID_SYSTEM_NAME unless RestoreIgnore.SystemID is passed.
			File.WriteAllText(info, "system=Elsewhere\nid=00000000-0000-0000-0000-000000000000\n");
			Assert.Equal((int)ReturnCodeRobAPI.INVALID_SYSTEM_NAME,
				Code(() => _c.Restore(dir, Controller.RestoreInclude.All, Controller.RestoreIgnore.None, false)));
			_c.Restore(dir, Controller.RestoreInclude.All, Controller.RestoreIgnore.SystemID, false);
		}

		[Fact]
		public void Diagnostics()
		{
			Events<Controller.SystemDiagnosticsEventArgs> done = new Events<Controller.SystemDiagnosticsEventArgs>();
			Controller.SystemDiagnosticsEventHandler handler = done.Add;
			_c.SystemDiagnosticsFinished += handler;
			string file = Path.Combine(_dir, "diagnostics.txt");
			_c.SaveDiagnosticsInfo(file);
			// Two saves to the same file are started back to back. Both completions then come in,
			// each with status 0.
			_c.SaveDiagnosticsInfo(file);
			Assert.Equal((ReturnCodeRobAPI)0, done.Next(e => true).Status);
			Assert.Equal((ReturnCodeRobAPI)0, done.Next(e => true).Status);
			Assert.Contains("state=", File.ReadAllText(file));
			// A path whose parent folder does not exist is refused at once with
			// INVALID_PARAMETERS.
			Assert.Equal((int)ReturnCodeRobAPI.INVALID_PARAMETERS,
				Code(() => _c.SaveDiagnosticsInfo(Path.Combine(_dir, "missing", "diagnostics.txt"))));
			_c.SystemDiagnosticsFinished -= handler;
		}

		[Fact]
		public void StorageDevices()
		{
			// Without an argument, hidden devices are left out. Passing true includes them, as
			// with /ramdisk.
			string[] shown = _c.GetStorageDevices().Select(d => d.Name).ToArray();
			Assert.Contains("/hd0a", shown);
			Assert.DoesNotContain("/ramdisk", shown);
			StorageDeviceInfo ramdisk = _c.GetStorageDevices(true).Single(d => d.Name == "/ramdisk");
			Assert.Equal(StorageDeviceType.Ramdisk, ramdisk.Type);
			Assert.True(ramdisk.Hidden);
		}

		[Fact]
		public void PscUnits()
		{
			PSCUnit[] units;
			_c.GetPSCUnits(out units);
			Assert.Equal(new[] { 1, 2 }, units.Select(u => u.Id));
			// A status code comes back instead of an exception: 0 here, and a negative value for
			// the unknown unit 9. Unit 2 is units[1] because the ids come back in the order 1, 2.
			Assert.Equal(0, _c.SetPSCConfigCode(2, "00C0FFEE"));
			_c.GetPSCUnits(out units);
			Assert.True(units[1].Status.HasFlag(PSCStatus.NewUserParamFileSetup));
			Assert.True(_c.SetPSCConfigCode(9, "00C0FFEE") < 0);
		}

		[Fact]
		public void SystemInbox()
		{
			// Clearing first gives a known Empty state whatever earlier tests left behind.
			_c.InvokeInboxOperation(UpdateInboxOperation.Clear);
			Assert.Equal(SystemInboxState.Empty, _c.GetSysInboxState());
			Assert.Equal("/hd0a/Cell_1/INBOX", _c.GetInboxPath());
			_c.InvokeInboxOperation(UpdateInboxOperation.Open);
			Assert.True(_c.IsInboxBusy());
			Assert.Equal(SystemInboxState.Open, _c.GetSysInboxState());
			// ApplyUpdate is refused while the inbox is Open. It succeeds only after LoadCompleted
			// and PreCheck, and then moves the state to Committed.
			Assert.Equal((int)ReturnCodeRobAPI.INVALID_PARAMETERS, Code(() => _c.InvokeInboxOperation(UpdateInboxOperation.ApplyUpdate)));
			_c.InvokeInboxOperation(UpdateInboxOperation.LoadCompleted);
			Assert.False(_c.IsInboxBusy());
			Assert.Equal(SystemInboxState.Loaded, _c.GetSysInboxState());
			_c.InvokeInboxOperation(UpdateInboxOperation.PreCheck);
			_c.InvokeInboxOperation(UpdateInboxOperation.ApplyUpdate);
			Assert.Equal(SystemInboxState.Committed, _c.GetSysInboxState());
			_c.InvokeInboxOperation(UpdateInboxOperation.Clear);
		}
	}
}
