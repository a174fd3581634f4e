using System;
using DRAVEVIO.Robotics.Dcl;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.Tests
{
	/// <summary>
	/// A test that runs with a Controller logged on as Admin, and logs off and disposes it after.
	/// </summary>
	public abstract class AdminTest : IDisposable
	{
		protected readonly Controller _c = new Controller();

		protected AdminTest()
		{
			_c.Logon(LogonTests.Admin, LogonTests.AdminPassword);
		}

		public virtual void Dispose()
		{
			_c.LogOff();
			_c.Dispose();
		}

		protected static int Code(Action call)
		{
			return Assert.ThrowsAny<GeneralException>(call).HResult;
		}
	}
}
