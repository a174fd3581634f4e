using System;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Base class of the controller objects: the controller address, the registered client and
	/// the dispose pattern.
	/// </summary>
	public abstract class DclBase : IDisposable
	{
		private static string _controllerUrl = "/";
		private static uint _clientID = 0;
		private static ControllerType _controllerType = ControllerType.Unknown;
		private static bool _autoLogin = false;

		private string _url;
		private bool _isDisposed = false;

		/// <summary>
		/// A new instance addresses the controller that ControllerUrl names.
		/// </summary>
		protected DclBase()
		{
			_url = _controllerUrl;
		}

		/// <summary>
		/// Calls Dispose(false) for an instance that was never disposed.
		/// </summary>
		~DclBase()
		{
			Dispose(false);
		}

		/// <summary>
		/// The URL a new instance takes as its Url; "/" is the local controller.
		/// </summary>
		public static string ControllerUrl
		{
			get { return _controllerUrl; }
			set { _controllerUrl = value; }
		}

		/// <summary>
		/// The id RegisterClient gave this process; 0 when none is registered.
		/// </summary>
		public static uint ClientID
		{
			get { return _clientID; }
			set { _clientID = value; }
		}

		/// <summary>
		/// The type of the connected controller.
		/// </summary>
		public static ControllerType ControllerType
		{
			get { return _controllerType; }
			set { _controllerType = value; }
		}

		/// <summary>
		/// When true, the first Controller logs on as its default user.
		/// </summary>
		public static bool AutoLogin
		{
			get { return _autoLogin; }
			set { _autoLogin = value; }
		}

		/// <summary>
		/// The address of the controller this instance talks to.
		/// </summary>
		public string Url
		{
			get { return _url; }
			set { _url = value; }
		}

		/// <summary>
		/// True once the instance has been disposed.
		/// </summary>
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		/// <summary>
		/// Releases the instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Marks the instance as disposed; derived classes release their resources first.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			_isDisposed = true;
		}
	}
}
