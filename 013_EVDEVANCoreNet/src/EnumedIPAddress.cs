using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;

namespace EVDEVAN.Core.Net
{
	/// <summary>
	/// Enumerator of IP Addresses from a HostEntry object
	/// </summary>
	[Obsolete("Use KMSIPAddressCollection", false)]
	public class EnumedIPAddress
	{

		/// <summary>
		/// current enumerator
		/// </summary>
		private IEnumerator address_list_enum ;

		/// <summary>
		/// current host
		/// </summary>
		private IPHostEntry address_entry ;

		/// <summary>
		/// Constructor for enumerating IPAddresses in a host entry; construct one of
		/// these for the caller when they do a IPHostEntry resolve.
		/// </summary>
		/// <param name="the_host_entry"></param>
		public EnumedIPAddress( IPHostEntry the_host_entry )
		{
			// The enumerator is taken once from AddressList. All GetNext methods advance the same
			// cursor, and Reset rewinds it.
			address_entry = the_host_entry ;
			address_list_enum = address_entry.AddressList.GetEnumerator() ;
		}

		/// <summary>
		/// Get next entry
		/// </summary>
		/// <param name="address">Next IPAddress entry</param>
		/// <returns></returns>
		public bool GetNextAddress( out IPAddress address )
		{
			if( address_list_enum.MoveNext() )
			{
				// If AddressList holds a null, this can return true with a null address.
				address = address_list_enum.Current as IPAddress ;
				return true;
			}
			else
			{
				address = null ;
			}
			return false ;
		}

		/// <summary>
		/// Get next Ipv4 entry
		/// </summary>
		/// <param name="address">Next Ipv4 entry</param>
		/// <returns></returns>
		public bool GetNextIPv4Address( out IPAddress address )
		{
			bool retv = false ;
			// Non-IPv4 entries passed over here are consumed. A later call will not see them again
			// until Reset.
			while( GetNextAddress( out address ) )
			{
				if( address.AddressFamily == AddressFamily.InterNetwork )
				{
					retv = true ;
					break ;
				}
			}
			return retv;
		}

		/// <summary>
		/// Get next IPv6 entry
		/// </summary>
		/// <param name="address">Next IPv6 entry</param>
		/// <returns></returns>
		public bool GetNextIPv6Address( out IPAddress address )
		{
			bool retv = false ;
			// Non-IPv6 entries passed over here are consumed, the same as in GetNextIPv4Address.
			while( GetNextAddress( out address ) )
			{
				if( address.AddressFamily == AddressFamily.InterNetworkV6 )
				{
					retv = true ;
					break ;
				}
			}
			return retv;
		}

		/// <summary>
		/// Clear enumeration
		/// </summary>
		public void Reset()
		{
			address_list_enum.Reset();
		}

	}
}
