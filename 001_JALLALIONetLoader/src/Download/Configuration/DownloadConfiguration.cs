using System.Xml.Serialization;

namespace JALLALIO.NetLoader.Download.Configuration {
	/// <summary>
	/// An application's DownLoadConfiguration.xml: its files, its start module and how it gets its parameters.
	/// </summary>
	[XmlRoot(Namespace = "", IsNullable = false)]
	public class ConfigRoot {
		[XmlElement("Download")]
		public string[] Download;

		public string ProcessStartModule;

		public ParameterPassing_Type ParameterPassing;

		[XmlElement("CommandLineParameter")]
		public CommandLineParameter_Type[] CommandLineParameter;
	}

	public class ParameterPassing_Type {
		[XmlAttribute]
		public ParameterPassingMethod_Type Method;

		[XmlAttribute]
		public ParameterEncoding_Type Encoding;

		[XmlAttribute]
		public string Name;

		[XmlAttribute]
		public bool PassNameAsCommandLineParameter;

		[XmlAttribute]
		public string FilenamePrefix;
	}

	public enum ParameterPassingMethod_Type {
		NONE,
		FILE,
	}

	public enum ParameterEncoding_Type {
		XML,
		INI,
	}

	public class CommandLineParameter_Type {
		[XmlAttribute]
		public string Name;

		[XmlAttribute]
		public string Value;
	}
}
