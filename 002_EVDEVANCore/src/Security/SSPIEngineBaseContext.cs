using EVDEVAN.Core.Security.Unmanaged;

namespace EVDEVAN.Core.Security
{
	public abstract partial class SSPIEngineBase
	{
		~SSPIEngineBase()
		{
			Dispose(false);
		}

		/// <summary>
		/// Deletes the security context and frees the context block.
		/// </summary>
		private unsafe void OnFinalize()
		{
			if (sspieb_actual != null)
			{
				if (CurrentContextPtr != null && CurrentContextPtr->dwLower != -1)
					DeleteSecurityContext(CurrentContextPtr);
				Native.MemFree(sspieb_actual);
				sspieb_actual = null;
			}
			sspieb_engine_state = ISecureEngineState.EngineClosed;
		}

		protected unsafe void TraceEngineContextHandle(string what)
		{
			if (sspieb_actual == null || CurrentContextPtr == null)
				LogTrace.Trace(this, "{0} - no security context", what);
			else
				LogTrace.Trace(this, "{0} - security context {1:X8}.{2:X8}", what, CurrentContextPtr->dwUpper, CurrentContextPtr->dwLower);
		}

		/// <summary>
		/// Moves the engine to new_state and tells the EngineStateChange subscribers, with the
		/// SSPI status that caused it.
		/// </summary>
		protected void SetEngineState(ISecureEngineState new_state, int status)
		{
			sspieb_engine_state = new_state;
			EngineStateChange_delegate handlers = sspieb_engine_state_change;
			if (handlers != null)
				handlers(new_state, status);
		}
	}
}
