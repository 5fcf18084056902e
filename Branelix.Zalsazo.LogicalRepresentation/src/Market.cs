/*
 * Describes a market by schema, name and directory name, each written as an XML attribute;
 * XmlSerializer needs the empty constructor to rebuild instances.
 */
using System.Xml.Serialization;

namespace Branelix.Zalsazo.LogicalRepresentation
{
	public class Market
	{
		public Market()
		{
		}

		public Market(string schema, string name, string dirName)
		{
			Schema = schema;
			Name = name;
			DirName = dirName;
		}

		#region Markets

		[XmlAttribute]
		public string Schema { get; set; }

		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string DirName { get; set; }

		#endregion
	}
}
