using System;
using System.Runtime.InteropServices;


namespace EVDEVAN.Core.Security
{
	/// <summary>
	/// Class to manipulate a _SecBufferDesc structure and all the buffers contained in it.
	/// </summary>
	public partial class SSPIBufferDesc : IDisposable
    {
        //actual pointer to secbufferdesc
        private unsafe Security.Unmanaged.SSPIBufferDesc *actual;

        //Implement IDisposable.
        private bool disposed;
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="buffer_count">The number of sec_buffers in the buffer</param>
		public unsafe SSPIBufferDesc(uint buffer_count)
		{

            // The descriptor block is allocated here and handed to BDCreateInstance, which sets up
            // buffer_count buffers in it; 20 bytes is the fixed block size this native layer
            // expects.
            var tmp = (Security.Unmanaged.SSPIBufferDesc*)(Unmanaged.Native.MemAlloc(20u));
            // Set to true on every path through the try, so it is still false only when an
            // exception escapes, and only then does the finally free the block.
            bool AnyExceptionIndicator = false;

            try
            {
                // If the allocation fails, actual stays null and no exception is raised, so later
                // members that read actual->buffer_count depend on a descriptor having been
                // created.
                if (tmp != null)
                {
                    actual = Unmanaged.Native.BDCreateInstance(tmp, buffer_count);
                    AnyExceptionIndicator = true;
                }
                else
                {
                    actual = null;
                    AnyExceptionIndicator = true;
                }
                    
            }
            finally
            {
                // Reached with false only when BDCreateInstance threw, so the block it never took
                // ownership of is released here rather than leaked.
                if (AnyExceptionIndicator == false)
                {
                    Unmanaged.Native.MemFree(tmp);
                }
            }
		} // end of SSPIBufferDesc (buffer_count)

		private SSPIBufferDesc()
		{
		}



        /// <summary>
		/// Deletes the privately allocated global memory used by the buffer descriptor.
		/// </summary>
        unsafe void InternalClear()
        {
            // Works on a local copy of the pointer so the field can be nulled once the native
            // memory is gone.
            Security.Unmanaged.SSPIBufferDesc* BufferPointer = actual;

            // A null pointer means nothing was allocated or the descriptor is already cleared,
            // which makes a repeated clear a no-op.
            if (BufferPointer != null)
            {
                Security.Unmanaged.SSPIBufferDesc* Hold = BufferPointer;
                // The descriptor's contents are torn down before its own block is freed, because
                // BDTerminate still reads the block.
                Unmanaged.Native.BDTerminate(Hold);
                Unmanaged.Native.MemFree(Hold);
                // Nulling the field stops a second Dispose or the finalizer path from freeing the
                // same memory twice.
                actual = null;
            }
        } //end of Clear

        /// <summary>
        /// Requests the runtime not to call a finalizer for the object. If it is already running, clean it up and then mark it as disposed not to do it again.
        /// </summary>
		void InternalDispose()
		{
            // Take yourself off of the finalization queue
            // to prevent finalization code from executing a second time.
            GC.SuppressFinalize(this);
            // The finalizer is suppressed before clearing, so the unmanaged memory is released
            // exactly once through this path.
            InternalClear();
            disposed = true;
		} //end of InternalDispose
		
		/// <summary>
		/// returns the buffer at index.  This can be used to read the contents of the buffer, but should not be used to write to the buffer because of possibilities of overruns.
		/// </summary>
		/// <param name="index">the index of the sec_buffer</param>
		/// <returns>_SecBuffer pointer</returns>
		public unsafe _SecBuffer *ReturnBufferIndexPointer(UInt32 index)
		{
            _SecBuffer *sec_buffer;
            Security.Unmanaged.SSPIBufferDesc* BufferPointer = actual;

			// Valid indexes run from 0 to buffer_count - 1; with a count of 3, index 3 throws and
			// the index is carried as the status.
			if (index >= BufferPointer->buffer_count)
			{
				throw new Security.SSPIException("SEC_BUFFER index is out of range", (int) index);
			}
			// Pointer arithmetic steps in whole _SecBuffer structures, so index 2 points at the
			// third buffer and not at byte offset 2.
			sec_buffer = BufferPointer->buffers + index;

			return sec_buffer; 
		} //end of ReturnBufferIndex


		/// <summary>
		/// Associate an existing _SecBuffer with this _SecBufferDesc
		/// </summary>
		/// <param name="index">Offset into the buffer pool to associate this data buffer</param>
		/// <param name="buffer_size">Size of buffer to be associated</param>
		/// <param name="buffer">Pointer to actually data buffer</param>
		/// <param name="buffer_type">Type of this buffer</param><param name="readonly">readonly flag</param>
		/// 
		public unsafe void AssociateBuffer(UInt32 index, UInt32 buffer_size, void *buffer, UInt32 buffer_type, int @readonly)
		{
            _SecBuffer *sec_buffer;
            Security.Unmanaged.SSPIBufferDesc* BufferPointer = actual;

            // The same bounds rule as ReturnBufferIndexPointer, so nothing is written past the
            // last buffer entry.
            if (index >= BufferPointer->buffer_count)
			{
				throw new Security.SSPIException("SEC_BUFFER index is out of range", (int) index);
			}
			sec_buffer = BufferPointer->buffers + index;
			
			// The caller's memory is only referenced here, not copied, so it has to stay valid for
			// as long as the descriptor uses it.
			sec_buffer->buffer_address = buffer;		
			sec_buffer->buffer_length = buffer_size;
            uint Temp;

            // Any nonzero value counts as read-only and sets the high bit 0x80000000 of the type;
            // for example type 2 becomes 0x80000002.
            if (@readonly != 0)
            {
                Temp = 0x80000000u;
            }
            else
            {
                Temp = 0;
            }
			sec_buffer->buffer_type = Temp | buffer_type;
		} //end of AssociateBuffer

		
		
