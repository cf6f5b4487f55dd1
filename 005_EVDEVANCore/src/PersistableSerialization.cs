using System.IO;
using System.Xml.Serialization;

namespace EVDEVAN.Core
{
    /// <summary>
    /// A settings object that knows whether it changed since it was loaded, and saves and loads
    /// itself as XML.
    /// </summary>
    public abstract class PersistableSerialization<T> where T : PersistableSerialization<T>
    {
        private bool ps_is_modified;

        [XmlIgnore]
        public bool IsModified
        {
            get { return ps_is_modified; }
            set { ps_is_modified = value; }
        }

        public string Serialize()
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, this);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Reads an object back from the XML that Serialize gave; it starts unmodified.
        /// </summary>
        public static T Deserialize(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                T result = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                result.IsModified = false;
                return result;
            }
        }
    }
}
