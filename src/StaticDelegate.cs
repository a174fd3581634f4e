using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// The handler list of one static event, with the instance that added each handler.
	/// </summary>
	internal class StaticDelegate<T> where T : Delegate
	{
		private readonly List<KeyValuePair<object, T>> _handlers = new List<KeyValuePair<object, T>>();

		/// <summary>
		/// Adds a handler on behalf of its owner.
		/// </summary>
		public void Add(object owner, T handler)
		{
			lock (_handlers)
			{
				_handlers.Add(new KeyValuePair<object, T>(owner, handler));
			}
		}

		/// <summary>
		/// Removes the last handler that the owner added and that equals the given one.
		/// </summary>
		public void Remove(object owner, T handler)
		{
			lock (_handlers)
			{
				for (int i = _handlers.Count - 1; i >= 0; i--)
				{
					if (_handlers[i].Key == owner && Equals(_handlers[i].Value, handler))
					{
						_handlers.RemoveAt(i);
						return;
					}
				}
			}
		}

		/// <summary>
		/// The number of handlers.
		/// </summary>
		public int Size
		{
			get
			{
				lock (_handlers)
				{
					return _handlers.Count;
				}
			}
		}

		/// <summary>
		/// A copy of the handlers, in the order they were added.
		/// </summary>
		public Delegate[] GetInvocationList()
		{
			lock (_handlers)
			{
				return _handlers.ConvertAll(h => (Delegate)h.Value).ToArray();
			}
		}
	}
}
