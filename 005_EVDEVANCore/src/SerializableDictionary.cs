/*
 * Extends a generic dictionary so XmlSerializer can write and read it as a flat run of alternating
 * key and value elements. It also gives each instance an identifier, set by the constructors and
 * returned by ToString for log tracing. ReadXml fills the dictionary through Add and logs each
 * entry. The index lookups scan the entries in enumeration order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Reflection;
using EVDEVAN.Core.Log4Net;

namespace EVDEVAN.Core
{
	// Dictionaries are not natively XML serializable - this fills this gap
	[Serializable()]
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable, ILTUniqueId
	{
		public SerializableDictionary() : base()
		{
			CreateLTUniqueId();
		}

		public SerializableDictionary(int initialCapacity) : base(initialCapacity)
		{
			CreateLTUniqueId();
		}

		private string sd_logtrace_unique_id;

		public void CreateLTUniqueId()
		{
			sd_logtrace_unique_id = LTUniqueId.CreateLTUniqueId(this);
		}

		public KeyValuePair<TKey, TValue> FindKVP(TKey key)
		{
			// When no key matches, the default pair is returned; for string keys and int values
			// that is Key null and Value 0.
			KeyValuePair<TKey, TValue> kvpResult = new KeyValuePair<TKey,TValue>();

			foreach (KeyValuePair<TKey, TValue> kvp in this)
			{
				if (object.Equals(key, kvp.Key))
				{
					kvpResult = kvp;
					break;
				}
			}

			return kvpResult;
		}

		// Define a key index method
		public int KeyIndex(TKey key)
		{
			// Counts positions in Keys enumeration order and gives -1 when absent; for keys A, B,
			// C, looking up C yields 2.
			int result = -1;

			int index = 0;

			foreach (TKey tKey in this.Keys)
			{
				if (object.Equals(key, tKey))
				{
					result = index;
					break;
				}
				index += 1;
			}

			return result;
		}

		public int IndexOf(TValue value)
		{
			int result = -1;

			int index = 0;

			foreach (TValue tValue in this.Values)
			{
				if (object.Equals(value, tValue))
				{
					result = index;
					break;
				}
				index += 1;
			}

			return result;
		}

		public int IndexOf(KeyValuePair<TKey, TValue> targetPair)
		{
			int result = -1;

			int index = 0;

			foreach (KeyValuePair<TKey, TValue> kvp in this)
			{
				// KeyValuePair equality compares both the key and the value, so a matching key
				// with a different value is not found.
				if (object.Equals(targetPair, kvp))
				{
					result = index;
					break;
				}
				index += 1;
			}

			return result;
		}

		public override string ToString()
		{
			// Returns the trace identifier, not the contents.
			return sd_logtrace_unique_id;
		}

		#region Private stuff to get Dictionaries serializing

        public XmlSchema GetSchema()
        {
            return null;
        }

        protected static EvdevanLogger LogTrace = LoggerManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public virtual void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // IsEmptyElement must be read before Read moves past the start tag; an empty element
            // has no end tag, so returning early avoids ReadEndElement.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // Whitespace nodes between entries are skipped so the serializers start on an
                // element; whitespace before the closing tag ends the entries.
                while (reader.NodeType == XmlNodeType.Whitespace)
                    reader.Read();
                if (reader.NodeType == XmlNodeType.EndElement)
                    break;

                // Each key element is followed directly by its value element, the order WriteXml
                // produces.
                TKey key = (TKey)keySerializer.Deserialize(reader);
                TValue value = (TValue)valueSerializer.Deserialize(reader);

                // Add throws if the XML holds the same key twice.
                this.Add(key, value);

                LogTrace.Verbose(this, "Added Key/Value: {0}/{1}", new object[]{key, value});
            }

            // Consumes the closing tag so the outer reader continues after this dictionary.
            reader.ReadEndElement();
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // No wrapper element is written per entry, which is why ReadXml reads key and value
            // back to back.
            foreach (KeyValuePair<TKey, TValue> kvp in this)
            {
                keySerializer.Serialize(writer, kvp.Key);
                valueSerializer.Serialize(writer, kvp.Value);
            }
        }
        #endregion
    }
}
