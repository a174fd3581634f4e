using System;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Writes the library's messages to the console.
	/// </summary>
	internal static class DclConsole
	{
		/// <summary>
		/// Writes a formatted line to the console.
		/// </summary>
		public static void WriteLine(string format, params object[] args)
		{
			Console.WriteLine(format, args);
		}
	}
}