		/// <summary>
		/// Associate an existing _SecBuffer with this _SecBufferDesc
		/// </summary>
		/// <param name="index">Offset into the buffer pool to associate this data buffer</param>
		/// <param name="buffer_size">Size of buffer to be associated</param>
		/// <param name="buffer">Pointer to actually data buffer</param>
		/// <param name="buffer_type">Type of this buffer</param>
		/// 
		public unsafe void AssociateBuffer(UInt32 index, UInt32 buffer_size, void *buffer, UInt32 buffer_type)
		{
            _SecBuffer *sec_buffer;
            Security.Unmanaged.SSPIBufferDesc* BufferPointer = actual;

            if (index >= BufferPointer->buffer_count)
			{
				throw new Security.SSPIException("SEC_BUFFER index is out of range", (int) index);
			}
			sec_buffer = BufferPointer->buffers + index;
			
			sec_buffer->buffer_address = buffer;		
			sec_buffer->buffer_length = buffer_size;
			// The type is stored exactly as given, so any read-only bit must already be part of
			// buffer_type.
			sec_buffer->buffer_type = buffer_type;
		} //end of AssociateBuffer

		/// <summary>
		/// Associate an existing _SecBuffer with this _SecBufferDesc
		/// </summary>
		/// <param name="index">Offset into the buffer pool to associate this data buffer</param>
		/// <param name="buffer_size">Size of buffer to be associated</param>
		/// <param name="buffer">Pointer to actually data buffer</param>
		/// 
		public unsafe void AssociateBuffer(UInt32 index, UInt32 buffer_size, void *buffer)
		{
            _SecBuffer *sec_buffer;
            Security.Unmanaged.SSPIBufferDesc* BufferPointer = actual;

            if (index >= BufferPointer->buffer_count)
			{
				throw new Security.SSPIException("SEC_BUFFER index is out of range", (int) index);
			}
			sec_buffer = BufferPointer->buffers + index;
			
			sec_buffer->buffer_address = buffer;		
			sec_buffer->buffer_length = buffer_size;
			// The buffer type is reset to 0 here, so a type set earlier at this index is
			// overwritten.
			sec_buffer->buffer_type = 0;
		} //end of AssociateBuffer

		
		/// <summary>
		/// Creates a buffer and associates it with this specific buffer description
		/// </summary>
		/// <param name="index">Offset into the buffer pool to associate the data buffer</param>
		/// <param name="buffer_size">Size of SEC_BUFFER to be allocated</param>
		/// <param name="buffer_type">Type of buffer to be allocated</param>
		/// <param name="readonly">readonly flag</param>
		/// <param name="no_allocate">do not allocate space for the buffer - if it is an input</param>
		/// 
		public unsafe void BuildBuffer(UInt32 index, UInt32 buffer_size, UInt32 buffer_type, int @readonly, int no_allocate)
		{
            // The index range, the allocation and the meaning of the flags are all handled by
            // BDAddBuffer; each shorter overload below passes 0 for the flags it leaves out.
            Unmanaged.Native.BDAddBuffer(actual, index, buffer_size, buffer_type, @readonly, no_allocate);
		} //end of BuildBuffer

		/// <summary>
		/// Creates a buffer and associates it with this specific buffer description
		/// </summary>
		/// <param name="index">Offset into the buffer pool to associate the data buffer</param>
		/// <param name="buffer_size">Size of SEC_BUFFER to be allocated</param>
		/// <param name="buffer_type">Type of buffer to be allocated</param>
		/// <param name="readonly">readonly flag</param>
		/// 
		public unsafe void BuildBuffer(UInt32 index, UInt32 buffer_size, UInt32 buffer_type, int @readonly)
		{
            Unmanaged.Native.BDAddBuffer(actual, index, buffer_size, buffer_type, @readonly, 0);
		} //end of BuildBuffer

		/// <summary>
		/// Creates a buffer and associates it with this specific buffer description
		/// </summary>
		/// <param name="index">Offset into the buffer pool to associate the data buffer</param>
		/// <param name="buffer_size">Size of SEC_BUFFER to be allocated</param>
		/// <param name="buffer_type">Type of buffer to be allocated</param>
		/// 
		public unsafe void BuildBuffer(UInt32 index, UInt32 buffer_size, UInt32 buffer_type)
		{
            Unmanaged.Native.BDAddBuffer(actual, index, buffer_size, buffer_type, 0, 0);
		} //end of BuildBuffer

