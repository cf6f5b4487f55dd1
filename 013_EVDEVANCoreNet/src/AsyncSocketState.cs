using System;
using System.Net;
using System.Net.Sockets;

using System.Reflection;

using EVDEVAN.Core.Log4Net;
using EVDEVAN.Core.Queue;

namespace EVDEVAN.Core.Net
{
	/// <summary>
	/// Saves AsyncSocket state for asynchronous connect, read, write operations
	/// </summary>
	public class AsyncSocketState : LTUniqueId
	{

		private bool receive_in_progress ;

		/// <summary>
		/// client connection with socket info, non-blocking I/Ousing async socket calls
		/// </summary>
		private IAsyncSocket					socket_container ; 
		/// <summary>
		/// host name to resolve
		/// </summary>
		private string host_name; 

		/// <summary>
		/// to receive client data buffer
		/// </summary>
		private QSBuffer		ass_recv_buffer ; 
		/// <summary>
		/// to send client data buffer
		/// </summary>
		private QSBuffer		ass_send_buffer ; 

		/// <summary>
		/// Number of transfered bytes to read the state of the socket
		/// </summary>
		private int			io_bytes ;

		/// <summary>
		/// Socket flags to use in receive async calls
		/// </summary>
		private SocketFlags	recv_flags ;

		/// <summary>
		/// Logger for this class
		/// </summary>
		private static EvdevanLogger LogTrace = LoggerManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Number of transfered bytes to read the state of the socket
		/// </summary>
		public int BytesTransfered
		{
			get { return io_bytes ; }
		}

		/// <summary>
		/// Host name to be resolved, resolve uses this string
		/// </summary>
		public string HostName
		{
			get { return host_name ; }
		}

		/// <summary>
		/// Constructor: Make sure the_socket_container is not null and properly initialized
		/// </summary>
		/// <param name="the_socket_container"></param>
		/// <exception cref="InvalidOperationException">the_socket_container cannot be null</exception>
		public AsyncSocketState(IAsyncSocket the_socket_container)
		{
			if( the_socket_container == null ) {
				throw new
					InvalidOperationException("Socket container is null") ;
			}
			socket_container = the_socket_container ;
			receive_in_progress = false;
		}

		/// <summary>
		/// Called from socket_container for listening socket
		/// </summary>
		public void Accept()
		{
		}

		/// <summary>
		/// Call back function from accept called. Accept should have been already results so this
		/// should occur quickly
		/// </summary>
		/// <param name="ar"></param>
		private
			void CBAccept(IAsyncResult ar)
		{
			LogTrace.Trace(
				socket_container,"I/O Completed - {0}",this) ;
			// call from thread pool, returns a listening socket
			socket_container.CBAccept( ar ) ;
		}

		/// <summary>
		/// Call back function from Connect
		/// </summary>
		/// <param name="ar"></param>
		private
			void CBConnect(IAsyncResult ar)
		{
			LogTrace.Trace(
				socket_container,"I/O Completed - {0}",this) ;

			// call from thread pool
			socket_container.CBConnect( ar ) ;
		}

