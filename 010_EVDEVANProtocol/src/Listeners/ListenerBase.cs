using System;
using System.Net;
using System.Net.Sockets;

using EVDEVAN.Core.Log4Net;

using EVDEVAN.Core.Net;
using EVDEVAN.Core.Queue;

using EVDEVAN.Core.Security;
using EVDEVAN.Core.Security.Cryptography;

using System.Collections.Generic;
using System.Reflection;

namespace EVDEVAN.Protocol.Listeners
{
    /// <summary>
    /// ListenerBase class is used as the base for all listener classes.  This
    /// class provides all common methods and properties used by all listeners.
    /// </summary>
    public abstract class ListenerBase
        {
        /// <summary>
        /// Built from the declaring type, so every derived listener shares this one logger.
        /// </summary>
        protected static EvdevanLogger LogTrace = LoggerManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Member Variables
        /// <summary>
        /// This property contains the thread_pool object the listener should use
        /// to queue async IO events.
        /// </summary>
        TaskDirectedThreadPool  lb_thread_pool;

        /// <summary>
        /// This field contains the name given the listener at construction time.
        /// </summary>
        private string  my_name;

        /// <summary>
        /// This field represents the state of the listener.
        /// </summary>
        public enum ListenerState
        {
            Started =   0x01,
            Stopped =   0x02,
            Suspended = 0x04,
            Starting =  0x08,
            Stopping =  0x10,
            Suspending =0x20,
            Resuming =  0x40,
            Unavailable = 0x80,

            /// <summary>
            /// Composite masks over the single-bit states; test with a bitwise AND, since
            /// CurrentState only ever holds one single state.
            /// </summary>
            IsRunning =Started  | Starting | Resuming,
            IsPending =Stopping | Starting | Suspending | Resuming
        }

        /// <summary>
        /// This field contains the current state of the listener.
        /// </summary>
        ListenerState   current_state;


        /// <summary>
        /// This field contains the previous state of the listener.
        /// </summary>
        ListenerState   previous_state;

        /// <summary>
        /// This class member variable is used as the default initial state that will be assigned when the 
        /// listener is constructed.
        /// 
        /// NOTE:
        /// All derived listener classes must override this property to provide a class-specific
        /// initial default state.
        /// 
        /// </summary>
        abstract public ListenerState InitialState
        {
            get;
        }

        /// <summary>
        /// This member variable stores the certificate object for the certficate that is used for
        /// all sessions using SSLStream.
        /// </summary>
        CertificateConfig lb_certificate_config;

        /// <summary>
        /// This member variable stores the type for the accepted socket object.
        /// </summary>
        Type  lb_accepted_socket_type;

        /// <summary>
        /// This member variable stores the NetAddressConfig object associated with the
        /// interface that this listener is configured to listen on.
        /// </summary>
        NetAddressConfig lb_listen_config;

        /// <summary>
        /// This member variable stores the list of sockets accepting new connections
        /// for new client sessions.
        /// </summary>
        List<ListenerSocket> lb_socket_list;

        /// <summary>
        /// This member variable stores the GC_CertContxt for the current certificate.
        /// </summary>
        GC_CertContext lb_cert_context;


        /// <summary>
        /// This member variable stores the current number of queued async accept requests.
        /// </summary>
        int queued_accept_count;


        /// <summary>
        /// Number of accepts queued per socket on start; each address gets this many BeginAccept
        /// calls.
        /// </summary>
        int     lb_thread_accept_count = 1;

        /// <summary>
        /// This member variable stores the number of failed listener sockets.
        /// </summary>
        int    lb_socket_failed_count;
        #endregion

        #region Properties
        /// <summary>
        /// This member variable stores the type for the accepted socket object.
        /// </summary>
        public Type AcceptedSocketType
        {
            get { return lb_accepted_socket_type; }
        }

        /// <summary>
        /// This property returns the client type handled by this listener.
        /// </summary>
        abstract public string ClientType
        {
            get;
        }

        /// <summary>
        /// This property returns the certificate configuration used for client sessions
        /// of this listener.
        /// </summary>
        public CertificateConfig CertificateConfig
        {
            get {return lb_certificate_config; }
        }

        /// <summary>
        /// This property returns the CERT_CONTEXT associated with the client certificate associated
        /// with this listener.
        /// </summary>
        public GC_CertContext  CertificateContext
        {
            get { return lb_cert_context; }
        }