		/// <summary>
		/// Creates a buffer and associates it with this specific buffer description
		/// </summary>
		/// <param name="index">Offset into the buffer pool to associate the data buffer</param>
		/// <param name="buffer_size">Size of SEC_BUFFER to be allocated</param>
		/// 
		public unsafe void BuildBuffer(UInt32 index, UInt32 buffer_size)
		{
            Unmanaged.Native.BDAddBuffer(actual, index, buffer_size, 0, 0, 0);
		} //end of BuildBufferBuildBuffer

		/// <summary>Copy bytes from a buffer to a buffer of the BufferDesc.</summary>
		/// <param name="the_buffer">The bytes to copy.</param>
		public void CopyToBuffer(UInt32 index, byte[] the_buffer)
		{
			// Copies the whole array into the start of the buffer, with an offset of 0.
			CopyToBuffer(index, 0, the_buffer, (UInt32) the_buffer.Length);
		} //end of CopyBuffer

		/// <summary>
		/// Copy bytes from a buffer to a buffer of the BufferDesc at a given offset.
		/// </summary>
		/// <param name="index">The index of the buffer to write to in the buffer collection</param>
		/// <param name="offset">The offset to start writing.  Will be added twice, once to skip the offset in the source and once to start the offset in the destination.  This is not a bug.</param>
		/// <param name="the_buffer">The bytes to copy.</param>
		/// <param name="count">The number of bytes to copy.  The count should include the offset object size.</param>
		public unsafe void CopyToBuffer(UInt32 index, UInt32 offset, byte[] the_buffer, UInt32 count)
		{
			// When no buffer exists yet at this index, one of offset + count bytes with type 2 is
			// created first.
			if (this.get_Buffer(index) == IntPtr.Zero)
			{
				Unmanaged.Native.BDAddBuffer(actual, index, offset + count, 2, 0, 0);
			}
			// The offset shifts both source and destination: with offset 4 and count 3, bytes 4 to
			// 6 of the_buffer go to bytes 4 to 6 of the buffer, so the array must hold offset +
			// count bytes.
			for (UInt32 i = 0; i < count; ++i)
			{
				byte *sent = (byte*)this.get_Buffer(index).ToPointer() + i + offset;
				*sent = the_buffer[i + offset];
			}
		} // end of CopyBuffer

		/// <summary>
		/// Returns the void buffer pointer that was originally allocated by the caller.  It does not manipulate the buffer.  It is the responsibility of the caller to manage this buffer from this point.
		/// </summary>
		/// <param name="index">The index of the _SecBuffer in the descriptor</param>
		/// <returns>void pointer to the buffer</returns>
		public unsafe void *DisAssociateBuffer(UInt32 index)
		{
            // From here on the caller owns the returned memory and the descriptor no longer refers
            // to it.
            return Unmanaged.Native.BDDisAssociateBuffer(actual, index);
		} //end of DisAssociateBuffer


		/// <summary>
		/// Clears out the buffer structure and reorders it if more than one buffer is present.
		/// </summary>
		/// <param name="index">The index of the _SecBuffer in the descriptor</param>
		/// 
		public unsafe void RemoveBuffer(UInt32 index)
		{
            Unmanaged.Native.BDRemoveBuffer(actual, index);
		} //end of RemoveBuffer

		/// <summary>
		/// Used to discover the number of elements in the _SecBuffer
		/// </summary>
		public unsafe int BufferCount
		{
            // Dereferences actual without a check, so this needs a descriptor that was created and
            // not yet disposed.
            get { return (int)(actual->buffer_count); }
		} //end of BufferCount

        /// <summary>
        /// Hands out the raw native descriptor for calls made inside this assembly; the pointer
        /// becomes invalid once this object is disposed.
        /// </summary>
        internal unsafe Security.Unmanaged.SSPIBufferDesc* Descriptor
        {
            get { return (actual); }
        }


        /// <summary>
        /// Equivalent of the Dispose in MSDN based on Dispose
        /// </summary>
        /// <param name="disposing">Indicates whether Dispose was explicitly called or implicitly
        /// due to the use of the using( ) construct.</param>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs (UnmanagedType.U1)] bool disposing)
        {
            // Both paths release the unmanaged memory; only an explicit dispose also suppresses
            // finalization and marks the object as disposed.
            if (disposing)
            {
                // Take yourself off of the finalization queue
                // to prevent finalization code from executing a second time.
                GC.SuppressFinalize(this);
                InternalClear();
                disposed = true;
            }
            else
            {
                InternalClear();
            }
        } // end of Dispose

        /// <summary>
        /// Implement IDisposabl
        /// </summary>
        public void Dispose()
        {
            // Dispose of the object's unmanaged resources, operating
            // as if explicitly called.
            Dispose(true);

            // Prevent this object from being promoted to a later GC
            GC.SuppressFinalize(this);
        } // end of Dispose
    } // end of class SSPIBuferDesc
} //end of namespace EVDEVAN.Core.Security
