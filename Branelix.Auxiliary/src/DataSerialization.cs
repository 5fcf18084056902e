/*
 * Serializes an object with XmlSerializer, using its runtime type, straight into a new XmlDocument
 * through a navigator writer, and returns the root element.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Branelix.Auxiliary
{
    public static class DataSerialization
    {
        public static XmlElement SerializeToXmlElement(object o)
        {
            var doc = new XmlDocument();
            using (var writer = doc.CreateNavigator().AppendChild())
            {
                var serializer = new XmlSerializer(o.GetType());
                serializer.Serialize(writer, o);
            }
            return doc.DocumentElement;
        }
    }
}
