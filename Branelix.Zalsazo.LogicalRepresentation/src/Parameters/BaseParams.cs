/*
 * Parameter base with an XML-element Tag; CopyTo copies Tag into another instance.
 */
using System.Xml.Serialization;

namespace Branelix.Zalsazo.LogicalRepresentation.Parameters
{
	public class BaseParams
	{
		[XmlElement] public string Tag;

		public virtual void CopyTo(BaseParams copy)
		{
			copy.Tag = Tag;
		}
	}
}