		/// <summary>
		/// Callback function from Receive. This should be called from a separate thread often,
		/// post handling of data needs to occur immediately to cut down on queueing of events.
		/// </summary>
		/// <param name="ar"></param>
		private
			void CBReceive(IAsyncResult ar)
		{
			try
			{
				// lock this till all operations seen here are complete ;
				// the send functions see if this State has a receive in progress;
				// if so it queues the data to be sent to avoid context switching errors

				QSBuffer ar_buffer ;
				// The lock on this instance is shared with Receive, so a new receive cannot start
				// while this completion is still deciding on io_bytes and the buffer.
				lock( this ) {

					// If the socket is gone or disconnected, EndReceive is skipped and io_bytes is
					// set to 0, which the code below treats as a closed connection.
					if( (socket_container.NetSocket == null)||! socket_container.NetSocket.Connected ) {
						io_bytes = 0 ;
					}
					else {
						// Handle data ;
						if( (io_bytes = socket_container.NetSocket.EndReceive (
							ar))== 0)
						{
							// BUT there is something to read.
							int the_available ;
							try {
								// A zero-byte completion comes back both from a zero-length buffer
								// read and from a peer close. Checking Available tells them apart:
								// pending bytes mean data is waiting, none means the peer closed.
								if( (the_available = socket_container.NetSocket.Available) > 0 )
								{
									// The buffer is sized to exactly what Available reports. For
									// example, 512 pending bytes gives a 512-byte buffer and a
									// request of 512 in the synchronous Receive.
									ass_recv_buffer = new QSBuffer(the_available);
									LogTrace.Verbose(
										socket_container,
										"Attempting synchronous receive of {0} bytes",
										the_available) ;
									try {
										io_bytes = socket_container.NetSocket.Receive (
											ass_recv_buffer.Bytes,
											0,
											the_available,
											recv_flags ) ;
										// Receive may return fewer bytes than Available reported.
										// That is only logged, and io_bytes keeps the short count,
										// so EndFill uses the real length.
										if( io_bytes != the_available  )
										{
											LogTrace.Verbose(
												socket_container,
												"Synchronous receive was short {0}",
												io_bytes) ;
										}
									}
									catch(Exception eb ) {
										if( eb is SocketException ) {
											LogTraceSocketException(
												(SocketException)eb,
												"Receive",
												"LogTraceSocketException") ;
										}
										else {
											LogTrace.Error(
												string.Format(
													"{0} Synchronous Receive\tfailed\r\n{1}",
													socket_container, 
													eb)) ;
										}
										// A failed synchronous read closes the channel. io_bytes
										// is then set to 0, so the path below sees a close as
										// well.
										Closed(eb) ;
										io_bytes = 0 ; 
									}
								}
							}
							catch( SocketException ea ) {
								LogTraceSocketException( ea, "Available", "LogTraceSocketException") ;
								io_bytes = 0 ;
							}
							catch( Exception ec ) {
								// The flag is cleared before rethrowing so a later Receive call is
								// not blocked forever. Rethrowing with "throw ec" resets the stack
								// trace.
								receive_in_progress = false ;
								throw ec ;
							}
						}
					}

					// Zero io_bytes indicates a close connection
					if( io_bytes != 0 ) {
						// This is reached only with io_bytes > 0, and only after ass_recv_buffer
						// has been filled either by BeginReceive or by the synchronous read.
						ass_recv_buffer.EndFill(  io_bytes ) ;

						if( LogTrace.IsVerboseEnabled )
						{
				
							LogTrace.Verbose(
								socket_container, 
								"Completed - Bytes: {0} {1} {2:dump}",
								io_bytes, 
								this,
								ass_recv_buffer) ;
						}
						else if( LogTrace.IsTraceEnabled ) {

							LogTrace.Trace(
								socket_container, 
								"Completed - Bytes: {0} {1} {2:info}",
								io_bytes, 
								this,
								ass_recv_buffer) ;
						}
						else {
							LogTrace.Debug(
								socket_container, 
								"Completed - Bytes: {0} {1}",
								io_bytes, 
								this) ;
						}
					}
					else {
						LogTrace.Trace(
							socket_container, 
							"Normal socket connection closed detected");
						// The early return skips the CBReceive dispatch and leaves
						// receive_in_progress set.
						Closed( 
							new ApplicationException(
								"Connection closed by peer")) ;
						return ;
					}

					// *** Must be done here so that the callback event can process it the buffer
					socket_container.LastReceiveAsyncSocketState = this ;

					// This MUST be false here since CBReceive can run multiple copies of itself
					// in ThreadPool threads.  This will permit a zero byte io_bytes read
					// in every case ever possible.

					ar_buffer = ass_recv_buffer ;
					// The flag is cleared inside the lock, after the buffer reference is copied to
					// ar_buffer. The dispatch below then runs outside the lock and can call
					// Receive again without deadlocking.
					receive_in_progress = false ;
				}
				
				socket_container.CBReceive( ar, this, 
					ar_buffer ) ;

			}
			catch( SocketException se ) {
				// http://support.microsoft.com/default.aspx?kbid=229751
				socket_container.InError = true ;
				// Abort, reset and network-reset errors are the usual ways a peer drops a
				// connection. They are logged only at verbose level, but every socket error still
				// marks the container in error and aborts it.
				if( (se.ErrorCode != (int)SocketError.ConnectionAborted
					&&se.ErrorCode != (int)SocketError.ConnectionReset
					&&se.ErrorCode != (int)SocketError.NetworkReset)||
					LogTrace.IsVerboseEnabled ) {
					LogTraceSocketException(
						se,
						"EndReceive",
						"AsyncSocketState.CBReceive") ;
				}
				socket_container.FireStateChange(
					NetEnums.SocketChannelState.SCS_aborted, se);
			}
			catch (ObjectDisposedException ode) {
				// Object disposed ; We need to close this connection and add it back to
				// the list of available threads.

				LogTrace.Verbose(
					socket_container,
					"I/O failed - disposed - Exception",
					ode) ;
				// Closed is fired only if the socket still reports itself connected.
				lock(socket_container) {
					if( socket_container.NetSocket!= null && socket_container.NetSocket.Connected ) {
						Closed( ode ) ;
					}
				}
			}

		}