        /// <summary>
        /// This property returns the current state for this instance.
        /// </summary>
        public ListenerState CurrentState
        {
            get {return current_state; }
        }

        /// <summary>
        /// This property returns the NetAddressConfig object for th interface that the listener is configured
        /// to listen on.
        /// </summary>
        public NetAddressConfig Interface
        {
            get {return lb_listen_config;    }
        }

        /// <summary>
        /// This property returns the network address that this listener is listening
        /// on as a string.
        /// </summary>
        public string   ListenAddress
        {
            get { return lb_listen_config.Address; }
        }

        /// <summary>
        /// This property returns the network port number that this listener is listening
        /// on as a int16.
        /// </summary>
        public int      ListenPort
        {
            get { return lb_listen_config.Port; }
        }

        /// <summary>
        /// This property returns the previous state for this instance.
        /// </summary>
        public ListenerState PreviousState
        {
            get {return previous_state; }
        }

        /// <summary>
        /// This member variable stores the thread pool for the listener to use
        /// for all socket operations...
        /// </summary>
        public TaskDirectedThreadPool ThreadPool
        {
            get { return lb_thread_pool; }
        }
        #endregion


        #region Methods

        /// <summary>
        /// This is the constructor method for the ListenerBase class without certificate.
        /// </summary>
        /// <param name="listenerName"> A name for the listener to use in any
        /// logging services.  This should be unique.</param>
        /// <param name="listenConfig">The address/port configuration
        /// details about the interface this listener should listen on.</param>
        /// <param name="threadsPerProcessor">The number of thread to allocate this
        /// listener per processor/CPU.  This also effects the number of sockets
        /// the listener has accepting connections.  0==Listener uses it workers to do its socket IO work
        /// instead of allocating a private ThreadPool object.</param>
        /// <param name="acceptedSocketType">The type to use when creating the socket
        /// instance this listener welll create to accept new sessions with.  If this
        /// parameter is null a default ListenerSocket type will be used.</param>
        protected ListenerBase(string listenerName, NetAddressConfig listenConfig,
                            long threadsPerProcessor,  Type acceptedSocketType)
        {
            my_name = "Listener(" + listenerName + ")";
            // Unavailable until Start or Stop sets a state; previous_state starts equal so a first
            // saved transition records Unavailable.
            current_state = ListenerState.Unavailable;
            previous_state = ListenerState.Unavailable;
            lb_socket_list = null;

            lb_accepted_socket_type = acceptedSocketType;
            lb_certificate_config = null;

            lb_listen_config = listenConfig;

            lb_socket_failed_count = 0;

            // Zero means no private pool, so ThreadPool returns null and callers must allow for
            // that.
            if (threadsPerProcessor == 0)
                lb_thread_pool = null;
            else
                lb_thread_pool = TaskDirectedThreadPool.TaskDirectedThreadPoolCreate("LP#" + listenerName,
                                                                                   threadsPerProcessor);
               
            LogTrace.Trace(this, "Constructed - Name/ListenerInfo: {0}/{1}", 
                                        my_name,  lb_listen_config);
            return;
        }


        /// <summary>
        /// This is the constructor method for the ListenerBase class when a certificate is available
        /// for client sessions.
        /// </summary>
        /// <param name="listenerName"> A name for the listener to use in any
        /// logging services.  This should be unique.</param>
        /// <param name="listenConfig">The address/port configuration
        /// details about the interface this listener should listen on.</param>
        /// <param name="threadsPerProcessor">The number of thread to allocate this
        /// listener per processor/CPU.  This also effects the number of sockets
        /// the listener has accepting connections.  0==Listener uses
        /// it workers to do its socket IO work instead of allocating a private
        /// ThreadPool object.</param>
        /// <param name="acceptedSocketType">The type to use when creating the socket
        /// instance this listener welll create to accept new sessions with.  If this
        /// parameter is null a default ListenerSocket type will be used.</param>
        /// <param name="certificateConfig">The SSLStream configuration object containing all the needed
        /// information to create and verify certificates.</param>
        protected ListenerBase(string listenerName, NetAddressConfig listenConfig,
                            long threadsPerProcessor,  Type acceptedSocketType,
                            CertificateConfig certificateConfig):
                            this(listenerName, listenConfig, threadsPerProcessor, acceptedSocketType)
        {
            // initialize the clientSSLStream stuff...
            lb_certificate_config = certificateConfig;

            // certificateConfig must not be null or this line throws; a config without a
            // certificate leaves CertificateContext null.
            if (lb_certificate_config.Certificate != null)
            {
                lb_cert_context = new GC_CertContext(lb_certificate_config.Certificate.Handle);
            }
        }


