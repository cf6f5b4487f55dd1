using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using EVDEVAN.Core.Log4Net;
using EVDEVAN.Core.Queue;
using EVDEVAN.Core.Security;

namespace EVDEVAN.Core.Net
{
	/// <summary>
	/// A socket driven by asynchronous calls through AsyncSocketState. It keeps the channel's
	/// state, posts a new receive after each one completes, queues what arrives (or hands it to
	/// the secure engine) and tells the subclass through OnReceive and OnStateChange.
	/// </summary>
	public abstract class AsyncSocket : LTUniqueId, IAsyncSocket
	{
		private static EvdevanLogger LogTrace = LoggerManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private static readonly byte[] as_zero_buffer = new byte[0];

		protected Socket as_socket;
		protected ISecureEngine as_secure_engine;

		private NetEnums.SocketChannelState as_state;
		private ASInputActionType as_input_action = ASInputActionType.ASIAQueue;
		private readonly QSBDeque as_input_queue = new QSBDeque(4096);
		private AsyncSocketState as_receive_state;
		private AsyncSocketState as_last_receive_state;
		private bool as_in_error;
		private bool as_zero_buffer_read;
		private readonly object as_send_lock = new object();
		private int as_sends_pending;

		protected AsyncSocket()
		{
			as_state = NetEnums.SocketChannelState.SCS_notready;
		}

		/// <summary>
		/// Over a socket already connected (one accepted by a listener).
		/// </summary>
		protected AsyncSocket(Socket the_socket)
		{
			as_socket = the_socket;
			as_state = (the_socket != null && the_socket.Connected) ? NetEnums.SocketChannelState.SCS_connected : NetEnums.SocketChannelState.SCS_created;
		}

		protected AsyncSocket(AddressFamily the_addressfamily, SocketType the_sockettype, ProtocolType the_protocoltype)
			: this(new Socket(the_addressfamily, the_sockettype, the_protocoltype))
		{
		}

		public Socket NetSocket
		{
			get { return as_socket; }
		}

		public NetEnums.SocketChannelState State
		{
			get { return as_state; }
		}

		public ASInputActionType InputAction
		{
			get { return as_input_action; }
			set { as_input_action = value; }
		}

		/// <summary>
		/// Wait for data with zero-length reads, then read what is available.
		/// </summary>
		public bool ZeroBufferRead
		{
			get { return as_zero_buffer_read; }
			set { as_zero_buffer_read = value; }
		}

		public byte[] ZeroBuffer
		{
			get { return as_zero_buffer; }
		}

		public bool InError
		{
			get { return as_in_error; }
			set { as_in_error = value; }
		}

		public AsyncSocketState LastReceiveAsyncSocketState
		{
			get { return as_last_receive_state; }
			set { as_last_receive_state = value; }
		}

		public void Connect(EndPoint the_endpoint)
		{
			new AsyncSocketState(this).Connect(the_endpoint);
		}

		/// <summary>
		/// Posts a receive unless one is already outstanding.
		/// </summary>
		public void Receive()
		{
			if (as_receive_state == null)
				as_receive_state = new AsyncSocketState(this);
			as_receive_state.Receive(as_input_queue, SocketFlags.None);
		}

		public void Send(byte[] the_bytes)
		{
			lock (as_send_lock)
				as_sends_pending++;
			AsyncSocketState.Send(this, the_bytes, the_bytes.Length, SocketFlags.None);
		}

		/// <summary>
		/// Lets the sends already handed to the socket finish, sets the channel state to
		/// SCS_closed, then shuts the connection down and closes it.
		/// </summary>
		public virtual void DisconnectConnection()
		{
			Socket the_socket = as_socket;
			// A failed send aborts the channel, which ends the wait as well; a send the channel's
			// state did not let start is given up on after five seconds.
			DateTime give_up = DateTime.Now.AddSeconds(5);
			lock (as_send_lock)
				while (the_socket != null && as_sends_pending > 0 && as_state < NetEnums.SocketChannelState.SCS_closed && the_socket.Connected && DateTime.Now < give_up)
					Monitor.Wait(as_send_lock, 10);
			// Closed first: the receive that the shutdown interrupts then reports nothing more.
			if (as_state < NetEnums.SocketChannelState.SCS_closed)
				FireStateChange(NetEnums.SocketChannelState.SCS_closed, null);
			if (the_socket != null)
			{
				try
				{
					if (the_socket.Connected)
						the_socket.Shutdown(SocketShutdown.Both);
				}
				catch (SocketException se)
				{
					LogTraceSocketException(se, "Shutdown", "AsyncSocket.DisconnectConnection");
				}
				the_socket.Close();
			}
		}

