/*
 * Exercises the system-level members of the controller held in _c, which comes from the AdminTest
 * base: identity, system and release information, installed systems and paths, clock and time
 * zone, network settings, language, and refused calls. Tests that change shared controller state
 * write it back, by reassignment or in finally blocks, so that later tests see the name, selected
 * system and clock they expect. Refusals checks failing calls by comparing the Code helper's
 * integer result with ReturnCodeRobAPI values, and then logs on as a different user.
 */
using System;
using System.Diagnostics;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.Tests
{
	public class SystemTests : AdminTest
	{
		[Fact]
		public void Identity()
		{
			// The current name is saved and written back so other tests still see it; Id is set
			// but not restored.
			string name = _c.Name;
			_c.Name = "Cell under test";
			Assert.Equal("Cell under test", _c.Name);
			_c.Name = name;
			_c.Id = "VC-4711";
			Assert.Equal("VC-4711", _c.Id);
			Assert.Equal("Cell_1", _c.SystemName);
			Assert.Equal(ControllerType.VC, _c.Type);
			Assert.Equal(BootLevel.System, _c.Level);
			Assert.Equal("2.1.0", _c.GetProductVersionName("SafetyController"));
			// An unknown product name yields an empty string rather than an exception.
			Assert.Equal(string.Empty, _c.GetProductVersionName("NoSuchProduct"));
		}

		[Fact]
		public void SystemInformation()
		{
			Assert.Contains("<Key>VC-KEY-1001-2002</Key>", _c.SystemInformation);
			// Asking for the selected system by name returns the same text as the
			// SystemInformation property, while Cell_2 is read without being selected.
			Assert.Equal(_c.SystemInformation, _c.GetSystemInformation("Cell_1"));
			Assert.Equal(_c.ReleaseInformation, _c.GetReleaseInformation("Cell_1"));
			Assert.Contains("<Key>VC-KEY-3003-4004</Key>", _c.GetSystemInformation("Cell_2"));
			Assert.Contains("<Minor>14</Minor>", _c.GetReleaseInformation("Cell_2"));
			Assert.Equal("VC-KEY-1001-2002", _c.KeyString);
			Assert.Equal("VC-10042", _c.SerialNumber);
			string major, minor, revision, build;
			_c.GetRobotWareVersion(out major, out minor, out revision, out build);
			Assert.Equal(new[] { "6", "15", "7", "2" }, new[] { major, minor, revision, build });
			Assert.Equal(new[] { "English", "Soft safety", "Drive module 1", "Arc welding" }, _c.InstalledOptions);
			Controller.Option[] options;
			// The return value is the option count, matching the four entries of InstalledOptions;
			// options[1] holds sub-options nested two levels deep.
			Assert.Equal(4, _c.GetInstalledOptions(out options));
			Assert.Equal(new[] { "Zone supervision", "Speed supervision" }, Array.ConvertAll(options[1].SubOptions, o => o.Name));
			Assert.Equal("Tool zones", options[1].SubOptions[0].SubOptions[0].Name);
			Assert.True(_c.IsOptionPresent("SOSAF"));
			Assert.False(_c.IsOptionPresent("NoSuchOption"));
		}

		[Fact]
		public void InstalledSystems()
		{
			Assert.Contains("Cell_2", _c.InstalledSystems);
			try
			{
				// The finally block reselects Cell_1 even if an assertion fails, because the
				// assertions after it expect Cell_1 selected; an empty string is also accepted as
				// a selection.
				_c.SelectedSystem = "Cell_2";
				Assert.Equal("Cell_2", _c.SelectedSystem);
				_c.SelectedSystem = string.Empty;
				Assert.Equal(string.Empty, _c.SelectedSystem);
			}
			finally
			{
				_c.SelectedSystem = "Cell_1";
			}
			Assert.Contains("Cell_3", _c.InstalledSystems);
			// Deleting a system that is not selected leaves the selection on Cell_1.
			_c.DeleteSystem("Cell_3");
			Assert.DoesNotContain("Cell_3", _c.InstalledSystems);
			Assert.Equal("Cell_1", _c.SelectedSystem);
			string systemPath = null, releasePath = null, home = null;
			_c.GetSystemPath(ref systemPath, ref releasePath);
			Assert.Equal("/hd0a/Cell_1", systemPath);
			Assert.Equal("/hd0a/ControllerSoftware_6.15.2", releasePath);
			_c.GetEnvVariable("HOME", ref home);
			Assert.Equal("/hd0a/Cell_1/HOME", home);
		}

		[Fact]
		public void Time()
		{
			DateTime later = DateTime.Now.AddHours(3);
			try
			{
				_c.Time = later;
				// The lower bound allows one millisecond before the set value and the upper bound
				// five seconds of clock progress between setting and reading.
				Assert.InRange(_c.Time, later.AddMilliseconds(-1), later.AddSeconds(5));
				_c.SetTime(new DateTime(2030, 5, 6, 7, 8, 9), true);
				Assert.InRange(_c.Time, new DateTime(2030, 5, 6, 7, 8, 0), new DateTime(2030, 5, 6, 7, 8, 5));
			}
			finally
			{
				// Puts the controller clock back to the local time of the test machine.
				_c.Time = DateTime.Now;
			}
			_c.SetTimeZone("Asia/Tokyo");
			Assert.Equal("Asia/Tokyo", _c.GetTimeZone());
			_c.SetTimeServer("time.example.org");
			Assert.Equal("time.example.org", _c.GetTimeServer());
			Assert.InRange(_c.TestTimeServer("time.example.org").Value, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(5));
			// An empty server name yields null instead of a time.
			Assert.Null(_c.TestTimeServer(string.Empty));
		}

		[Fact]
		public void Network()
		{
			string address = null, mask = null, gateway = null, mac = null;
			_c.SetIPSettings("10.0.3.7", "255.255.0.0", "10.0.0.1");
			_c.GetIPSettings(ref address, ref mask, ref gateway);
			Assert.Equal(new[] { "10.0.3.7", "255.255.0.0", "10.0.0.1" }, new[] { address, mask, gateway });
			_c.GetMacAddress(ref mac);
			Assert.Equal("00:0C:29:4A:7B:10", mac);
			Assert.Equal(IPMethod.FixIP, _c.IPConfiguration);
		}

		[Fact]
		public void Language()
		{
			Stopwatch watch = Stopwatch.StartNew();
			_c.SetLanguage("de");
			_c.SyncWithFileLoading();
			// SyncWithFileLoading is expected to block for at least 250 ms after a language
			// change, measured from before SetLanguage.
			Assert.True(watch.ElapsedMilliseconds >= 250);
			// Switches back to English so that later tests run with it.
			_c.SetLanguage("en");
		}

		[Fact]
		public void Refusals()
		{
			string path = null;
			Assert.Equal((int)ReturnCodeRobAPI.UNKNOWN_SYSTEM_NAME, Code(() => _c.DeleteSystem("NoSuchSystem")));
			Assert.Equal((int)ReturnCodeRobAPI.INVALID_PARAMETERS, Code(() => _c.GetEnvVariable("NOSUCHVAR", ref path)));
			Assert.Equal((int)ReturnCodeRobAPI.INVALID_PARAMETERS, Code(() => _c.SetTime(DateTime.MinValue)));
			Assert.Equal((int)ReturnCodeRobAPI.INVALID_PARAMETERS, Code(() => _c.SetIPSettings("10.0.300.1", "255.0.0.0", "10.0.0.1")));
			Assert.Equal((int)ReturnCodeRobAPI.INVALID_PARAMETERS, Code(() => _c.SetLanguage("xx")));
			// Logging on as Default User removes the right to rename, so the assignment must fail
			// with NO_PERMISSION.
			_c.LogOff();
			_c.Logon("Default User", "<default-password>");
			Assert.Equal((int)ReturnCodeRobAPI.NO_PERMISSION, Code(() => _c.Name = "Not allowed"));
		}
	}
}
