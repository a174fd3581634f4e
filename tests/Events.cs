/*
 * Two test helpers. Events<T> queues event arguments coming from any thread and lets a test wait
 * for the first one that matches. OtherClient opens a second, separate connection through the
 * native adapter, so tests can see how the controller treats another client.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.Tests
{
	/// <summary>
	/// Collects the arguments of an event and waits, with a timeout, for the one a call causes.
	/// </summary>
	internal class Events<T>
	{
		private readonly BlockingCollection<T> _queue = new BlockingCollection<T>();

		/// <summary>
		/// The (sender, args) signature lets a method group like modes.Add convert to the
		/// controller's handler delegates.
		/// </summary>
		public void Add(object sender, T args)
		{
			_queue.Add(args);
		}

		public T Next(Func<T, bool> match)
		{
			// A single ten-second deadline covers the whole search. The time left is worked out
			// again on each pass and kept at zero or above, because TryTake throws on other
			// negative timeouts. Example: after 9.6 s it waits at most 0.4 s; once past the
			// deadline it only takes items already queued.
			DateTime end = DateTime.Now.AddSeconds(10);
			T item;
			while (_queue.TryTake(out item, end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero))
			{
				// Items that do not match are taken off the queue and dropped, so no later Next
				// can see them.
				if (match(item))
					return item;
			}
			Assert.Fail("The event did not come.");
			// Assert.Fail throws, so this line is never reached. It only gives every code path a
			// return value.
			return default(T);
		}
	}

	/// <summary>
	/// A second program on the controller: its own connection, straight through the adapter.
	/// </summary>
	internal class OtherClient : IDisposable
	{
		[DllImport("AdaptController.dll", CharSet = CharSet.Unicode)]
		private static extern int Connect(string url, ref int client, ref uint netId, ref ControllerType type, ref BootLevel level);
		[DllImport("AdaptController.dll", CharSet = CharSet.Unicode)]
		private static extern int RegisterClient(int client, string user, string password, ref uint cid);
		[DllImport("AdaptController.dll", CharSet = CharSet.Unicode)]
		private static extern int Logon(int client, string user);
		[DllImport("AdaptController.dll")]
		public static extern int RequestMaster(int client, MastershipResource resource);
		[DllImport("AdaptController.dll")]
		private static extern void Disconnect(int client);

		/// <summary>
		/// Connect fills this field through ref, which a readonly field allows only inside the
		/// constructor.
		/// </summary>
		public readonly int Client = -1;

		public OtherClient()
		{
			uint netId = 0, cid = 0;
			ControllerType type = ControllerType.Unknown;
			BootLevel level = BootLevel.Unknown;
			Connect("/", ref Client, ref netId, ref type, ref level);
			RegisterClient(Client, "Default User", "<default-password>", ref cid);
			Logon(Client, "Default User");
		}

		public void Dispose()
		{
			Disconnect(Client);
		}
	}
}
