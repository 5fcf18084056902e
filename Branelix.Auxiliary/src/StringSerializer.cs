/*
 * Round-trips objects through XML strings with XmlSerializer. Serialize uses the object's runtime
 * type, while DeSerialize needs the target type passed in.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Branelix.Auxiliary
{
    public class StringSerializer
    {
        public static String Serialize(Object obj)
        {
            var sWriter = new StringWriter();
            var xSerializer = new XmlSerializer(obj.GetType());
            xSerializer.Serialize(sWriter, obj);
            return sWriter.ToString();
        }

        public static Object DeSerialize(String s, Type t)
        {
            return DeSerialize(s, t, false);
        }

        public static Object DeSerialize(String s, Type t, Boolean throwException)
        {
            var xSerializer = new XmlSerializer(t);
            var xTextReader = new XmlTextReader(new StringReader(s));
            // With XmlResolver set to null, the reader does not resolve external resources that
            // the text refers to.
            xTextReader.XmlResolver = null;
            Boolean canDeserialise;

            try
            {
                // CanDeserialize reads up to the root element and checks it against the type.
                // Malformed XML raises XmlException here, which is rethrown as CError.
                canDeserialise = xSerializer.CanDeserialize(xTextReader);
            }
            catch (XmlException)
            {
                throw new CError("В базе лежат неправильные данные");
            }

            if (canDeserialise)
                return xSerializer.Deserialize(xTextReader);
            // When the root does not match, the result is null by default, or a CError naming the
            // type and the text when asked.
            if (throwException)
                throw new CError(string.Format("Deserialisation failed... {0}, {1}", t, s));
            return null;
        }
    }
}
