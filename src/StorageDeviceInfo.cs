/*
 * Holds a storage device's name, type and its enabled, read-only and visibility flags, set once at
 * construction and exposed through read-only properties.
 */
using System;

namespace DRAVEVIO.Robotics.Dcl
{
	public class StorageDeviceInfo
	{
		private string			_name;
		private StorageDeviceType	_type;
		private bool			_bEnabled;
		private bool			_bReadOnly;
		private bool			_show;

		public StorageDeviceInfo(string name, StorageDeviceType devType, bool enabled, bool readOnly, bool show)
		{
			_name = name;
			_type = devType;
			_bEnabled = enabled;
			_bReadOnly = readOnly;
			_show = show;
		}

		public string			Name { get { return _name; } }
		public StorageDeviceType	Type { get { return _type; } }
		public bool			Enabled { get { return _bEnabled; } }
		public bool			ReadOnly { get { return _bReadOnly; } }
		/// <summary>
		/// Hidden is always the negation of Show, since both come from the single _show field.
		/// </summary>
		public bool			Hidden { get { return ! _show; } }
		public bool			Show { get { return _show; } }
	}
}
