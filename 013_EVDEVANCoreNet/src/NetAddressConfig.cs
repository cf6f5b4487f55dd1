using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace EVDEVAN.Core.Net
{
	/// <summary>
	/// A network address as configured: a host name or IP address, an optional port, and how a
	/// host name is resolved. Saved and read back as XML.
	/// </summary>
	public class NetAddressConfig
	{
		public enum ResolveAction_Type
		{
			ACCEPT_FIRST,
			PREFER_IPV4,
			PREFER_IPV6,
			USE_IPV4,
			USE_IPV6,
			Resolve_First = ACCEPT_FIRST,
			Resolve_IPv4 = USE_IPV4,
			Resolve_IPv6 = USE_IPV6
		}

		private string nac_address = "";
		private NetEnums.AddressType nac_address_type = NetEnums.AddressType.HostName;
		private int nac_port;
		private bool nac_port_specified;
		private ResolveAction_Type nac_resolve_action = ResolveAction_Type.ACCEPT_FIRST;

		public NetAddressConfig()
		{
		}

		public NetAddressConfig(int port)
		{
			Port = port;
		}

		/// <summary>
		/// Setting it also sets NetAddressType: IP for an IP address, HostName otherwise.
		/// </summary>
		public string Address
		{
			get { return nac_address; }
			set
			{
				nac_address = value;
				IPAddress parsed;
				nac_address_type = IPAddress.TryParse(value, out parsed) ? NetEnums.AddressType.IP : NetEnums.AddressType.HostName;
			}
		}

		public NetEnums.AddressType NetAddressType
		{
			get { return nac_address_type; }
			set { nac_address_type = value; }
		}

		public int Port
		{
			get { return nac_port; }
			set
			{
				nac_port = value;
				nac_port_specified = true;
			}
		}

		[XmlIgnore]
		public bool PortSpecified
		{
			get { return nac_port_specified; }
			set { nac_port_specified = value; }
		}

		public ResolveAction_Type ResolveAction
		{
			get { return nac_resolve_action; }
			set { nac_resolve_action = value; }
		}

		/// <summary>
		/// The address as an IP address; null for a host name.
		/// </summary>
		[XmlIgnore]
		public IPAddress IPAddress
		{
			get
			{
				IPAddress parsed;
				return IPAddress.TryParse(nac_address, out parsed) ? parsed : null;
			}
		}

		public static NetAddressConfig Deserialize(string the_xml)
		{
			using (StringReader reader = new StringReader(the_xml))
				return (NetAddressConfig)new XmlSerializer(typeof(NetAddressConfig)).Deserialize(reader);
		}

		public static NetAddressConfig Deserialize(Stream repository_stream)
		{
			return (NetAddressConfig)new XmlSerializer(typeof(NetAddressConfig)).Deserialize(repository_stream);
		}

		public string Serialize()
		{
			using (StringWriter writer = new StringWriter())
			{
				new XmlSerializer(typeof(NetAddressConfig)).Serialize(writer, this);
				return writer.ToString();
			}
		}

		public void Serialize(Stream repository_stream)
		{
			new XmlSerializer(typeof(NetAddressConfig)).Serialize(repository_stream, this);
		}

		/// <summary>
		/// "address" or "address:port" for display; an IPv6 address with a port is bracketed.
		/// </summary>
		public override string ToString()
		{
			if (!nac_port_specified)
				return nac_address;
			return (nac_address.Contains(":") ? "[" + nac_address + "]" : nac_address) + ":" + nac_port;
		}
	}
}
