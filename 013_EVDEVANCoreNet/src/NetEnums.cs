namespace EVDEVAN.Core.Net
{
	public static class NetEnums
	{
		/// <summary>
		/// The life of a socket channel, in order: every state below SCS_closed is still open.
		/// </summary>
		public enum SocketChannelState
		{
			SCS_notready,
			SCS_created,
			SCS_cleared,
			SCS_connected,
			SSL_CONFIGURATION_PENDING,
			SCS_channel_open,
			SCS_secure_channel_open,
			SCS_user_channel_open,
			SCS_closed,
			SCS_aborted,

			/// <summary>The user session is established.</summary>
			Connected = SCS_user_channel_open,
			ConnectFailed = SCS_aborted
		}

		/// <summary>
		/// What a configured address is: a host name to resolve, or an IP address.
		/// </summary>
		public enum AddressType
		{
			HostName,
			IP,
			FQDN = HostName
		}
	}
}