        /// <summary>
        /// This method will be called when a new connection is accepted
        /// on the listener object.  This method will log the event or take
        /// whatever other important action the listener developer feels
        /// is necessary at that point.
        ///
        /// Once the processing is done the listener is also responsible for
        /// constructing a new session type object to handle the new client
        /// connection.
        /// <para />
        /// NOTE: This method should be overriden by all derived listeners to provide
        /// the desired processing.
        /// </summary>
        /// <param name="the_socket">new connection for the listener.</param>
        protected virtual void ProcessAccept(Socket the_socket)
        {
            LogTrace.Trace(this, "Socket number: {0}  Local/Remote: {1}/{2}",
                            the_socket.Handle,
                            the_socket.LocalEndPoint,
                            the_socket.RemoteEndPoint);
        }

        /// <summary>
        /// This is the ToString method for all listeners.
        /// </summary>
        /// <returns>The name of the listener.</returns>
        public override string ToString()
        {
            return my_name;
        }

        /// <summary>
        /// This callback method is called by the listener sockets to process a new accepted
        /// connection.
        /// </summary>
        /// <param name="socket">The new connected socket.</param>
        public void CBAccept(Socket socket)
        {
            // Exceptions from a derived ProcessAccept are logged and swallowed so they never reach
            // the accepting socket.
            try
            {
              ProcessAccept(socket);
            }
            catch (Exception error)
            {
                LogTrace.Alert(this, "ProcessAccept failed with", error);
            }
        }

        /// <summary>
        /// This IComparable method provides the ability
        /// to sort ListenerBase objects.  It assumes sessions with allocated
        /// ports win (are higher in the sort) over unallocated ports.
        /// </summary>
        ///
        /// <param name="obj">0bject we are comparing against.</param>
        ///
        /// <returns>-1 if obj is greater than ListenerBase object.
        ///           0 if obj is equal to the ListenerBase object.
        ///           1 if obj is less than the ListenerBase objec.
        ///</returns>
        public int CompareTo(System.Object obj)
        {
            // An allocated (non-zero) port sorts above a zero port; two zero or two allocated
            // ports are equal. obj must be a ListenerBase or the cast throws.
            if (((ListenerBase)obj).ListenPort == 0)
            {
                if (this.ListenPort == 0)
                    return 0;
                else
                    return 1;
            }

            return this.ListenPort == 0 ? -1 : 0;
        }

        /// <summary>
        /// This static method provides a way for a ClientListenerBase object
        /// to be created when the object is unknown/generic.  It is basically
        /// a factory method.
        /// </summary>
        ///
        /// <param name="derivedListenerType">Type of the derived listener to create.</param>
        /// <param name="listenerName">name for the listener to use in any logging services.</param>
        /// <param name="address">The address/port configuration details about the interface
        /// this listener should listen on.</param>
        /// <param name="acceptedSocketType">The type to use when creating a ListenerSocket object</param>
        ///
        /// <returns> The new ListenerBase derived class type instance</returns>
        public static ListenerBase  Create(Type derivedListenerType, string listenerName,
                                            NetAddressConfig address, Type  acceptedSocketType)
        {
            ListenerBase new_derived;

            try
            {
              // The derived type needs a three-argument constructor of name, address and socket
              // type; a missing one throws MissingMethodException, which is not caught here.
              new_derived = (ListenerBase)Activator.CreateInstance(derivedListenerType,
                                                                    new object []{listenerName, address,
                                                                                  acceptedSocketType});
            }

            catch (TypeLoadException error)
            {
              LogTrace.Error("Could not determine how to create listener class "
                +  derivedListenerType.ToString(), error);

              throw new ApplicationException("Cannot create listener " + listenerName, error);
            }

            return new_derived;
        }

