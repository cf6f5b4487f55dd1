using System;
using System.Configuration;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;
using EVDEVAN.Core.Log4Net;

namespace EVDEVAN.Core.WPF
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://tempuri.org/ConfigurationConfigurator.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://tempuri.org/ConfigurationConfigurator.xsd", IsNullable = false)]
    public partial class ConfigurationConfigurator
    {
        private const string SectionName = "ConfigurationConfigurator";
        private static EvdevanLogger LogTrace = LoggerManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private TargetApplicationInfo targetApplicationInfoField;
        private bool allowMultipleConfigurationSetsField;
        private ConfigurationSetMembers configurationSetMembersField;
        private Protocols protocolsField;
        private UiFeatures uiFeaturesField;

        private static volatile ConfigurationConfigurator cc_instance;

        // Constructors
        public ConfigurationConfigurator()
        {
            this.allowMultipleConfigurationSetsField = true;
        }

        /// <remarks/>
        public TargetApplicationInfo TargetApplicationInfo
        {
            get { return this.targetApplicationInfoField; }
            set { this.targetApplicationInfoField = value; }
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool AllowMultipleConfigurationSets
        {
            get { return this.allowMultipleConfigurationSetsField; }
            set { this.allowMultipleConfigurationSetsField = value; }
        }

        /// <remarks/>
        public ConfigurationSetMembers ConfigurationSetMembers
        {
            get { return this.configurationSetMembersField; }
            set { this.configurationSetMembersField = value; }
        }

        /// <remarks/>
        public Protocols Protocols
        {
            get { return this.protocolsField; }
            set { this.protocolsField = value; }
        }

        /// <remarks/>
        public UiFeatures UiFeatures
        {
            get { return this.uiFeaturesField; }
            set { this.uiFeaturesField = value; }
        }

        // Properties
        public string CommonApplicationDataPath
        {
            get
            {
                LogTrace.Verbose(this, "CommonDataPath/ApplicationName: {0}/{1}", EnvironmentHelper.CommonApplicationDataPath,
                    this.TargetApplicationInfo.ApplicationName);
                return EnvironmentHelper.CommonApplicationDataPath +
                    this.TargetApplicationInfo.ApplicationName +
                    "/" + this.TargetApplicationInfo.ApplicationVersion + "/";
            }
        }

        public bool IncludesListeners
        {
            get { return this.ConfigurationSetMembers.IncludesListeners; }
        }

        public bool IncludesTemplates
        {
            get { return this.ConfigurationSetMembers.IncludesTemplates; }
        }

        public bool IncludesT27
        {
            get { return this.Protocols.IncludesT27; }
        }

        public bool IncludesUTS
        {
            get { return this.Protocols.IncludesUTS; }
        }

        public static ConfigurationConfigurator Instance
        {
            get
            {
                if (cc_instance == null)
                    lock (typeof(ConfigurationConfigurator))
                    {
                        if (cc_instance == null)
                            cc_instance = ConfigurationConfigurator.Load();
                    }

                return cc_instance;
            }
        }

        public Visibility ListenerVisibility
        {
            get
            {
                if (!IncludesListeners)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility Log4NetConfigurationVisibility
        {
            get
            {
                if (!this.UsesLog4NetConfiguration)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility ServiceConfigurationVisibility
        {
            get
            {
                if (!this.UsesServiceConfiguration)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility T27Visibility
        {
            get
            {
                if (!IncludesT27)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility TemplateVisibility
        {
            get
            {
                if (!IncludesTemplates)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public bool UsesLog4NetConfiguration
        {
            get { return this.UiFeatures.UsesLog4NetConfiguration; }
        }

        public bool UsesServiceConfiguration
        {
            get { return this.UiFeatures.UsesServiceConfiguration; }
        }

        public Visibility UTSVisibility
        {
            get
            {
                if (!IncludesUTS)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }
        // Static Methods

        public static ConfigurationConfigurator Deserialize(StreamReader stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ConfigurationConfigurator));
            try
            {
                ConfigurationConfigurator cc = (ConfigurationConfigurator)serializer.Deserialize(stream);
                cc.FixUp();

                return cc;
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failure loading ConfigurationConfigurator configuration", ex);
            }
            finally
            {
                stream.Close();
            }
        }

        public static ConfigurationConfigurator Deserialize(string xml)
        {
            ConfigurationConfigurator ret;
            using (StringReader stringReader = new StringReader(xml))
            {
                XmlSerializer mySerializer = new XmlSerializer(typeof(ConfigurationConfigurator));
                ret = (ConfigurationConfigurator)mySerializer.Deserialize(stringReader);
                ret.FixUp();
            }
            return ret;
        }

        private void FixUp()
        {
            if (this.TargetApplicationInfo == null)
                this.TargetApplicationInfo = new TargetApplicationInfo();
            if (this.ConfigurationSetMembers == null)
                this.ConfigurationSetMembers = new ConfigurationSetMembers();
            if (this.Protocols == null)
                this.Protocols = new Protocols();
            if (this.UiFeatures == null)
                this.UiFeatures = new UiFeatures();
        }

        public static ConfigurationConfigurator Load()
        {
            string path = Process.GetCurrentProcess().MainModule.FileName + "." +
                ConfigurationConfigurator.SectionName;

            ConfigurationConfigurator ret;
            try
            {
                LogTrace.Verbose("Attempting Configurator's configuration load from {0}", path);
                ret = ConfigurationConfigurator.Deserialize(new StreamReader(path));
                LogTrace.Verbose("Loaded");
            }
            catch (FileNotFoundException) {

                try
                {
                    ret = ConfigurationConfigurator.LoadFromApplicationConfig();
                    LogTrace.Verbose("Configurator's configuration loaded from application configuration file");
                }
                catch (Exception)
                {
                    ret = new ConfigurationConfigurator();
                    ret.FixUp();
                    LogTrace.Verbose("Configurator's configuration set to default");
                }
            }

            return ret;
        }

        public static ConfigurationConfigurator LoadFromApplicationConfig()
        {
            string path = Process.GetCurrentProcess().MainModule.FileName + ".config";

            // Get the configuration file from the executable.
            System.Configuration.Configuration config =
                System.Configuration.ConfigurationManager.OpenExeConfiguration(
                ConfigurationUserLevel.None);
            return LoadFromApplicationConfig(config);
        }

        public static ConfigurationConfigurator LoadFromApplicationConfig(System.Configuration.Configuration configuration)
        {
            return Deserialize(configuration.GetSection(SectionName));
        }

        /// <summary>
        /// Calls Deserialize using the raw XML of the configuration section.
        /// </summary>
        /// <param name="configurationSection"></param>
        /// <returns></returns>
        public static ConfigurationConfigurator Deserialize(ConfigurationSection configurationSection)
        {
            return
                ConfigurationConfigurator.Deserialize(
                configurationSection.SectionInformation.GetRawXml()
                .Replace("<ConfigurationConfigurator>",
                    "<ConfigurationConfigurator xmlns=\"http://tempuri.org/ConfigurationConfigurator.xsd\">")
                );
        }

        /// <summary>
        /// Deserializes the section of the given configuration
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public static ConfigurationConfigurator Deserialize(System.Configuration.Configuration configuration)
        {
            return Deserialize(configuration.GetSection(SectionName));
        }
    }
}
