/*
 * Holds a service's settings as a string-keyed dictionary that is filled with defaults on first
 * access and persisted through the base class, whose IsModified flag the indexer raises on real
 * changes. The constructors seed MachineName and ServiceName, then clear that flag so seeded
 * values don't count as edits.
 */
using System.Xml.Serialization;

namespace EVDEVAN.Core.Service
{
	public class ServiceConfiguration : PersistableSerialization<ServiceConfiguration>
	{
        private ObservableDictionary<string, string> sc_properties;

        /// <summary>
        /// Kept out of XML so only Properties is serialized; assigning an equal value leaves
        /// IsModified unchanged.
        /// </summary>
        [XmlIgnore]
		public string this[string index]
		{
			get
			{
				return this.Properties[index];
			}
			set
			{
				if (this.Properties[index] != value)
				{
					base.IsModified = true;
					this.Properties[index] = value;
				}
			}
		}

		public ObservableDictionary<string, string> Properties
		{
			get
			{
				// The lock makes concurrent first reads build one default dictionary; setting
				// Properties to null makes the next read rebuild the defaults.
				lock (this)
				{
					if (this.sc_properties is null)
					{
						this.sc_properties = this.SetInitialValues();
					}
				}
				return this.sc_properties;
			}
			set
			{
				this.sc_properties = value;
			}
		}

        public ServiceConfiguration()
		{

        }

		public ServiceConfiguration(string machineName)
		{
            this.Properties["MachineName"] = machineName;
			base.IsModified = false;
		}

		public ServiceConfiguration(string machineName, string serviceName) : this(machineName)
		{
            this.Properties["ServiceName"] = serviceName;
			base.IsModified = false;
		}

		private ObservableDictionary<string, string> SetInitialValues()
		{
            ObservableDictionary<string, string> initialValues = new ObservableDictionary<string, string>();
            initialValues.Add("ActiveConfigurationSetName", "*None*");
            initialValues.Add("InstanceName", "");
            initialValues.Add("MachineName", null);
            initialValues.Add("ServerDescription", null);
            initialValues.Add("ServiceAccount", "LocalSystem");
            initialValues.Add("ServiceName", null);
            initialValues.Add("StartupConfigurationSetName", "*None*");

            return initialValues;
		}
    }
}