        /// <summary>
        /// This method handles any socket failures generated by ListenerSocket
        /// objects.
        /// </summary>
        ///
        /// <param name="listenerSocket">Failing socket</param>
        internal void OnSocketFailure(ListenerSocket listenerSocket)
        {
          // Locked because failures may be reported from several socket callbacks at once.
          lock (this)
            lb_socket_failed_count++;
        }

        /// <summary>
        /// This method, Utility method for Start() which stores valid address data
        /// and starts each ListenerSocket async listen
        /// using the address parameter.
        /// </summary>
        ///
        /// <param name="listenerSocket">ListenerSocket instance to register the
        /// address with.</param>
        ///
        /// <param name="address">IPAddress object containing the address to register.</param>
        ///
        /// <param name="save_previous_state">Save state in previous or not..</param>
        ///
        /// <exception cref="ApplicationException">If any API requests fail with the address an
        /// exception will be thrown.</exception>
        bool RegisterAddress(ListenerSocket listenerSocket, IPAddress address, bool save_previous_state)
        {
            uint i;
            string s;
            bool b = false;
            try
            {
                // b becomes true only once a BeginAccept returns without throwing, so a zero
                // accept count makes the address count as not started.
                for (i=0; i < lb_thread_accept_count; i++)
                {
                    listenerSocket.BeginAccept();
                    b = true;
                }

                if (save_previous_state == true)
                    previous_state = current_state;
                // Started is set for each address registered, so it is already set before later
                // addresses are tried.
                current_state = ListenerState.Started;
            }
            catch (SocketException err)
            {
                s = string.Format("Bind/Listen/BeginAccept failed for listener {3} on address {0} with socket status {1}" +
                                            Environment.NewLine + "{2}",
                                            address.ToString(), err.ErrorCode, err.ToString(), my_name);
                LogTrace.Warn(this, s);
                throw new ApplicationException(s, err);
            }
            return b;
        }

        /// <summary>
        /// This method will create and attempt to Bind/Listen/Etc for each socket this listener
        /// requires.  Once the sockets are created and active the current_State member will be
        /// set to a state of ListenerState.Started.
        /// </summary>
        ///
        /// <param name="save_previous_state">Save state in previous or not..</param>
        ///
        /// <exception cref="ApplicationException">If any preliminary operations fail or if
        /// binding fails with any given addresses.</exception>
        public void Start(bool save_previous_state)
        {
            lock(this)
            {
                bool b = false;

                    LogTrace.Trace(this, "Starting client listener");

                    // A non-null socket list means an earlier Start succeeded and Stop has not
                    // run, so a second call only logs.
                    if (lb_socket_list == null)
                    {
                    List<IPAddress> ip_list = null;
                    IPAddress the_ip;

                    try
                    {
                        // Called before any socket is made so a derived class can refuse to start
                        // without leaving sockets open.
                        SetupClientConnection();
                    }

                    catch (ApplicationException error)
                    {
                        LogTrace.Error("Could not determine how to create associated client class ",
                                                           error);

                        if (save_previous_state==true)
                            previous_state = current_state;
                        current_state = ListenerState.Unavailable;

                        throw new ApplicationException("Cannot start listener " + my_name, error);
                    }

                    ip_list = new List<IPAddress>();

                    // A host name can resolve to several addresses, and one listening socket is
                    // opened for each address kept.
                    if (Interface.NetAddressType == NetEnums.AddressType.HostName)
                    {
                        try
                        {
                            EnumedIPAddress hostIPs = new EnumedIPAddress(Dns.GetHostEntry(ListenAddress));

                            // The three resolve choices are independent tests, so exactly one of
                            // them fills the list; any other value leaves it empty and Start then
                            // fails as not started.
                            if (Interface.ResolveAction == NetAddressConfig.ResolveAction_Type.Resolve_First)
                                while (hostIPs.GetNextAddress(out the_ip))
                                    ip_list.Add(the_ip);

                            if (Interface.ResolveAction == NetAddressConfig.ResolveAction_Type.Resolve_IPv4)
                                while (hostIPs.GetNextIPv4Address(out the_ip))
                                        ip_list.Add(the_ip);

                            if (Interface.ResolveAction == NetAddressConfig.ResolveAction_Type.Resolve_IPv6)
                                while (hostIPs.GetNextIPv6Address(out the_ip))
                                        ip_list.Add(the_ip);
                        }
                        catch (Exception error)
                        {
                            LogTrace.Error(this, "Address resolution failed", error);
                            // Unlike the setup failure above, previous_state is not saved on this
                            // path.
                            current_state = ListenerState.Unavailable;
                            throw new ApplicationException("Cannot start listener " + my_name, error);
                        }
                    }
                    else	// NetEnums.AddressType.IP:
                    {
                        ip_list.Add(Interface.IPAddress);
                    }

                    // The list is assigned before sockets are registered; a failure closes its
                    // sockets and clears it again, so a later Start tries once more.
                    lb_socket_list = new List<ListenerSocket>(ip_list.Count);

                    try
                    {
                          foreach (IPAddress each_ip in ip_list)
                          {
                            ListenerSocket tmp = new ListenerSocket(this, each_ip, ListenPort);
                            lb_socket_list.Add(tmp);
                            b |= RegisterAddress(tmp, each_ip, save_previous_state);
                          }

                          // Fails only when no address accepted at all; a failing address throws
                          // from RegisterAddress before this point.
                          if (b==true)
                          {
                              LogTrace.Trace(this, "Client listener {0} is now active", my_name);
                          }
                          else
                          {
                              current_state = ListenerState.Unavailable;
                              throw new ApplicationException("Cannot start listener " + my_name);
                          }
                    }
                    catch (ApplicationException)
                    {
                          foreach (ListenerSocket socket in lb_socket_list)
                              socket.Close();
                          lb_socket_list = null;
                          throw;
                    }
                    catch (SocketException error)
                    {
                          string err_string;

                          foreach (ListenerSocket socket in lb_socket_list)
                              socket.Close();
                          lb_socket_list = null;

                          err_string = String.Format(
                              "Listener start failed - Bind/Listen/BeginAccept failed " +
                              "socket status {1}\n{0}",
                               error, error.ErrorCode);

                          current_state = ListenerState.Unavailable;
                          throw new ApplicationException(err_string, error);
                    }
                }
                else
                {
                    LogTrace.Trace(this, "Client listener already started");
                }


            }
        }