		public void CBAccept(IAsyncResult ar)
		{
		}

		public void CBConnect(IAsyncResult ar)
		{
			try
			{
				as_socket.EndConnect(ar);
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			catch (SocketException se)
			{
				LogTraceSocketException(se, "EndConnect", "AsyncSocket.CBConnect");
				InError = true;
				FireStateChange(NetEnums.SocketChannelState.ConnectFailed, se);
				return;
			}
			FireStateChange(NetEnums.SocketChannelState.SCS_connected, null);
			// The owner may have closed the socket on hearing of the connection.
			if (as_state >= NetEnums.SocketChannelState.SCS_closed)
				return;
			FireStateChange(NetEnums.SocketChannelState.SCS_channel_open, null);
			Receive();
		}

		public void CBResolve(IAsyncResult ar)
		{
			try
			{
				OnResolve(new EnumedIPAddress(Dns.EndGetHostEntry(ar)));
			}
			catch (SocketException se)
			{
				LogTraceSocketException(se, "EndGetHostEntry", "AsyncSocket.CBResolve");
				FireStateChange(NetEnums.SocketChannelState.SCS_aborted, se);
			}
		}

		/// <summary>
		/// Data arrived: it goes to the secure engine when InputAction says so (to its negotiation
		/// until the channel is open), else to the input queue for OnReceive; then the next receive
		/// is posted.
		/// </summary>
		public void CBReceive(IAsyncResult ar, AsyncSocketState the_state, QSBuffer the_buffer)
		{
			if (as_input_action == ASInputActionType.ASIAEngine && as_secure_engine != null)
			{
				// Until the channel is open, what arrives is the peer's part of the handshake.
				if (as_secure_engine.EngineState < ISecureEngineState.EngineOpen)
					as_secure_engine.NegotiateChannel(the_buffer);
				else
					as_secure_engine.DecodeData(the_buffer);
			}
			else
			{
				as_input_queue.EnQueue(the_buffer);
				OnReceive(as_input_queue);
			}
			if (as_state < NetEnums.SocketChannelState.SCS_closed)
				Receive();
		}

		public void CBSend(IAsyncResult ar, AsyncSocketState the_state)
		{
			LogTrace.Trace(this, "Sent - {0}", the_state);
			lock (as_send_lock)
			{
				as_sends_pending--;
				Monitor.PulseAll(as_send_lock);
			}
		}

		public void FireStateChange(NetEnums.SocketChannelState new_state, Exception ex)
		{
			LogTrace.Trace(this, "State {0} -> {1}", as_state, new_state);
			// A receive or send that the close interrupted ends after it: the channel stays closed.
			if (as_state == NetEnums.SocketChannelState.SCS_closed && new_state == NetEnums.SocketChannelState.SCS_aborted)
				return;
			as_state = new_state;
			OnStateChange(new_state, ex);
		}

		public void LogTraceSocketException(SocketException ex, string ws_function, string calling_function)
		{
			LogTrace.Error(this, "{0} failed in {1}: {2} ({3})", ws_function, calling_function, ex.SocketErrorCode, ex.ErrorCode);
		}

		/// <summary>
		/// Called with the input queue each time data has been added to it.
		/// </summary>
		protected abstract void OnReceive(QSBDeque the_input_queue);

		protected virtual void OnStateChange(NetEnums.SocketChannelState new_state, Exception ex)
		{
		}

		protected virtual void OnResolve(EnumedIPAddress the_addresses)
		{
		}
	}
}
