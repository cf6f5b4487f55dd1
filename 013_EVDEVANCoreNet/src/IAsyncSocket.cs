using System;
using System.Net.Sockets;
using EVDEVAN.Core.Queue;

namespace EVDEVAN.Core.Net
{
	/// <summary>
	/// What an AsyncSocketState needs of the socket it works for, and calls back on completion.
	/// </summary>
	public interface IAsyncSocket
	{
		Socket NetSocket { get; }
		bool ZeroBufferRead { get; }
		byte[] ZeroBuffer { get; }
		NetEnums.SocketChannelState State { get; }
		bool InError { get; set; }
		AsyncSocketState LastReceiveAsyncSocketState { get; set; }

		void CBAccept(IAsyncResult ar);
		void CBConnect(IAsyncResult ar);
		void CBResolve(IAsyncResult ar);
		void CBReceive(IAsyncResult ar, AsyncSocketState the_state, QSBuffer the_buffer);
		void CBSend(IAsyncResult ar, AsyncSocketState the_state);
		void FireStateChange(NetEnums.SocketChannelState new_state, Exception ex);
		void LogTraceSocketException(SocketException ex, string ws_function, string calling_function);
	}

	/// <summary>
	/// What becomes of received data: queued for the owner, or passed through the secure engine.
	/// </summary>
	public enum ASInputActionType
	{
		ASIAQueue,
		ASIAEngine
	}
}