		/// <summary>
		/// Callback function from socket_container.AsyncSocketState.Resolve method
		/// </summary>
		/// <param name="ar"></param>
		private void CBResolve(IAsyncResult ar)
		{
			LogTrace.Trace(
				socket_container,"I/O Completed - {0}",this) ;

			// call from thread pool
			socket_container.CBResolve( ar ) ;
		}

		/// <summary>
		/// Callback for send operations
		/// </summary>
		/// <param name="ar"></param>
		private void CBSend(IAsyncResult ar)
		{
			try {
				// data sent
				io_bytes = socket_container.NetSocket.EndSend(ar); 
				LogTrace.Trace(
					socket_container,
					"I/O Completed - Bytes: {0} {1} {2:info}",
					io_bytes,
					this,
					ass_send_buffer) ;

				// The reference to the send buffer is dropped once the send completes, so the
				// buffer is not held by this state object.
				ass_send_buffer = null ;

				socket_container.CBSend(	ar, this ) ;
			}
			catch (SocketException se) {
				socket_container.InError = true ;
				if( (se.ErrorCode != (int)SocketError.ConnectionAborted
					&&se.ErrorCode != (int)SocketError.ConnectionReset
					&&se.ErrorCode != (int)SocketError.NetworkReset)||
					LogTrace.IsVerboseEnabled ) {
					LogTraceSocketException(
						se,
						"EndSend",
						"AsyncSocketState.CBSend") ;
				}
				socket_container.FireStateChange(
					NetEnums.SocketChannelState.SCS_aborted, se);
			}
			catch( NullReferenceException nre ) {
				LogTrace.Verbose(
					socket_container,
					"I/O failed - null Reference - Exception",
					nre) ;
				socket_container.InError = true ;
				socket_container.FireStateChange(
					NetEnums.SocketChannelState.SCS_aborted, nre);
			}
			catch (ObjectDisposedException ode) {
				LogTrace.Verbose(
					socket_container,
					"I/O failed - Disposed - Exception",
					ode) ;
				socket_container.InError = true ;
				socket_container.FireStateChange(
					NetEnums.SocketChannelState.SCS_aborted, ode);
			}
		}

		/// <summary>
		/// If not already closed, fire a state change to SCS_closed.
		/// </summary>
		/// <param name="ex">if not null, will show exception as trace information</param>
		private void Closed( Exception ex ) {
			LogTrace.Verbose( this, "Entered ") ;
			if( ex != null )
				LogTrace.Trace( this, "Exception", ex ) ;

			// This relies on the SocketChannelState ordering: any state at or past SCS_closed is
			// never closed again, so the event fires at most once for each transition.
			if( socket_container.State < NetEnums.SocketChannelState.SCS_closed )
			{
				socket_container.FireStateChange(
					NetEnums.SocketChannelState.SCS_closed, ex) ;
			}

			long struct_gctotalmemory = GC.GetTotalMemory( false ) ;
			LogTrace.Info(this, "GC TotalMemory: {0}", struct_gctotalmemory ) ;
			// Above about 80 MB of managed heap, a full collection of every generation is forced
			// after each close.
			if( struct_gctotalmemory > 80000000 )
			{
				LogTrace.Notice(
					60,
					this,
					"Current memory used {0}; GC Collection started",
					struct_gctotalmemory) ;
				GC.Collect( GC.MaxGeneration ) ;
			}
		}

