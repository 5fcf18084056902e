/*
 * Pairs a tree node's Guid with its viewer parameters, which XML serialization can store as any of
 * the six listed BaseParams types.
 */
using System;
using System.Xml.Serialization;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;

namespace Branelix.Pelvono.GUI.SystemStateTree.Params
{
	public class ViewerInfo
	{
		[XmlElement]
		public Guid NodeGuid;

		[XmlElement(typeof(BaseParams))]
		[XmlElement(typeof(TableParams))]
		[XmlElement(typeof(ChartParams))]
		[XmlElement(typeof(ScalarParams))]
		[XmlElement(typeof(SecTradeTableParams))]
		[XmlElement(typeof(SecSpreadParams))]
		public BaseParams Params;
	}
}
