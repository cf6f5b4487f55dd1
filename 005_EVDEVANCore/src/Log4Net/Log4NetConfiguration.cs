using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.Configuration;

namespace EVDEVAN.Core.Log4Net
{
    /// <summary>
    /// Logging settings are stored as named groups of key/value pairs. Each group is exposed
    /// through a typed accessor plus Get/Set methods that raise change notifications.
    /// </summary>
    public class Log4NetConfiguration : PersistableSerialization<Log4NetConfiguration>, INotifyPropertyChanged
    {
        private ObservableDictionary<string, ObservableDictionary<string, object>> l4nc_properties;

        /// <summary>
        /// This is the serialized form. The Audit, SMTP and Trace accessors below all read from and
        /// write into this dictionary.
        /// </summary>
        public ObservableDictionary<string, ObservableDictionary<string, object>> PropertyCollections
        {
            get { return l4nc_properties; }
            set { l4nc_properties = value; }
        }

        /// <summary>
        /// These are views onto PropertyCollections. They are excluded from XML so the same data is
        /// not written twice.
        /// </summary>
        [XmlIgnore]
        public ObservableDictionary<String, Object> AuditProperties
        {
            get
            {
                ObservableDictionary<String, Object> result;
                try
                {
                    // A missing key throws here, and the catch then registers an empty group.
                    // Later reads therefore find it, and it becomes part of PropertyCollections.
                    result = PropertyCollections["Audit"];
                }
                catch (Exception)
                {
                    result = new ObservableDictionary<String, Object>(1);
                    PropertyCollections.Add("Audit", result);
                }
                return result;
            }
        }

        [XmlIgnore]
        public Boolean HasAuditSettings
        {
            // Reading this property creates an empty Audit group as a side effect. A group whose
            // entries are all null still counts as having settings.
            get { return AuditProperties.Count != 0; }
        }

        [XmlIgnore]
        public Boolean HasSMTPSettings
        {
            // The SMTP defaults hold nine entries, so a constructed SMTP group reports true even
            // while every address is null.
            get { return SMTPProperties.Count != 0; }
        }

        [XmlIgnore]
        public Boolean HasTraceSettings
        {
            get { return TraceProperties.Count != 0; }
        }

        [XmlIgnore]
        public ObservableDictionary<String, Object> SMTPProperties
        {
            get
            {
                ObservableDictionary<String, Object> result;
                try
                {
                    // This lookup follows the same pattern as AuditProperties: a failed lookup
                    // registers an empty "SMTP" group.
                    result = PropertyCollections["SMTP"];
                }
                catch (Exception)
                {
                    result = new ObservableDictionary<String, Object>(1);
                    PropertyCollections.Add("SMTP", result);
                }
                return result;
            }
        }

        [XmlIgnore]
        public ObservableDictionary<String, Object> TraceProperties
        {
            get
            {
                ObservableDictionary<String, Object> result;
                try
                {
                    // This lookup follows the same pattern as AuditProperties: a failed lookup
                    // registers an empty "Trace" group.
                    result = PropertyCollections["Trace"];
                }
                catch (Exception)
                {
                    result = new ObservableDictionary<String, Object>(1);
                    PropertyCollections.Add("Trace", result);
                }
                return result;
            }
        }

        /// <summary>
        ///     Default constructor
        /// </summary>
        public Log4NetConfiguration()
            : base()
        {

        }

        /// <summary>
        ///     Constructor
        /// </summary>
        public Log4NetConfiguration(IList<String> propertyCollectionNames)
            : base()
        {
            // Only "Audit", "SMTP" and "Trace" are accepted, matched case-sensitively. Any other
            // name throws, and the groups added before it are left in place.
            l4nc_properties = new ObservableDictionary<String, ObservableDictionary<String, Object>>(propertyCollectionNames.Count);
            foreach (var rootProperty in propertyCollectionNames)
            {
                switch (rootProperty)
                {
                    case "Audit":
                        var auditProperty = new ObservableDictionary<string, object>(2);
                        // The default audit size is 100 with an empty path. Trace uses null for
                        // its path instead.
                        auditProperty.Add("FileMaxSize", 100);
                        auditProperty.Add("FilePath", "");
                        l4nc_properties.Add(rootProperty, auditProperty);
                        break;

                    case "SMTP":
                        var smtpProperty = new ObservableDictionary<string, object>(6);
                        smtpProperty.Add("From", null);
                        // The SMTP group starts at level "Alert" with encryption off. Its
                        // connection and address entries stay null until set.
                        smtpProperty.Add("Level", "Alert");
                        smtpProperty.Add("Password", null);
                        smtpProperty.Add("RequiresEncryption", false);
                        smtpProperty.Add("ServerAddress", null);
                        smtpProperty.Add("ServerPort", null);
                        smtpProperty.Add("Subject", null);
                        smtpProperty.Add("To", null);
                        smtpProperty.Add("UserId", null);
                        l4nc_properties.Add(rootProperty, smtpProperty);
                        break;
                    case "Trace":
                        var traceProperty = new ObservableDictionary<string, object>(4);
                        // The Trace group keeps 10 file cycles of size 100 at level "Debug".
                        traceProperty.Add("FileMaxCycles", 10);
                        traceProperty.Add("FileMaxSize", 100);
                        traceProperty.Add("FilePath", null);
                        traceProperty.Add("Level", "Debug");
                        l4nc_properties.Add(rootProperty, traceProperty);
                        break;

                    default:
                        // An unknown group name stops construction entirely rather than being
                        // skipped.
                        throw new ApplicationException("Invalid property collection name (" +
                                                       rootProperty + ")");
                }
            }
        }

