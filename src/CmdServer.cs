using System;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
	/// <summary>
	/// Sends named commands to the controller for the registered client and returns the reply
	/// text, "-tag value". There is one controller behind the adapter, so the url selects
	/// nothing.
	/// </summary>
	internal class CmdServer : IDisposable
	{
		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		private static extern int CommandGet(uint clientId, string command, string args, out IntPtr reply);

		[DllImport("AdaptController.dll", CharSet=CharSet.Unicode)]
		private static extern int CommandSet(uint clientId, string command, string args, out IntPtr reply);

		private CmdServer()
		{
		}

		/// <summary>
		/// Creates a command server.
		/// </summary>
		public static CmdServer CreateCmdServer()
		{
			return new CmdServer();
		}

		/// <summary>
		/// Reads a value; returns a positive value, or throws a GeneralException with the code.
		/// </summary>
		public int Get(string url, string command, string args, out string result)
		{
			IntPtr reply;
			return Reply("Get", CommandGet(DclBase.ClientID, command, args, out reply), reply, out result);
		}

		/// <summary>
		/// Sets a value or starts an action, and returns the reply.
		/// </summary>
		public int Set(string url, string command, string args, out string response)
		{
			IntPtr reply;
			return Reply("Set", CommandSet(DclBase.ClientID, command, args, out reply), reply, out response);
		}

		/// <summary>
		/// Sets a value or starts an action.
		/// </summary>
		public int Set(string url, string command, string args)
		{
			string response;
			return Set(url, command, args, out response);
		}

		/// <summary>
		/// The reply text of a failed command is its error message; the result is then empty.
		/// </summary>
		private int Reply(string method, int res, IntPtr reply, out string text)
		{
			text = string.Empty;
			string message = string.Empty;
			if (reply != IntPtr.Zero)
			{
				message = Marshal.PtrToStringUni(reply);
				AdaptController.FreeString(reply);
			}
			if (res <= (int)DclReturnCode.Ok)
			{
				ExceptionHelp.GenerateException(this, method, (ReturnCodeRobAPI)res, null, message);
			}
			text = message;
			return res;
		}

		/// <summary>
		/// Nothing is held between calls.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
