using System.Net.Sockets ;
using System.Reflection ;
using EVDEVAN.Core.Log4Net ;
using EVDEVAN.Core.Security ;


namespace EVDEVAN.Core.Net
{
	/// <summary>
	/// Events related to a secure channel using asynchronous socket
	/// </summary>
	public abstract class SecureAsyncSocket : AsyncSocket
	{
		/// <summary>
		/// Logger for this class
		/// </summary>
		private static EvdevanLogger LogTrace = LoggerManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		//
		// Constructors
		//

		/// <summary>
		/// Empty constructor for an asynchronous socket
		/// </summary>
		protected SecureAsyncSocket() {}

		/// <summary>
		/// Constructor w/Socket
		/// </summary>
		/// <param name="the_secure_engine"></param>
		/// <param name="the_socket"></param>
		protected SecureAsyncSocket(
			ISecureEngine the_secure_engine,
			Socket the_socket) : base(the_socket)
		{
			SecureAsyncSocketSetup(the_secure_engine, the_socket ) ;
		}

		/// <summary>
		/// Constructor w/Socket save since no overloaded inheritance
		/// </summary>
		/// <param name="the_secure_engine"></param>
		/// <param name="the_addressfamily"></param>
		/// <param name="the_sockettype"></param>
		/// <param name="the_protocoltype"></param>
		protected SecureAsyncSocket(
			ISecureEngine the_secure_engine,
			AddressFamily the_addressfamily,
			SocketType the_sockettype,
			ProtocolType the_protocoltype) :
			base(the_addressfamily, the_sockettype, the_protocoltype)
		{
			// base.as_socket is the socket that the base constructor created from the family, type
			// and protocol arguments.
			SecureAsyncSocketSetup(
				the_secure_engine,
				base.as_socket ) ;
		}

		// 
		// Overrides
		//

		/// <summary>
		/// Close packet io events; and set the channel state to SCS_closed
		/// </summary>
		public override void DisconnectConnection()
		{
			base.DisconnectConnection();
		}

		//
		// Static
		//

		/// <summary>
		/// Initialize section class.  By execution of this method all AsyncSocket objects
		/// will permit only one thread at a time when sending or receiving packets.
		/// </summary>
		public static void InitializeSingleThread() {

		}

		//
		// code to be implemented by caller
		//

		/// <summary>
		/// Called for a channel setup step with data for the peer
		/// </summary>
		/// <param name="data_for_peer">Data to send to the peer</param>
		virtual public void OnChannelSetupStep( byte[] data_for_peer ){ }

		/// <summary>
		/// Change of state of the engine status
		/// </summary>
		/// <param name="new_state"></param>
		/// <param name="Status"></param>
		virtual public void OnEngineStateChange( ISecureEngineState new_state, int Status )
		{
		}

		/// <summary>
		/// On Decryption event
		/// </summary>
		/// <param name="decrypted_text"> null FOR SSPI and secure socket </param>
		/// <param name="status"></param>
		virtual public void OnTextDecrypted( byte[] decrypted_text, object status )
		{
		}

		/// <summary>
		/// On Encryption event
		/// </summary>
		/// <param name="encrypted_text"></param>
		virtual public void OnTextEncrypted( byte[] encrypted_text )
		{
		}

		/// <summary>
		/// Second step to setup overloaded constructors
		/// </summary>
		/// <param name="the_secure_engine"></param>
		/// <param name="the_socket"></param>
		private void SecureAsyncSocketSetup(
			ISecureEngine the_secure_engine,
			Socket the_socket )
		{
			if( LogTrace.IsVerboseEnabled ) {
				if( the_socket == null ) {
					LogTrace.Verbose( this, "Called without socket") ;
				}
				else
					LogTrace.Verbose( this, "{0}", the_socket ) ;
			}
			// The mismatch is only logged. Setup continues using the given engine.
			if( the_socket != as_socket ) {
				LogTrace.Error(
					this,
					"Socket and as_socket miss match - Socket/as_socket: {0}/{1}",
					the_socket,
					as_socket ) ;
			}
			this.as_secure_engine = the_secure_engine ;
			// With no engine, InputAction is left as the base class set it. Only a non-null engine
			// routes input through ASIAEngine.
			if( as_secure_engine != null )
			{
				InputAction = ASInputActionType.ASIAEngine ;
				as_secure_engine.ChannelSetupStep += OnChannelSetupStep ;
				as_secure_engine.EngineStateChange += OnEngineStateChange ;
				as_secure_engine.TextDecrypted += OnTextDecrypted ;
				as_secure_engine.TextEncrypted += OnTextEncrypted ;
			}

		}
	}
}
