using System;
using System.Runtime.InteropServices;

namespace EVDEVAN.Core.Security.Unmanaged
{
	/// <summary>
	/// Native memory and the buffer descriptors (BD) built in it. A descriptor owns the memory of
	/// its buffers: BDTerminate frees every buffer still in it, so a caller takes its own memory
	/// back with BDDisAssociateBuffer first.
	/// </summary>
	public static unsafe class Native
	{
		/// <summary>Zeroed native memory.</summary>
		public static void* MemAlloc(uint size)
		{
			byte* memory = (byte*)Marshal.AllocHGlobal((int)size);
			for (uint i = 0; i < size; i++)
				memory[i] = 0;
			return memory;
		}

		public static void MemFree(void* memory)
		{
			if (memory != null)
				Marshal.FreeHGlobal((IntPtr)memory);
		}

		/// <summary>Sets up the descriptor block with buffer_count empty buffers.</summary>
		public static SSPIBufferDesc* BDCreateInstance(SSPIBufferDesc* block, uint buffer_count)
		{
			block->buffers = (_SecBuffer*)MemAlloc((uint)(buffer_count * sizeof(_SecBuffer)));
			block->buffer_count = buffer_count;
			block->desc.ulVersion = 0;
			block->desc.cBuffers = buffer_count;
			block->desc.pBuffers = block->buffers;
			return block;
		}

		public static void BDTerminate(SSPIBufferDesc* block)
		{
			for (uint i = 0; i < block->buffer_count; i++)
				MemFree(block->buffers[i].buffer_address);
			MemFree(block->buffers);
			block->buffers = null;
			block->buffer_count = 0;
			block->desc.cBuffers = 0;
			block->desc.pBuffers = null;
		}

		/// <summary>
		/// Sets buffer index: its size and type (the read-only bit added when asked), and memory
		/// of that size unless no_allocate (an input the caller points at later).
		/// </summary>
		public static void BDAddBuffer(SSPIBufferDesc* block, uint index, uint size, uint type, int @readonly, int no_allocate)
		{
			if (index >= block->buffer_count)
				throw new SSPIException("SEC_BUFFER index is out of range", (int)index);
			_SecBuffer* buffer = block->buffers + index;
			MemFree(buffer->buffer_address);
			buffer->buffer_length = size;
			buffer->buffer_type = type | (@readonly != 0 ? 0x80000000u : 0u);
			buffer->buffer_address = no_allocate != 0 ? null : MemAlloc(size);
		}

		/// <summary>Takes buffer index's memory out of the descriptor and hands it to the caller.</summary>
		public static void* BDDisAssociateBuffer(SSPIBufferDesc* block, uint index)
		{
			if (index >= block->buffer_count)
				throw new SSPIException("SEC_BUFFER index is out of range", (int)index);
			void* memory = block->buffers[index].buffer_address;
			block->buffers[index].buffer_address = null;
			block->buffers[index].buffer_length = 0;
			return memory;
		}

		/// <summary>Frees buffer index and moves the buffers after it down one place.</summary>
		public static void BDRemoveBuffer(SSPIBufferDesc* block, uint index)
		{
			if (index >= block->buffer_count)
				throw new SSPIException("SEC_BUFFER index is out of range", (int)index);
			MemFree(block->buffers[index].buffer_address);
			for (uint i = index; i + 1 < block->buffer_count; i++)
				block->buffers[i] = block->buffers[i + 1];
			block->buffer_count--;
			block->desc.cBuffers = block->buffer_count;
		}

		public static void CTXFreeCredentials(SSPIWrapper* wrapper, _SecHandle* credential)
		{
			int status = Secur32.FreeCredentialsHandle(credential);
			if (wrapper != null)
				wrapper->block.status = status;
		}
	}
}
