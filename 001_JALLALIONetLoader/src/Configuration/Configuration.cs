using System.Xml.Serialization;

namespace JALLALIO.NetLoader.Configuration {
	/// <summary>
	/// The site's Configuration.xml: contact settings and the applications the loader may start.
	/// </summary>
	[XmlRoot(Namespace = "", IsNullable = false)]
	public class ConfigRoot {
		[XmlElement("add")]
		public Add_Type[] add;

		[XmlElement("ApplicationInformation")]
		public ApplicationInformation_Type[] ApplicationInformation;
	}

	public class Add_Type {
		[XmlAttribute]
		public string key;

		[XmlAttribute]
		public string value;
	}

	public class ApplicationInformation_Type {
		[XmlAttribute]
		public string Name;

		[XmlAttribute]
		public string LicenseFile;

		public UrlType_Type UrlType;
	}

	/// <summary>
	/// Where the application lies: a whole URL, or one relative to the loader's base.
	/// </summary>
	public class UrlType_Type {
		[XmlElement("Absolute", typeof(string))]
		[XmlElement("Relative", typeof(string))]
		[XmlChoiceIdentifier("ItemElementName")]
		public string Item;

		[XmlIgnore]
		public ItemChoiceType ItemElementName;
	}

	[XmlType(IncludeInSchema = false)]
	public enum ItemChoiceType {
		Absolute,
		Relative,
	}
}