		/// <summary>
		/// Connect to host
		/// </summary>
		/// <param name="the_endpoint"></param>
		public void Connect( EndPoint the_endpoint)
		{

			try
			{
				// The callback is handed this object as its state. CBConnect then hands the result
				// on to the container.
				socket_container.NetSocket.BeginConnect( 
					the_endpoint, 
					new AsyncCallback(CBConnect),
					this ) ;
				LogTrace.Trace(
					socket_container,
					"I/O Initiated - {0}",
					this) ;
			}
			catch (SocketException se) {
				LogTraceSocketException( se, "BeginConnect", "AsyncSocketState.Connect") ;
				socket_container.FireStateChange(
					NetEnums.SocketChannelState.SCS_aborted, se);
			}
			catch( ObjectDisposedException ode ) {
				LogTrace.Verbose(
					socket_container,
					"I/O failed - disposed - Exception",
					ode) ;
				socket_container.FireStateChange(
					NetEnums.SocketChannelState.SCS_aborted, ode);
			}
		}

		/// <summary>
		/// Log a socket exception through the socket container
		/// </summary>
		/// <param name="ex"> Exception on hand </param>
		/// <param name="ws_function"> Windows socket function in error</param>
		/// <param name="calling_function"> Calling code error will be logged under</param>
		private void LogTraceSocketException(SocketException ex, string ws_function, string calling_function) {
			socket_container.LogTraceSocketException( ex, ws_function, calling_function ) ;
		}


		/// <summary>
		/// Initiate a receive or receive from buffer queue.
		/// </summary>
		/// <param name="the_queue"> buffer queue</param>
		/// <param name="the_flags"> socket flags</param>
		/// <returns> TRUE: if BeginReceive was initiated in this call</returns>
		public bool Receive( QSBDeque the_queue, SocketFlags the_flags )
		{
			// lock this till all operations seen here are complete ;
			// the send functions see if this State has a receive in progress;
			// if so it queues the data to be sent to avoid context switching errors

			lock( this )
			{
				// A receive is started only once the channel has left the notready, created and
				// cleared states. In those states the method just logs and returns false.
				if( 
					! (
					socket_container.State == NetEnums.SocketChannelState.SCS_notready ||
					socket_container.State == NetEnums.SocketChannelState.SCS_created ||
					socket_container.State == NetEnums.SocketChannelState.SCS_cleared
					) )
				{
					try
					{
						if( socket_container.NetSocket == null ) {
							socket_container.FireStateChange(
								NetEnums.SocketChannelState.SCS_aborted,
								new ApplicationException("NetSocket is null"));
							return false ;
						}
						{
							// At most one receive is outstanding per state object. A second call
							// while one is pending only logs and returns false.
							bool bool_rip = receive_in_progress ;
							if( ! bool_rip )
							{
								receive_in_progress = true ;
								// Zero-buffer mode posts a read of size 0 to wait for readiness.
								// The flags are kept in recv_flags so CBReceive can do the real
								// synchronous read with the same flags.
								if( socket_container.ZeroBufferRead )
								{
									// zero length buffer method
									recv_flags = the_flags ;
									socket_container.NetSocket.BeginReceive(
										socket_container.ZeroBuffer, 0, 0,		// buffer, offset, size of buffer
										the_flags, new AsyncCallback(CBReceive), this);

									LogTrace.Trace(
										socket_container,
										"I/O Initiated - ZeroBuffer {0}",
										this) ;
								}
								else
								{
									// Create a new Queue buffer each time one is needed to ensure
									// state is not held that will corrupt it.
									ass_recv_buffer = new QSBuffer(the_queue.BufferSize) ;
									socket_container.NetSocket.BeginReceive(
										ass_recv_buffer.Bytes, 0, the_queue.BufferSize,		// buffer, offset, size of buffer
										the_flags, new AsyncCallback(CBReceive), this);

									LogTrace.Trace(
										socket_container,
										"I/O Initiated - {0}/{1}",
										ass_recv_buffer,
										this ) ;
								}
								return true ;
							}
							else {
								LogTrace.Verbose(
									socket_container,
									"Receive In-progress - {0}",
									this) ;
							}
						}

					}
					catch (SocketException se) {
						if( (se.ErrorCode != (int)SocketError.ConnectionAborted
							&&se.ErrorCode != (int)SocketError.ConnectionReset
							&&se.ErrorCode != (int)SocketError.NetworkReset)||
							LogTrace.IsVerboseEnabled ) {
							LogTraceSocketException(se,"BeginReceive", "AsyncSocketState.Receive") ;
						}
						socket_container.FireStateChange(
							NetEnums.SocketChannelState.SCS_aborted, se);
					}
				}
				else
				{
					LogTrace.Trace(
						socket_container,
						"Receive not initiated; State: {0}",
						socket_container.State) ;

				}

			} // end lock
			return false ;
		}

