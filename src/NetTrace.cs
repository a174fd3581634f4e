using System.Diagnostics;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Writes the library's trace messages through System.Diagnostics.Trace.
	/// </summary>
	internal static class NetTrace
	{
		/// <summary>
		/// Writes a formatted message; a text with no arguments is written as it is.
		/// </summary>
		public static void Write(string format, params object[] args)
		{
			Trace.WriteLine(args.Length == 0 ? format : string.Format(format, args));
		}
	}
}
