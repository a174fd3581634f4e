using System;
using System.Runtime.ExceptionServices;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Turns errors into library exceptions and traces the ones that are handled.
	/// </summary>
	internal static class ExceptionHelp
	{
		/// <summary>
		/// Wraps an exception into a GeneralException with the same code and throws it.
		/// </summary>
		public static void GenerateException(object source, string method, Exception exception)
		{
			throw new GeneralException(Describe(source, method, exception.Message), exception);
		}

		/// <summary>
		/// Throws a GeneralException whose HResult is the return code; a code outside the expected
		/// list is traced as unexpected.
		/// </summary>
		public static void GenerateException(object source, string method, ReturnCodeRobAPI code,
			ReturnCodeRobAPI[] expected, string message)
		{
			if (expected == null || Array.IndexOf(expected, code) < 0)
			{
				NetTrace.Write(string.Format("[Dcl] unexpected return code {0} ({1})", (int)code, Describe(source, method, message)));
			}
			throw new GeneralException(Describe(source, method, message), (int)code);
		}

		/// <summary>
		/// Throws the same exception again.
		/// </summary>
		public static void ReThrowException(object source, string method, Exception exception)
		{
			ExceptionDispatchInfo.Capture(exception).Throw();
		}

		/// <summary>
		/// Traces an exception that the caller handles.
		/// </summary>
		public static void HandleException(object source, string method, Exception exception)
		{
			NetTrace.Write(Describe(source, method, exception.ToString()));
		}

		/// <summary>
		/// Traces a system exception that the caller handles.
		/// </summary>
		public static void TraceHandledSystemExceptions(object source, string method, Exception exception)
		{
			TraceHandledSystemExceptions(source, method, exception, string.Empty);
		}

		/// <summary>
		/// Traces a system exception that the caller handles, with a remark.
		/// </summary>
		public static void TraceHandledSystemExceptions(object source, string method, Exception exception, string remark)
		{
			NetTrace.Write(Describe(source, method, exception.Message + remark));
		}

		/// <summary>
		/// Traces a system exception that nobody else handles.
		/// </summary>
		public static void TraceUnhandledSystemExceptions(object source, string method, Exception exception)
		{
			NetTrace.Write(Describe(source, method, "unhandled: " + exception.ToString()));
		}

		private static string Describe(object source, string method, string message)
		{
			return string.Format("{0} in {1}: {2}", method, source, message);
		}
	}
}
