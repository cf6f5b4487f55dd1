/*
 * Declares the XML-serializable types of a configurator document. They hold the target
 * application's name and version, and flags for which configuration members, protocols and UI
 * features it uses. AnonymousType marks each one as the type of an element declared inline in the
 * schema, under the schema's namespace.
 */
namespace EVDEVAN.Core.WPF
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://tempuri.org/ConfigurationConfigurator.xsd")]
    public partial class TargetApplicationInfo
    {
        /// <summary>
        /// With no mapping attributes, XmlSerializer maps each public property to a child element
        /// of the same name.
        /// </summary>
        public string ApplicationName { get; set; }
        public string ApplicationVersion { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://tempuri.org/ConfigurationConfigurator.xsd")]
    public partial class ConfigurationSetMembers
    {
        /// <summary>
        /// When the element is absent, the property keeps its default of false.
        /// </summary>
        public bool IncludesListeners { get; set; }
        public bool IncludesTemplates { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://tempuri.org/ConfigurationConfigurator.xsd")]
    public partial class Protocols
    {
        /// <summary>
        /// IncludesT27 and IncludesUTS are independent flags, so both can be set, or neither.
        /// </summary>
        public bool IncludesT27 { get; set; }
        public bool IncludesUTS { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://tempuri.org/ConfigurationConfigurator.xsd")]
    public partial class UiFeatures
    {
        public bool UsesLog4NetConfiguration { get; set; }
        public bool UsesServiceConfiguration { get; set; }
    }
}