        /// <summary>
        /// This method stops the listener from accepting anymore connections.
        /// </summary>
        /// <param name="save_previous_state">Save state in previous or not..</param>
        public void Stop(bool save_previous_state)
        {
            // Holds the same lock as Start so a stop cannot interleave with socket creation.
            lock (this)
            {
                LogTrace.Trace(this, "Entered");

                if (save_previous_state==true)
                    previous_state = current_state;
                current_state = ListenerState.Stopped;

                if (lb_socket_list != null)
                {
                    foreach (ListenerSocket socket in lb_socket_list)
                        socket.Close();

                    lb_socket_list.Clear();
                    // Setting null is what lets a later Start rebuild the sockets.
                    lb_socket_list = null;
                }

                LogTrace.Trace(this, "Closing active sessions");

                LogTrace.Trace(this, "Exited");
            }
        }

        /// <summary>
        /// This method will create the object type, if applicable, the listener is supposed
        /// to create when a true new connection from the client take place.
        /// </summary>
        ///
        /// The creation of the type is listener specific unless the type has parameters which
        /// are common to all listeners.  This method should be overriden when common parameters
        /// are needed to be passed.
        ///
        /// This method also needs to throw an application exception if the factory method call
        /// fails.
        ///
        /// NOTE: This method should be overriden by all derived listeners to provide
        /// the desired processing.
        virtual protected void SetupClientConnection()
        {
        }

        /// <summary>
        /// This method suspends the listening function of the listener
        /// </summary>
        /// 
        /// <param name="save_previous_state">Save state in previous or not..</param>
        public void Suspend(bool save_previous_state)
        {
            // Runs without the lock, unlike Start and Stop.
            LogTrace.Trace(this, "Entered");

            if (save_previous_state==true)
                previous_state = current_state;
            current_state = ListenerState.Suspended;

            // Sockets are closed but the list is kept, so Start afterward sees a non-null list and
            // does not reopen them; only Stop followed by Start rebuilds the sockets.
            if (lb_socket_list != null)
                foreach (ListenerSocket socket in lb_socket_list)
                    socket.Close();

            LogTrace.Trace(this, "Exited");
        }
        #endregion
    }
}
