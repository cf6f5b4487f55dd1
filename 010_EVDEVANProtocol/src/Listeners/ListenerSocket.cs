/*
 * Wraps one listening TCP socket for a ListenerBase owner and keeps a chain of asynchronous
 * accepts running on it. BeginAccept queues an accept and counts it; CBAccept finishes that
 * accept, hands the connected socket to the owner's CBAccept, then queues the next one, so the
 * chain continues until something fails. All these callbacks share a count of queued accepts,
 * changed through Interlocked. When a failure lowers that count to zero, the socket is closed and
 * the owner's OnSocketFailure is called. Close sets a flag first, so the disposal error that a
 * deliberate close causes ends the callback quietly.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using EVDEVAN.Core.Log4Net;
using System.Threading;

namespace EVDEVAN.Protocol.Listeners
{
    public class ListenerSocket
    {
        /// <summary>
        /// The owner, which receives each accepted socket and is told when accepting stops for
        /// good.
        /// </summary>
        private ListenerBase ls_listener;
        private Socket ls_socket;
        private string ls_socket_name;
        /// <summary>
        /// Number of accepts begun and not yet finished. On the failure paths, only the callback
        /// that brings it to zero closes the socket and notifies the owner.
        /// </summary>
        private int ls_queued_accept_count;
        /// <summary>
        /// Set by Close before the socket is closed, so CBAccept can tell a requested shutdown from
        /// an unexpected disposal.
        /// </summary>
        private bool ls_close_called;

        static protected EvdevanLogger LogTrace = LoggerManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ListenerBase.ListenerState ListenerState { get { return ls_listener.CurrentState; } }

        internal Socket Socket { get { return ls_socket; } }

        /// <summary>
        /// Binding and listening here means an address already in use fails the constructor, before
        /// any accept starts; the socket listens once, with a backlog of 10 pending connections.
        /// </summary>
        internal ListenerSocket(ListenerBase listener, IPEndPoint endPoint)
        {
            ls_listener = listener;
            ls_socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            ls_socket.Bind(endPoint);
            ls_socket.Listen(10);
            ls_queued_accept_count = 0;
            // Holds only the address, not the port; ToString returns it, so it is what log lines
            // show for this instance.
            ls_socket_name = "ListenerSocket(" + endPoint.Address.ToString() + ")";

            LogTrace.Debug(this, "Constructed - Listener: {0}", listener);
        }

        internal ListenerSocket(ListenerBase listener, IPAddress address, int port):
            this(listener, new IPEndPoint(address, port))
            { }

        internal void BeginAccept()
        {
            // Passes this instance as the async state; CBAccept runs when a connection arrives or
            // the socket is closed.
            ls_socket.BeginAccept(CBAccept, this);
            Interlocked.Increment(ref ls_queued_accept_count);
            return;
        }

        /// <summary>
        /// When an Accept is resulted
        /// </summary>
        private void CBAccept(IAsyncResult ar)
        {
            Socket accept_socket;
            int error_count = 0;

            // The loop exists only so EndAccept can be retried after NoBufferSpaceAvailable; every
            // other path breaks or returns.
            while (true)
            {
                try
                {
                    accept_socket = ls_socket.EndAccept(ar);
                    LogTrace.Trace(this, "Socket/Result: {0}/{1}", accept_socket.Handle, ar);
                    break;
                }
                catch (ObjectDisposedException)
                {
                    // A deliberate Close is expected to dispose the pending accept, so nothing is
                    // logged, counted or reported.
                    if (this.ls_close_called)
                    {
                        // ReSharper disable once RedundantJumpStatement
                        return;
                    }

                    LogTrace.Alert(this, "Failed with disposed object - Listen/BeginAccept discontinued");
                    // The accept chain ends here; the socket is closed and the owner notified only
                    // when no other accept is still queued.
                    if (Interlocked.Decrement(ref ls_queued_accept_count) == 0)
                    {
                        this.Close();
                        ls_listener.OnSocketFailure(this);
                    }
                    return;
                }
                catch (SocketException socket_ex)
                {
                    if (socket_ex.SocketErrorCode == SocketError.NoBufferSpaceAvailable)
                    {
                        // Allows two retries: first failure compares 0 < 2 and logs 1 retry left,
                        // second compares 1 < 2 and logs 0, third compares 2 < 2 and gives up,
                        // after three attempts 100 ms apart.
                        if (error_count++ < 2)
                        {
                            LogTrace.Alert(this, "EndAccept failed due to lack of buffer space - Retrying {0} times.", 2-error_count);
                            Thread.Sleep(100);
                            continue;
                        }

                        LogTrace.Alert(this, "EndAccept failed due to lack of buffer space - Listen/BeginAccept discontinued");
                        if (Interlocked.Decrement(ref ls_queued_accept_count) == 0)
                        {
                            this.Close();
                            ls_listener.OnSocketFailure(this);
                        }
                        return;
                    }

                    // A reset during accept is treated as a problem with that one connection: no
                    // socket is handed on, but the next accept is still queued.
                    if (socket_ex.SocketErrorCode == SocketError.ConnectionReset) // TMT-20237 - This error means the client does not understand TCP/IP
                    {
                        LogTrace.Alert(this, "EndAccept failed WSAError = {0} - Listen/BeginAccept continuing", socket_ex.ErrorCode);
                        accept_socket = null;
                        break;
                    }

                    LogTrace.Alert(this, "EndAccept failed WSAError = {0} - Listen/BeginAccept discontinued", socket_ex.ErrorCode);
                    if (Interlocked.Decrement(ref ls_queued_accept_count) == 0)
                    {
                        this.Close();
                        ls_listener.OnSocketFailure(this);
                    }
                    return;
                }
                catch (Exception ex)
                {
                    // Any other error ends the chain; the state of the socket and the async result
                    // is logged for diagnosis first.
                    LogTrace.Alert(this, "EndAccept failed - Listen/BeginAccept discontinued", ex);
                    if (ls_socket == null)
                    {
                        LogTrace.Error(this, "{0}", "    ls_socket was null");
                    }

                    if (ar != null)
                    {
                        LogTrace.Error(this, "    ar was {0}", ar);
                        if (ar.AsyncState != null)
                        {
                            LogTrace.Error(this, "      ar.AsyncState was {0}", ar.AsyncState);
                        }
                        else
                        {
                            LogTrace.Error(this, "{0}", "      ar.AsyncState was null");
                        }
                    }
                    else
                    {
                        LogTrace.Error(this, "{0}", "    ar was null");
                    }

                    if (Interlocked.Decrement(ref ls_queued_accept_count) == 0)
                    {
                        this.Close();
                        ls_listener.OnSocketFailure(this);
                    }
                    
                    return;
                }
            }

            // Null only after a connection reset.
            if (accept_socket != null)
            {
                // The owner handles the new socket on this callback thread, and the next accept is
                // queued only after it returns.
                ls_listener.CBAccept(accept_socket);
            }

            // Call the next accept
            try
            {
                // The pending accept has finished; BeginAccept raises the count again.
                Interlocked.Decrement(ref ls_queued_accept_count);
                // The count was lowered just before this call, so if BeginAccept throws, the count
                // no longer includes the finished accept.
                BeginAccept();    
            }
            catch (ObjectDisposedException)
            {
                LogTrace.Alert(this, "Listen/BeginAccept shutdown due to closed socket");
                // The count was already lowered for the finished accept.
                if (ls_queued_accept_count == 0)
                {
                    this.Close();
                    ls_listener.OnSocketFailure(this);
                }
                return;
            }
            catch (SocketException socket_ex)
            {
                LogTrace.Alert(this, "Listen/BeginAccept failed WSAError = {0}", socket_ex.ErrorCode);
                // The count was already lowered for the finished accept.
                if (ls_queued_accept_count == 0)
                {
                    this.Close();
                    ls_listener.OnSocketFailure(this);
                }
                return;
            }
        }

        /// <summary>
        /// Called to close the listener socket
        /// </summary>
        internal void Close()
        {
            // Repeated calls do nothing; the flag is set before closing so the accept callback
            // triggered by the close already sees it.
            if (ls_socket != null && !ls_close_called)
            {
                this.ls_close_called = true;
                this.ls_socket.Close();
            }
        }

        public override String ToString()
        { return this.ls_socket_name; }
    }
}
