/*
 * Validates an XML file against an XSD schema, collecting each schema or document error into a
 * running count and newline-separated text instead of stopping at the first one. Reading the
 * document to its end is what drives the validation.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Branelix.Auxiliary
{
	/// <summary>
	/// Проверка XML-файла по XSD-схеме
	/// </summary>
	public class XmlValidator
	{
        public int ErrorsCount { get; private set; }

        public string ErrorMessage { get; private set; }

		public XmlValidator()
		{
		    ErrorsCount = 0;
            ErrorMessage = "";
		}
		
        private void ValidationHandler(object sender, ValidationEventArgs args)
        {
            // The totals are only set in the constructor, so a second check on the same instance
            // still includes errors from earlier checks.
            ErrorMessage = ErrorMessage + args.Message + "\r\n";
            ErrorsCount++;
        }

        public bool CheckXmlWithXsd(String xmlFilePath, String xsdFilePath)
        {
            using (FileStream fs = File.OpenRead(xsdFilePath))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // Problems in the schema itself are reported to the same handler.
                XmlSchema schema = XmlSchema.Read(fs, ValidationHandler);
                settings.ValidationType = ValidationType.Schema;
                settings.Schemas.Add(schema);

                // Validation errors in the XML go to the same handler and are counted.
                settings.ValidationEventHandler += ValidationHandler;
                using (XmlReader reader = XmlReader.Create(xmlFilePath, settings))
                {
                    // ReSharper disable EmptyEmbeddedStatement
                    while (reader.Read()) ;
                    // ReSharper restore EmptyEmbeddedStatement
                }
            }
            return (ErrorsCount == 0);
        }

	}
}
