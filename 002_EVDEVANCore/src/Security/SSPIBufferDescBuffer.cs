using System;

namespace EVDEVAN.Core.Security
{
	public partial class SSPIBufferDesc
	{
		/// <summary>
		/// The memory of buffer index; IntPtr.Zero when it has none.
		/// </summary>
		public unsafe IntPtr get_Buffer(UInt32 index)
		{
			return (IntPtr)ReturnBufferIndexPointer(index)->buffer_address;
		}

		~SSPIBufferDesc()
		{
			Dispose(false);
		}
	}
}
