/*
 * Declares the WCF contract through which clients add, replace, delete, read and activate
 * configurations by type and name, and manage licenses and application settings. Every operation
 * lists WCFFault as its fault contract, so failures can reach clients as that typed fault.
 * ConfigurationType is a flags enum, so a call may pass combined bits such as log4NetAndService (3
 * = Service 1 | log4Net 2).
 */
using System.ServiceModel;
using EVDEVAN.Core.WCF;

namespace EVDEVAN.Core.Service
{
	[WCFFaultHandler(typeof(WCFFaultHandler))]
	[ServiceContract]
	public interface IServiceControlContract
	{
        /// <summary>
        /// The two booleans are separate, so one call can target the running service, the next
        /// start, both, or neither.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WCFFault))]
        void ActivateConfiguration(ConfigurationType configurationType, string configurationName, bool activateNow, bool activateAtRestart);

        [OperationContract]
        [FaultContract(typeof(WCFFault))]
        void ActivateConfigurationFromXML(ConfigurationType configurationType, string temporaryConfigurationXML);

        [OperationContract]
        [FaultContract(typeof(WCFFault))]
        void AddConfiguration(ConfigurationType configurationType, string configurationName, string configurationXML);

        [OperationContract]
        [FaultContract(typeof(WCFFault))]
        void DeleteConfiguration(ConfigurationType configurationType, string configurationName);

        [OperationContract]
        [FaultContract(typeof(WCFFault))]
        void ReplaceConfiguration(ConfigurationType configurationType, string configurationName, string configurationXML);

        [OperationContract]
        [FaultContract(typeof(WCFFault))]
        string RetrieveConfiguration(ConfigurationType configurationType, string configurationName);
		
        /// <summary>
        /// ConfigurationUse picks whether the name asked for is the one used while running or the
        /// one used at restart.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WCFFault))]
        string RetrieveConfigurationName( ConfigurationType configurationType, ConfigurationUse configurationUse );
		
        [OperationContract]
        [FaultContract(typeof(WCFFault))]
        string ExportLicense( string licenseSerial );

        [OperationContract]
        [FaultContract(typeof(WCFFault))]
        string GetLicenseList();

        [OperationContract]
        [FaultContract(typeof(WCFFault))]
        void ImportLicense(string newLicense);

        [OperationContract]
		[FaultContract(typeof(WCFFault))]
		void UpdateApplicationSetting(string settingName, string settingValue);
	}
}
