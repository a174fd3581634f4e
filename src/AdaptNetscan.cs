using System;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.Dcl
{
	//this class is a managed wrapper for the netscan of the unmanaged "AdaptBase.dll"

	///<summary>The main purpose of this class is to act as a wrapper for the unmanaged implementation.</summary>
	internal abstract class AdaptNetscan
	{
		/// <summary>
		/// Field order and types must match the native record exactly, since the layout is
		/// sequential and read straight from unmanaged memory.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
			internal struct AdaptNetscanInfo
		{
			public UInt32				netid;      // network identifier, should be unique for each controller
			public BootLevel			level;      // reflects the boot level of the controller
			public Availability		status;     // status flag, controller busy, shutting down
			public ControllerType		type;       // controller type, link controller, standard controller, robotstudio
			/// <summary>
			/// The pointer fields hold native UTF-16 strings; they are copied into managed strings
			/// and then freed through FreeNetscanInfo.
			/// </summary>
			public IntPtr				name;       // controller name
			public IntPtr				id;         // controller id
			public IntPtr				host;       // name of host system running the controller software
			public IntPtr				address;    // network addess
			public UInt32				port;       // communication port
			public IntPtr				guid;       // unique identifier for the controller
			public IntPtr				sysname;    // syste name
			public Int32				major;      // controller software version major
			public Int32				minor;      // controller software version minor
			public Int32				revision;   // controller software version revision
		};

		[DllImport("AdaptBase.dll", EntryPoint="OpenNetscan")]
		static extern private Int32 OpenNetscan();
		[DllImport("AdaptBase.dll", EntryPoint="CloseNetscan")]
		static extern private void CloseNetscan();
		[DllImport("AdaptBase.dll", EntryPoint="GetNetscanInfo")]
		static extern private Int32 GetInfo(Int32 netid, ref AdaptNetscanInfo data);
		[DllImport("AdaptBase.dll", EntryPoint="GetNetscanInfoEx")]
		static extern private Int32 GetInfoEx(Int32 netid, ref IntPtr data);
		[DllImport("AdaptBase.dll", EntryPoint="FreeNetscanInfo")]
		static extern private Int32 FreeNetscanInfo(ref AdaptNetscanInfo info);
		[DllImport("AdaptBase.dll", EntryPoint="FreeNetscanInfo")]
		static extern private Int32 FreeNetscanInfo(IntPtr info);
		[DllImport("AdaptBase.dll", EntryPoint="FreeNetscanInfos")]
		static extern private Int32 FreeNetscanInfos(IntPtr info, Int32 count);
		[DllImport("AdaptBase.dll", EntryPoint="FreeString")]
		static extern private void FreeString(IntPtr str);
		/// <summary>
		/// A status counts as success when its top bit is clear, so 0x80000000 and above fail while
		/// warnings with the bit clear pass.
		/// </summary>
		static private bool Succeeded(UInt32 status)
		{
			// test if top bit is 0
			return((status >> 31)==0);
		}
		static private bool Succeeded(Int32 status)
		{
			// test if top bit is 0
			return((status >> 31)==0);
		}
		static private void MarshalNetscanInfo(AdaptNetscanInfo info, out NetscanInfo result)
		{
			// create the structure to return
			result=new NetscanInfo();

			// populate it with the data
			result.NetId=(Int32) info.netid;
			// Each string is copied here while the native buffer is still live, before the caller
			// frees it.
			result.ControllerName=System.Runtime.InteropServices.Marshal.PtrToStringUni(info.name);
			result.ControllerId=System.Runtime.InteropServices.Marshal.PtrToStringUni(info.id);
			result.HostName=System.Runtime.InteropServices.Marshal.PtrToStringUni(info.host);
			result.SystemId=System.Runtime.InteropServices.Marshal.PtrToStringUni(info.guid);
			result.Address=System.Runtime.InteropServices.Marshal.PtrToStringUni(info.address);
			result.SystemName=System.Runtime.InteropServices.Marshal.PtrToStringUni(info.sysname);
			result.BootLevel=info.level;
			result.Type=info.type;
			// The build part is set to 0 and the revision goes last, so major 6, minor 2, revision
			// 5 gives 6.2.0.5.
			result.Version=new Version(info.major,info.minor,0,info.revision);
		}

		// nc_base Open should be called once to start things off
		static internal void Open ()
		{
			// The return status is ignored, so a failed open is not reported here.
			OpenNetscan();
		}

		// nc_base Close
		static internal void Close ()
		{
			CloseNetscan();
		}

		// acquires information about the specified netscan target and places it into the "netscaninfo" object

		static internal void GetInfoEx(Int32 netid, out NetscanInfo result)
		{
			// On failure or a null buffer the result stays null, so callers must check for null.
			result=null;
			// the buffer as returned by the unmanaged code
			IntPtr nptr=IntPtr.Zero;
			//call the unmanaged code
			Int32 hr=GetInfoEx(netid, ref nptr);
			// if successful
			if (Succeeded(hr) && (nptr!=IntPtr.Zero))
			{
				// The record is copied into managed memory first, so freeing the native buffer
				// afterwards leaves the copy intact.
				AdaptNetscanInfo ni=(AdaptNetscanInfo) System.Runtime.InteropServices.Marshal.PtrToStructure(nptr, typeof(AdaptNetscanInfo));
				MarshalNetscanInfo(ni, out result);
				// clean up
				FreeNetscanInfo(nptr);

			}
		}
		/// <summary>
		/// This overload fills a caller-owned struct, so only the strings it points to are freed,
		/// not the struct.
		/// </summary>
		static internal void GetInfo(Int32 netid, out NetscanInfo result)
		{
			result=null;
			AdaptNetscanInfo ni = new AdaptNetscanInfo();
			// call the unmanaged code
			Int32 hr=GetInfo(netid, ref ni);
			// if successful
			if (Succeeded(hr))
			{
				MarshalNetscanInfo(ni, out result);
				// clean up
				FreeNetscanInfo(ref ni);
			}
		}
	}
}
