/*
 * Describes one plotted series: its panel, X and Y names, table, visibility, colours, widths,
 * legend texts, Gist and Candle modes and filter strings. These are serialized as XML attributes,
 * some under short names. CopyTo overwrites most fields of another series.
 */
using Branelix.Zalsazo.LogicalRepresentation;
using System.Xml.Serialization;

namespace Branelix.Pelvono.GUI.SystemStateTree.Params
{
	public class Series
	{
		/// <summary>
		/// Allowed values of Gist; GistNo is the default.
		/// </summary>
		public const int GistNo = 0;
		public const int GistVert = 1;
		public const int GistHoriz = 2;
		/// <summary>
		/// Allowed values of Candle, with CandleNo as the default; both sets use 0 for their No
		/// entry.
		/// </summary>
		public const int CandleNo = 0;
		public const int CandleSimple = 1;

        [XmlAttribute("FD")]
        public int Fd;
        [XmlAttribute]
        public int Panel;
        [XmlAttribute]
        public string XName = "";
        [XmlAttribute]
        public string YName = "";
        /// <summary>
        /// Starts at -1; the four-argument constructor sets it.
        /// </summary>
        [XmlAttribute]
        public int Table = -1;
        [XmlAttribute]
        public bool Visible = true;
        [XmlAttribute]
        public int ColorC = -1;
        [XmlAttribute]
        public int ColorF = -1;
        [XmlAttribute("ColorLC")]
        public int ColorLc = -1;
        [XmlAttribute("ColorBC")]
        public int ColorBc = -1;
        [XmlAttribute]
        public int WidthW = 5;
        [XmlAttribute("WidthLW")]
        public int WidthLw = 1;
        [XmlAttribute("ColorFC")]
        public int ColorFc = -1;
        [XmlAttribute("LP")]
        public int Lp = 1;
        [XmlAttribute]
        public int S = 3;
        [XmlAttribute]
        public string Legend = "";
        [XmlAttribute]
        public string LegendForRemovedByFilter = "";

        [XmlAttribute]
        public int Gist = GistNo;
        [XmlAttribute]
        public int Candle = CandleNo;
        [XmlAttribute]
        public string Where = "";
        [XmlAttribute("TR")]
        public string Tr = "";
        [XmlAttribute("TT")]
        public string Tt = "";

        public Series()
        {

        }

        /// <summary>
        /// Sets only the X and Y names, table and visibility; every other field keeps its
        /// initializer.
        /// </summary>
        public Series(string inXName, string inYName, int inTable, bool inVisible)
            : this()
        {
            XName = inXName;
            YName = inYName;
            Table = inTable;
            Visible = inVisible;
        }

        /// <summary>
        /// Copies nineteen fields. ColorBc, Lp and LegendForRemovedByFilter are not assigned, so
        /// the target keeps its own values for them.
        /// </summary>
        public void CopyTo(Series copy)
        {
            copy.Candle = Candle;
            copy.ColorC = ColorC;
            copy.ColorF = ColorF;
            copy.ColorFc = ColorFc;
            copy.ColorLc = ColorLc;
            copy.Fd = Fd;
            copy.Gist = Gist;
            copy.Legend = Legend;
            copy.Panel = Panel;
            copy.S = S;
            copy.Table = Table;
            copy.Visible = Visible;
            copy.Where = Where;
            copy.WidthLw = WidthLw;
            copy.WidthW = WidthW;
            copy.XName = XName;
            copy.YName = YName;
            copy.Tr = Tr;
            copy.Tt = Tt;
        }

    }
}