		/// <summary>
		/// Resolve a hostname returning enumerated IP addresses.  This function is
		/// designed to work with the EnumedIPAddress class the is no longer used.
		/// The send methods will not work with this class.
		/// </summary>
		/// <param name="the_hostname"></param>
		[Obsolete("Use EnumedIPAddress Resolve(string,bool)")]
		public void Resolve( string the_hostname )
		{
			try
			{
				host_name = the_hostname ;
				Dns.BeginGetHostEntry(
					the_hostname,
					new AsyncCallback( CBResolve ), this ) ;
				LogTrace.Trace(
					socket_container,
					"I/O Initiated - {0}",
					this) ;
			}
			catch (SocketException se) {
				LogTraceSocketException( se, "BeginGetHostEntry", "AsyncSocketState.Resolve") ;
				socket_container.FireStateChange(
					NetEnums.SocketChannelState.SCS_aborted, se);
			}
		}

		/// <summary>
		/// Resolve a host name, this static version will check for IP addresses and
		/// bypass DNS; this is used when the caller is passed an EnumedIPAddress
		/// string that was resolved in a previous operation
		/// </summary>
		/// <param name="hostnameIPAddress"></param>
		/// <param name="useGivenIPAddress"></param>
		/// <returns></returns>
		public EnumedIPAddress Resolve( string hostnameIPAddress, bool useGivenIPAddress )
		{
			host_name = hostnameIPAddress;
			// With useGivenIPAddress set, a literal address skips DNS and is returned at once as a
			// single-entry list. A FormatException falls through to the DNS lookup instead.
			if( useGivenIPAddress )
			{
				// Should be an IP address
				IPAddress the_ip ;
				IPHostEntry the_host_entry ;
				try
				{
					the_ip = IPAddress.Parse(hostnameIPAddress);
					LogTrace.Verbose(this, "{0} treated as an IP address", hostnameIPAddress);
					the_host_entry = new IPHostEntry();
					the_host_entry.AddressList = new IPAddress[1];
					the_host_entry.AddressList[0] = the_ip;
					return new
						EnumedIPAddress(the_host_entry) ;
				}
				catch(System.FormatException )
				{
					// Do nothing
				}
			}
			try
			{
				// In the DNS path the result arrives later through CBResolve, so the method
				// returns null.
				Dns.BeginGetHostEntry(
					hostnameIPAddress,
					new AsyncCallback( CBResolve ), this ) ;
				LogTrace.Trace(
					socket_container,
					"I/O Initiated - {0}",
					this) ;
			}
			catch (SocketException se) {
				LogTraceSocketException( se, "BeginGetHostEntry", "AsyncSocketState.Resolve") ;
				socket_container.FireStateChange(
					NetEnums.SocketChannelState.SCS_aborted, se);
			}
			return null ;
		}

		/// <summary>
		/// Send buffer to an AsyncSocketContainer( IAsyncSocket )
		/// </summary>
		/// <param name="the_socket_container"></param>
		/// <param name="the_buffer"></param>
		/// <param name="the_length"></param>
		/// <param name="the_flags"></param>
		public static void Send(
			IAsyncSocket the_socket_container,
			byte[] the_buffer, int the_length, SocketFlags the_flags )
		{
			try {

				// Each send gets its own new AsyncSocketState, so send buffers never share one
				// state object. Any exception, including a null NetSocket, aborts the channel.
				if( the_socket_container.NetSocket.Connected )
				{
					var the_ass_send = new AsyncSocketState(the_socket_container) ;
					the_ass_send.Send(
						the_buffer, the_length, the_flags ) ;
				}
			}
			catch(Exception e){
				the_socket_container.FireStateChange(
					NetEnums.SocketChannelState.SCS_aborted, e);

			}
		}

