using System.IO;
using System.Xml;

namespace EVDEVAN.Core.XmlINI
{
    /// <summary>
    /// Turns a configuration document into an INI file: each element under the root is a
    /// [section], and each of its attributes and child elements a name=value line.
    /// </summary>
    public class XmlINIHelper
    {
        private readonly bool xih_overwrite;
        private XmlDocument xih_document;

        /// <summary>
        /// overwrite: ToIni replaces an existing file; otherwise it adds to its end.
        /// </summary>
        public XmlINIHelper(bool overwrite)
        {
            xih_overwrite = overwrite;
        }

        public void LoadXml(TextReader reader)
        {
            xih_document = new XmlDocument();
            xih_document.Load(reader);
        }

        public void ToIni(string path)
        {
            using (StreamWriter writer = new StreamWriter(path, !xih_overwrite))
            {
                foreach (XmlNode section in xih_document.DocumentElement.ChildNodes)
                {
                    if (section.NodeType != XmlNodeType.Element)
                        continue;
                    writer.WriteLine("[" + section.Name + "]");
                    foreach (XmlAttribute attribute in section.Attributes)
                        writer.WriteLine(attribute.Name + "=" + attribute.Value);
                    foreach (XmlNode entry in section.ChildNodes)
                    {
                        if (entry.NodeType == XmlNodeType.Element)
                            writer.WriteLine(entry.Name + "=" + entry.InnerText);
                    }
                }
            }
        }
    }
}
