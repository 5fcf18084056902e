/*
 * Reads and writes lists of client groups as XML. Import checks that the file exists and passes an
 * XSD check, loads it without resolving external resources, and builds one ClientGroup per child
 * of the GroupsList root. Each group takes its ID attribute, its Name and Description text, and a
 * client for each entry under List. Export builds the same shape from ClientGroup objects and
 * saves it to the given path. The two methods share only the element and attribute names, and
 * Export's output is not checked against the schema.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Branelix.Auxiliary;
using Branelix.Zalsazo.LogicalRepresentation;

namespace Branelix.Zalsazo.ClientLogic.ClientGroups
{
    using Client = Branelix.Zalsazo.LogicalRepresentation.Client;

    public static class ClientGroupsUtils
    {
        private static String _xsdFilePath = @"./ClientGroups/ClientGroups.xsd";

        public static IEnumerable<ClientGroup> Import(string xmlFilePath)
        {
            // A missing file is reported before the schema check runs.
            if (!File.Exists(xmlFilePath)) throw new FileNotFoundException("File " + xmlFilePath + " is not exist");
            if (!new XmlValidator().CheckXmlWithXsd(xmlFilePath, _xsdFilePath))
                throw new InvalidDataException("Incorrect XML file. Check with xsd scheme is failed.");

            
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(xmlFilePath);
            // In this case callers get null rather than an empty sequence.
            if (xmlDocument.DocumentElement == null) return null;
            
            // This is an absolute path, so it matches only a root element named GroupsList.
            XmlNode groupNodes = xmlDocument.DocumentElement.SelectSingleNode("/GroupsList");
            
            List<ClientGroup> clientGroups=new List<ClientGroup>();
            foreach (XmlNode xmlClientGroup in groupNodes.ChildNodes)
            {
                // If an ID attribute or a Name or Description child is missing, the lookup yields
                // null and reading InnerText on it throws.
                string id = xmlClientGroup.Attributes["ID"].InnerText;
                string groupName = xmlClientGroup.SelectSingleNode("Name").InnerText;
                string description = xmlClientGroup.SelectSingleNode("Description").InnerText;

                List<Client> clients = new List<Client>();
                XmlNode clientList = xmlClientGroup.SelectSingleNode("List");
                // Every child of List becomes a client, whatever its element name, so the Trader
                // elements that Export writes are read back here.
                foreach (XmlNode xClient in clientList.ChildNodes)
                    clients.Add(new Client(xClient.Attributes["FirmID"].InnerText, xClient.Attributes["ClientCode"].InnerText));

                // Groups keep their document order.
                clientGroups.Add(new ClientGroup(id, groupName, description, clients));
            }
            return clientGroups;
        }

        /// <summary>
        /// This always returns true when it finishes; any failure, such as one from Save, surfaces
        /// as an exception instead.
        /// </summary>
        public static bool Export(string xmlPath, IEnumerable<ClientGroup> clientGroups)
        {
            XmlDocument xmlDocument = new XmlDocument();

            //Xml declaration
            var xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null);
            // On a fresh document this is null, and InsertBefore with a null reference appends, so
            // the declaration becomes the first node.
            var firstChild = xmlDocument.DocumentElement;
            xmlDocument.InsertBefore(xmlDeclaration, firstChild);

            //Root node
            var rootNode = xmlDocument.CreateElement(String.Empty, "GroupsList", string.Empty);
            // The root is appended after the declaration, which keeps the declaration first.
            xmlDocument.AppendChild(rootNode);

            //Данные 
            foreach (var clientGroup in clientGroups)
            {
                // Create "Group" node
                var xnGroup = xmlDocument.CreateElement(String.Empty, "Group", string.Empty);

                //ID attribute
                XmlAttribute xaGroupID = xmlDocument.CreateAttribute(string.Empty, "ID", string.Empty);
                xaGroupID.Value = clientGroup.Id;
                xnGroup.SetAttributeNode(xaGroupID);
                // Create "Name" node
                var xnName = xmlDocument.CreateElement(String.Empty, "Name", string.Empty);
                // Text nodes escape markup characters when saved, so names containing < or &
                // round-trip.
                var xnNameText = xmlDocument.CreateTextNode(clientGroup.Name);
                xnName.AppendChild(xnNameText);
                xnGroup.AppendChild(xnName);

                //Description
                var xnDescription = xmlDocument.CreateElement(String.Empty, "Description", string.Empty);
                var xnDescriptionText = xmlDocument.CreateTextNode(clientGroup.Description);
                xnDescription.AppendChild(xnDescriptionText);
                xnGroup.AppendChild(xnDescription);

                var xnList = xmlDocument.CreateElement(String.Empty, "List", string.Empty);
                foreach(Client client in clientGroup.GroupClients)
                {
                    // Each client is written as a Trader element carrying the FirmID and
                    // ClientCode attributes that Import reads.
                    var xnTrader = xmlDocument.CreateElement(String.Empty, "Trader", string.Empty);
                    var xaTraderFirm = xmlDocument.CreateAttribute(string.Empty, "FirmID", string.Empty);
                    xaTraderFirm.Value = client.FirmId;
                    
                    xnTrader.SetAttributeNode(xaTraderFirm);

                    var xaTraderCode = xmlDocument.CreateAttribute(string.Empty, "ClientCode", string.Empty);
                    xaTraderCode.Value = client.ClientCode;
                    xnTrader.SetAttributeNode(xaTraderCode);
                    
                    xnList.AppendChild(xnTrader);
                }
                xnGroup.AppendChild(xnList);
                //помещаем xnGroup в rootNode как дочерний элемент
                rootNode.AppendChild(xnGroup);
            }
            if (!File.Exists(xmlPath))
                File.Create(xmlPath).Close();
            // Save replaces the file's contents, so an existing file is overwritten rather than
            // merged.
            xmlDocument.Save(xmlPath);
            return true;
        }
    }
}