		/// <summary>
		/// Send a QSBuffer to the a socket
		/// </summary>
		/// <param name="the_socket_container"></param>
		/// <param name="the_buffer"></param>
		/// <param name="the_flags"></param>
		public static void Send(
			IAsyncSocket the_socket_container,
			QSBuffer the_buffer,
			SocketFlags the_flags )
		{
			try
			{
				if( the_socket_container.NetSocket.Connected )
				{
					var the_ass_send = new AsyncSocketState(the_socket_container) ;
					the_ass_send.Send(
						the_buffer, the_flags ) ;
				}
			}
			catch(Exception e){
				the_socket_container.FireStateChange(
					NetEnums.SocketChannelState.SCS_aborted, e);

			}
		}

		/// <summary>
		/// Send a deque with async sockets; this uses the standard send operation
		/// </summary>
		/// <param name="the_socket_container"></param>
		/// <param name="the_queue"></param>
		/// <param name="the_flags"></param>
		public static void Send(
			IAsyncSocket the_socket_container,
			QSBDeque the_queue,
			SocketFlags the_flags )
		{
			// Locking the container keeps queued buffers from interleaving with other queue sends
			// on the same container. Buffers dequeued while the socket is disconnected are dropped
			// without being sent.
			lock( the_socket_container ) {
				QSBuffer the_buffer ;
				try
				{
					while( (the_buffer = the_queue.DeQueue())!=null ) {
						if( the_socket_container.NetSocket.Connected )
						{
							var the_ass_send =
								new AsyncSocketState(the_socket_container) ;
							the_ass_send.Send(
								the_buffer, the_flags ) ;
						}
					}
				}
				catch(Exception e){
					the_socket_container.FireStateChange(
						NetEnums.SocketChannelState.SCS_aborted, e);
					// After a failure the rest of the queue is discarded.
					the_queue.Clear();
				}
			}
		}


		/// <summary>
		/// Send a buffer that is known not to be modified
		/// </summary>
		/// <param name="the_buffer"></param>
		/// <param name="the_length"></param>
		/// <param name="the_flags"></param>
		public void Send(
			byte[] the_buffer,
			int the_length,
			SocketFlags the_flags )
		{
			// Sending is also allowed in SCS_aborted and SCS_connected. In every other state the
			// data is dropped and only logged.
			if( socket_container.State == NetEnums.SocketChannelState.SCS_user_channel_open ||
				socket_container.State == NetEnums.SocketChannelState.SCS_secure_channel_open ||
				socket_container.State == NetEnums.SocketChannelState.SCS_channel_open ||
				socket_container.State == NetEnums.SocketChannelState.SCS_aborted ||
				// Building secure connection for tunneling
				socket_container.State == NetEnums.SocketChannelState.SCS_connected )
			{
				try
				{
					if( LogTrace.IsVerboseEnabled )
					{
						LogTrace.Verbose(
							socket_container,
							"Initiating I/O - {0}{1}",
							this,
							ArrayFormatter.Dump( the_buffer, ArrayFormatterFormat.Hexadecimal, the_length)) ;
					}
					else
					{
						LogTrace.Trace(
							socket_container,"Initiating I/O - {0}", this) ;
					}

					socket_container.NetSocket.BeginSend(
						the_buffer, 0, the_length,
						the_flags, new AsyncCallback( CBSend ), this ) ;
				}
				catch (SocketException se) {
					LogTrace.Verbose(
						socket_container,
						"SocketException",
						se) ;
					if( (se.ErrorCode != (int)SocketError.ConnectionAborted
						&&se.ErrorCode != (int)SocketError.ConnectionReset
						&&se.ErrorCode != (int)SocketError.NetworkReset)||
						LogTrace.IsVerboseEnabled ) {
						LogTraceSocketException(se,"BeginSend" , "AsyncSocketState.Send") ;
					}
					socket_container.FireStateChange(
						NetEnums.SocketChannelState.SCS_aborted, se);
				}
			}
			else
			{
				LogTrace.Trace( socket_container,
					"Send not initiated; State: {0}", socket_container.State) ;
			}
		}

		/// <summary>
		/// Send a buffer that is in the QSBuffer class
		/// </summary>
		/// <param name="the_buffer"></param>
		/// <param name="the_flags"></param>
		public void Send(
			QSBuffer the_buffer,
			SocketFlags the_flags )
		{
			// The buffer is stored before the send starts so CBSend can log it and then release
			// it.
			ass_send_buffer = the_buffer ;
			Send(
				the_buffer.Bytes, the_buffer.DataLength, the_flags ) ;
		}

	}
}
