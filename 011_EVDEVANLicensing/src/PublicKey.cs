/*
 * Pairs a key name with its XML text, both returned trimmed; the parameterless constructor leaves
 * them null until set.
 */
using System;


namespace EVDEVAN.Licensing {
	public class PublicKey {
		string		pk_name;
		string		pk_xml;


		public string Name {
			get { return pk_name.Trim(); }
			set { pk_name = value; }
		}


		public string Xml {
			get { return pk_xml.Trim(); }
			set { pk_xml = value; }
		}


		public PublicKey() { }


		public PublicKey(string name, string xml)
			: this() {
			pk_name = name;
			pk_xml = xml;
		}
	}
}
