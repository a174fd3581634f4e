/*
 * Logs on to the controller, prints its identity, release, clock, mode, state and speed ratio, and
 * then sets the ratio from the first argument, which defaults to 50. It then waits up to five
 * seconds for a matching change event before logging off.
 */
using System;
using System.Threading;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.Example
{
	/// <summary>
	/// Logs on to the controller, prints what it reports and sets its speed ratio.
	/// Usage: dotnet run --project example [speed ratio 0-100]
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			// int.Parse throws on a non-numeric argument.
			int ratio = args.Length > 0 ? int.Parse(args[0]) : 50;
			using (Controller controller = new Controller())
			{
				controller.Logon("Default User", "<default-password>");
				try
				{
					string major, minor, revision, build;
					controller.GetRobotWareVersion(out major, out minor, out revision, out build);
					Console.WriteLine("Name:           {0}", controller.Name);
					Console.WriteLine("System name:    {0}", controller.SystemName);
					Console.WriteLine("Release:        {0}.{1}.{2} build {3}", major, minor, revision, build);
					Console.WriteLine("Time:           {0}", controller.Time);
					Console.WriteLine("Operating mode: {0}", controller.OperatingMode);
					Console.WriteLine("State:          {0}", controller.State);
					Console.WriteLine("Speed ratio:    {0}", controller.SpeedRatio);

					// The subscription first reports the current ratio; wait for the new one.
					using (ManualResetEventSlim changed = new ManualResetEventSlim())
					{
						Controller.SpeedChangeHandler handler = (sender, e) =>
						{
							// Reports of any other ratio, such as the initial current value, are
							// skipped, so only the requested ratio releases the wait.
							if (e.SpeedRatio != ratio) return;
							Console.WriteLine("SpeedRatioChange: {0} at {1}", e.SpeedRatio, e.Time);
							changed.Set();
						};
						// The handler is attached before the set, so the resulting event cannot be
						// missed.
						controller.SpeedRatioChange += handler;
						try
						{
							controller.SpeedRatio = ratio;
							if (!changed.Wait(TimeSpan.FromSeconds(5)))
								Console.WriteLine("No SpeedRatioChange event arrived.");
						}
						catch (ArgumentOutOfRangeException e)
						{
							// A ratio the setter rejects is printed, and the handler is still
							// detached.
							Console.WriteLine(e.Message);
						}
						controller.SpeedRatioChange -= handler;
					}
				}
				finally
				{
					// Logoff runs even when a read above throws.
					controller.LogOff();
				}
			}
		}
	}
}