        /// <summary>
        /// Exceptions thrown by subscribers are swallowed, so a failing handler cannot undo or
        /// interrupt a setter that has already stored its value.
        /// </summary>
        private void FirePropertyChangedEvent(String propertyName)
        {
            if (PropertyChanged != null)
            {
                try
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (Exception)
                {
                }
            }
        }

        private static EvdevanLogger LogTrace = LoggerManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// GetAuditProperty allows the caller access to the property collection directly.
        /// </summary>
        /// <param name="propertyName">String containing the name of the desired property</param>
        /// <returns>Object containing the value of the property.</returns>
        public object GetAuditProperty(string propertyName)
        {
            return AuditProperties[propertyName];
        }

        /// <summary>
        /// SetAuditProperty allows the caller to set the value of a property in the Audit property collection.  Setting an Audit property in this method will ensure that changes made to the configuration file will result in a save of the contents of the configuration file.
        /// </summary>
        /// <param name="propertyName">String containing the name of the property to set.</param>
        /// <param name="propertyValue">Object containing the value of the property to set</param>
        public void SetAuditProperty(string propertyName, object propertyValue)
        {
            // A missing propertyName throws KeyNotFoundException from the indexer.
            if (!Equals(AuditProperties[propertyName], propertyValue))
            {
                AuditProperties[propertyName] = propertyValue;
                base.IsModified = true;
                // The notification names the key. Example: "FilePath" yields
                // "AuditProperties[FilePath]".
                FirePropertyChangedEvent($"AuditProperties[{propertyName}]");
            }
        }

        /// <summary>
        /// GetSMTPProperty allows the caller access to the property collection directly.
        /// </summary>
        /// <param name="propertyName">String containing the name of the desired property</param>
        /// <returns>Object containing the value of the property.</returns>
        public object GetSMTPProperty(string propertyName)
        {
            return SMTPProperties[propertyName];
        }

        /// <summary>
        /// SetSMTPProperty allows the caller to set the value of a property in the SMTP property collection.  Setting an SMTP property in this method will ensure that changes made to the configuration file will result in a save of the contents of the configuration file.
        /// </summary>
        /// <param name="propertyName">String containing the name of the property to set.</param>
        /// <param name="propertyValue">Object containing the value of the property to set</param>
        public void SetSMTPProperty(string propertyName, object propertyValue)
        {
            if (!Equals(SMTPProperties[propertyName], propertyValue))
            {
                SMTPProperties[propertyName] = propertyValue;
                base.IsModified = true;
                // Example: "ServerPort" yields "SMTPProperties[ServerPort]".
                FirePropertyChangedEvent($"SMTPProperties[{propertyName}]");
            }
        }

        /// <summary>
        /// GetTraceProperty allows the caller access to the property collection directly.
        /// </summary>
        /// <param name="propertyName">String containing the name of the desired property</param>
        /// <returns>Object containing the value of the property.</returns>
        public object GetTraceProperty(string propertyName)
        {
            return TraceProperties[propertyName];
        }

        /// <summary>
        /// SetTraceProperty allows the caller to set the value of a property in the Trace property collection.  Setting a Trace property in this method will ensure that changes made to the configuration file will result in a save of the contents of the configuration file.
        /// </summary>
        /// <param name="propertyName">String containing the name of the property to set.</param>
        /// <param name="propertyValue">Object containing the value of the property to set</param>
        public void SetTraceProperty(string propertyName, object propertyValue)
        {
            if (!Equals(TraceProperties[propertyName], propertyValue))
            {
                TraceProperties[propertyName] = propertyValue;
                // Subscribers receive only "TraceProperties" here, without the key. They also hear
                // about the change before IsModified is set.
                FirePropertyChangedEvent("TraceProperties");
                base.IsModified = true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
