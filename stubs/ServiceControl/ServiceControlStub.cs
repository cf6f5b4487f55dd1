// Stand-in for the service that implements IServiceControlContract (a separate program, not in
// this repository): a small WCF host keeping configurations, settings and licences in memory.
// It listens with BasicHttpBinding on http://127.0.0.1:PORT/SERVICENAME/ServiceControl, the
// address ServiceControlInterface builds. Start: mono ServiceControlStub.exe [port] [service name]
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml;
using EVDEVAN.Core.Service;
using EVDEVAN.Core.WCF;
using EVDEVAN.Licensing.Consumer;

namespace EVDEVAN.Stubs
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class ServiceControlStub : IServiceControlContract
    {
        private readonly Dictionary<string, string> configurations = new Dictionary<string, string>();
        private readonly Dictionary<string, string> names_in_use = new Dictionary<string, string>();
        private readonly EVDEVAN.Core.Service.ServiceConfiguration settings = new EVDEVAN.Core.Service.ServiceConfiguration();
        private readonly LicenseContainer licenses = new LicenseContainer();

        /// <summary>
        /// Hosts a new store; Mono ignores the fault handler attribute on the contract, so it is
        /// added to the endpoint here.
        /// </summary>
        public static ServiceHost Start(int port, string serviceName)
        {
            var host = new ServiceHost(new ServiceControlStub(), new Uri("http://127.0.0.1:" + port + "/" + serviceName + "/"));
            var endpoint = host.AddServiceEndpoint(typeof(IServiceControlContract), new BasicHttpBinding(), "ServiceControl");
            endpoint.Contract.Behaviors.Add(new WCFFaultHandlerAttribute(typeof(WCFFaultHandler)));
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8731;
            string serviceName = args.Length > 1 ? args[1] : "EVDEVAN";
            using (ServiceHost host = Start(port, serviceName))
            {
                Console.WriteLine("Service control stand-in at {0}; Enter stops it", host.BaseAddresses[0]);
                Console.ReadLine();
            }
        }

        static string Key(ConfigurationType configurationType, string configurationName)
        {
            return configurationType + "/" + configurationName;
        }

        string Existing(ConfigurationType configurationType, string configurationName)
        {
            string xml;
            if (!configurations.TryGetValue(Key(configurationType, configurationName), out xml))
                throw new KeyNotFoundException("No " + configurationType + " configuration named " + configurationName);
            return xml;
        }

        static void CheckXml(string xml)
        {
            new XmlDocument().LoadXml(xml);
        }

        public void ActivateConfiguration(ConfigurationType configurationType, string configurationName, bool activateNow, bool activateAtRestart)
        {
            Existing(configurationType, configurationName);
            if (activateNow)
                names_in_use[configurationType + "/" + ConfigurationUse.Running] = configurationName;
            if (activateAtRestart)
                names_in_use[configurationType + "/" + ConfigurationUse.Restart] = configurationName;
        }

        public void ActivateConfigurationFromXML(ConfigurationType configurationType, string temporaryConfigurationXML)
        {
            CheckXml(temporaryConfigurationXML);
            names_in_use[configurationType + "/" + ConfigurationUse.Running] = "FromXML";
        }

        public void AddConfiguration(ConfigurationType configurationType, string configurationName, string configurationXML)
        {
            CheckXml(configurationXML);
            if (configurations.ContainsKey(Key(configurationType, configurationName)))
                throw new ArgumentException("A " + configurationType + " configuration named " + configurationName + " exists already");
            configurations.Add(Key(configurationType, configurationName), configurationXML);
        }

        public void DeleteConfiguration(ConfigurationType configurationType, string configurationName)
        {
            Existing(configurationType, configurationName);
            configurations.Remove(Key(configurationType, configurationName));
        }

        public void ReplaceConfiguration(ConfigurationType configurationType, string configurationName, string configurationXML)
        {
            Existing(configurationType, configurationName);
            CheckXml(configurationXML);
            configurations[Key(configurationType, configurationName)] = configurationXML;
        }

        public string RetrieveConfiguration(ConfigurationType configurationType, string configurationName)
        {
            return Existing(configurationType, configurationName);
        }

        public string RetrieveConfigurationName(ConfigurationType configurationType, ConfigurationUse configurationUse)
        {
            string name;
            return names_in_use.TryGetValue(configurationType + "/" + configurationUse, out name) ? name : "*None*";
        }

        public string ExportLicense(string licenseSerial)
        {
            License license = licenses[licenseSerial];
            if (license == null)
                throw new KeyNotFoundException("No license with serial " + licenseSerial);
            return license.Serialize();
        }

        public string GetLicenseList()
        {
            return licenses.Serialize();
        }

        public void ImportLicense(string newLicense)
        {
            licenses.Add(License.Deserialize(newLicense));
        }

        /// <summary>
        /// Only the settings a ServiceConfiguration holds exist; any other name throws.
        /// </summary>
        public void UpdateApplicationSetting(string settingName, string settingValue)
        {
            settings[settingName] = settingValue;
        }
    }
}
