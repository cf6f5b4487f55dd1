namespace EVDEVAN.Core.Security.Unmanaged
{
	/// <summary>
	/// The engines' calls into SSPI on a context block: the header size, trailer size, buffer
	/// count and block size come from SECPKG_ATTR_STREAM_SIZES, queried once; delete frees native
	/// memory. Each keeps the SSPI status in the block.
	/// </summary>
	public static unsafe class SSPIWrapperCalls
	{
		public static void DeleteSecurityContext(SSPIWrapper* wrapper, _SecHandle* context)
		{
			wrapper->block.status = Secur32.DeleteSecurityContext(context);
		}

		private static SSPIBase* Sizes(SSPIWrapper* wrapper)
		{
			if (wrapper->block.sizes_known == 0)
			{
				wrapper->block.status = Secur32.QueryContextAttributesW(wrapper->block.context_handle, Secur32.SECPKG_ATTR_STREAM_SIZES, &wrapper->block.header_size);
				if (wrapper->block.status != Secur32.SEC_E_OK)
					throw new SSPIException("QueryContextAttributes(STREAM_SIZES) failed", wrapper->block.status);
				wrapper->block.sizes_known = 1;
			}
			return &wrapper->block;
		}

		public static uint HeaderSize(SSPIWrapper* wrapper)
		{
			return Sizes(wrapper)->header_size;
		}

		public static uint TrailerSize(SSPIWrapper* wrapper)
		{
			return Sizes(wrapper)->trailer_size;
		}

		public static uint BufferCount(SSPIWrapper* wrapper)
		{
			return Sizes(wrapper)->buffer_count;
		}

		public static uint BlockSize(SSPIWrapper* wrapper)
		{
			return Sizes(wrapper)->block_size;
		}

		public static void QueryContextAttributes(SSPIWrapper* wrapper, uint ulAttribute, void* pBuffer)
		{
			wrapper->block.status = Secur32.QueryContextAttributesW(wrapper->block.context_handle, ulAttribute, pBuffer);
		}

		public static void DecryptMessage(SSPIWrapper* wrapper, _SecBufferDesc* pMessage, uint sequence_number, int quality)
		{
			uint qop = (uint)quality;
			wrapper->block.status = Secur32.DecryptMessage(wrapper->block.context_handle, pMessage, sequence_number, &qop);
		}

		public static void delete(void* memory)
		{
			Native.MemFree(memory);
		}
	}
}
