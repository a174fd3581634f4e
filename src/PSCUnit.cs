/*
 * Bundles an id, a PSCStatus and an integer call status in public, mutable fields.
 */
using System;
using System.Resources;

namespace DRAVEVIO.Robotics.Dcl
{
	public struct PSCUnit
	{
		public Int32			Id;
		public PSCStatus		Status;
		public Int32            CallStatus;

		private PSCUnit(Int32 id, PSCStatus status, Int32 cstatus)
		{
			Id = id;
			Status = status;
			CallStatus = cstatus;
		}
	}
}
