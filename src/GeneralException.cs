using System;

namespace DRAVEVIO.Robotics
{
	/// <summary>
	/// The exception the library raises; HResult carries the controller's return code.
	/// </summary>
	public class GeneralException : Exception
	{
		/// <summary>
		/// Creates an exception with a message and the return code that caused it.
		/// </summary>
		public GeneralException(string message, int code)
			: base(message)
		{
			HResult = code;
		}

		/// <summary>
		/// Creates an exception that wraps another one and takes over its code.
		/// </summary>
		public GeneralException(string message, Exception inner)
			: base(message, inner)
		{
			HResult = inner.HResult;
		}
	}
}
