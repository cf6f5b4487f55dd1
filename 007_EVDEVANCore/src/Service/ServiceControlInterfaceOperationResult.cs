/*
 * Carries the outcome of one operation on a configuration. The operation name, configuration type
 * and configuration name are fixed when the object is built. The exception, the returned
 * configuration name and the returned configuration XML are filled in later by code inside the
 * assembly through internal setters, so outside callers can only read them.
 */
using System;
using System.ServiceProcess;
using System.Windows.Forms;


namespace EVDEVAN.Core.Service
{
	public class ServiceControlInterfaceOperationResult
	{
		private Exception scio_exception;
		private string scio_configuration_name;
		private string scio_operation_name;
		private string scio_returned_configuration_name;
		private string scio_returned_configuration_xml;
		private ConfigurationType scio_configuration_type;

		public string ConfigurationName
		{
			get { return this.scio_configuration_name; }
		}		
		public ConfigurationType ConfigurationType
		{
			get { return this.scio_configuration_type; }
		}

		/// <summary>
		/// A null value means no exception has been attached to this result.
		/// </summary>
		public Exception Exception
		{
			get { return this.scio_exception; }
			internal set { this.scio_exception = value; }
		}

		public string OperationName
		{
			get { return this.scio_operation_name; }
		}

		public string ReturnedConfiguration
		{
			// The XML text is held as supplied; this class neither parses nor checks it.
			get { return this.scio_returned_configuration_xml; }
			internal set { this.scio_returned_configuration_xml = value; }
		}

		public string ReturnedConfigurationName
		{
			get { return this.scio_returned_configuration_name; }
			internal set { this.scio_returned_configuration_name = value; }
		}

		public ServiceControlInterfaceOperationResult(string operationName, ConfigurationType configurationType, string configurationName)
		{
			this.scio_operation_name = operationName;
			this.scio_configuration_type = configurationType;
			this.scio_configuration_name = configurationName;
		}
	}
}
