/*
 * Describes a chart: its queries, series, tables, panels with their sizes, form and target
 * identifiers, commands, robust settings, title and background styles, and legend and title
 * switches. ChartParams.CopyTo gives the target its own series, table, panel and command arrays by
 * creating fresh elements and calling each element's CopyTo. TableParamsDesc carries one table's
 * queries and columns and builds per-column arrays from Columns.
 */
using System.Xml.Serialization;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Tools.Components.TableControl;

namespace Branelix.Pelvono.GUI.SystemStateTree.Params
{
    public class ChartParams : BaseParams
    {
        public string SqlAll = "";
        public Series[] SeriesArr;
        public TableParamsDesc[] Tables;

        public string Title = "";
        /// <summary>
        /// Vertical gradient: top corners 29, bottom corners 27.
        /// </summary>
        public BackGroundStyle TitleBackGround = new BackGroundStyle(true, 29, 27);
        public PanelDesc[] Panels;
        public int[] PanelsHeight;
        public int[] PanelsWidth;
        [XmlElement("FormID")]
        public string FormId;
        [XmlElement("TargetID")]
        public string TargetId;
        public string[] Commands;
        [XmlAttribute("m_RobustPoints")]
        public long MRobustPoints = 2;
        [XmlAttribute("m_RobustLimit")]
        public double MRobustLimit = 0.5;
        [XmlAttribute("m_RobusFactor")]
        public double MRobustFactor = 2;

        public BackGroundStyle BackGround = new BackGroundStyle(27);
        [XmlAttribute]
        public bool ShowLegend = true;
        [XmlAttribute]
        public bool ShowTitle = true;

        public override void CopyTo(BaseParams copy)
        {
            // Unless the target is a ChartParams, copying stops at once and leaves the target
            // untouched.
            if (!(copy is ChartParams || copy.GetType().IsSubclassOf(GetType())))
                return;
            base.CopyTo(copy);
            ((ChartParams)copy).SqlAll = SqlAll;
            int i;
            // Each array is rebuilt element by element, so the copy gets new Series,
            // TableParamsDesc and PanelDesc objects; when a source array is null, the target keeps
            // whatever array it already had.
            if (SeriesArr != null)
            {
                ((ChartParams)copy).SeriesArr = new Series[SeriesArr.Length];
                for (i = 0; i < SeriesArr.Length; i++)
                {
                    ((ChartParams)copy).SeriesArr[i] = new Series();
                    SeriesArr[i].CopyTo(((ChartParams)copy).SeriesArr[i]);
                }
            }
            if (Tables != null)
            {
                ((ChartParams)copy).Tables = new TableParamsDesc[Tables.Length];
                for (i = 0; i < Tables.Length; i++)
                {
                    ((ChartParams)copy).Tables[i] = new TableParamsDesc();
                    Tables[i].CopyTo(((ChartParams)copy).Tables[i]);
                }
            }
            if (Panels != null)
            {
                ((ChartParams)copy).Panels = new PanelDesc[Panels.Length];
                for (i = 0; i < Panels.Length; i++)
                {
                    ((ChartParams)copy).Panels[i] = new PanelDesc();
                    Panels[i].CopyTo(((ChartParams)copy).Panels[i]);
                }
            }
            ((ChartParams)copy).PanelsHeight = PanelsHeight;
            ((ChartParams)copy).PanelsWidth = PanelsWidth;
            ((ChartParams)copy).FormId = FormId;
            ((ChartParams)copy).TargetId = TargetId;
            // Commands gets a new array holding the same strings, whereas PanelsHeight and
            // PanelsWidth above are assigned by reference, so the target shares those two arrays
            // with this instance.
            if (Commands != null)
            {
                ((ChartParams)copy).Commands = new string[Commands.Length];
                for (i = 0; i < Commands.Length; i++)
                    ((ChartParams)copy).Commands[i] = Commands[i];
            }
            ((ChartParams)copy).MRobustFactor = MRobustFactor;
            ((ChartParams)copy).MRobustLimit = MRobustLimit;
            ((ChartParams)copy).MRobustPoints = MRobustPoints;

            // A non-null background is copied into the target's existing BackGround object, so
            // that object must not be null; a null source background sets the target's to null.
            if (BackGround != null)
                BackGround.CopyTo(((ChartParams)copy).BackGround);
            else
                ((ChartParams)copy).BackGround = null;

            ((ChartParams)copy).ShowLegend = ShowLegend;
            ((ChartParams)copy).Title = Title;
            // TitleBackGround is copied without a null check, so both this instance and the target
            // need one.
            TitleBackGround.CopyTo(((ChartParams)copy).TitleBackGround);
            ((ChartParams)copy).ShowTitle = ShowTitle;
        }
    }

    /// <summary>
    /// One table of a chart: its two queries, name, column list, table description and filter flag.
    /// </summary>
    public class TableParamsDesc
    {
        public string SqlNew = "";
        public string SqlAll = "";
        public string TableName = "test";
        public Column[] Columns;
        public TableXmlDescription TableDescription = new TableXmlDescription();
        [XmlAttribute]
        public bool FilterType = false;
        /// <summary>
        /// Columns must be set; the result is a new array holding each column's SysName, in column
        /// order.
        /// </summary>
        public string[] ColumnSysNames
        {
            get
            {
                string[] names = new string[Columns.Length];
                for (int i = 0; i < Columns.Length; i++)
                {
                    names[i] = Columns[i].SysName;
                }

                return names;
            }
        }
        public string[] ColumnTitles
        {
            get
            {
                string[] titles = new string[Columns.Length];
                for (int i = 0; i < Columns.Length; i++)
                {
                    titles[i] = Columns[i].Title;
                }

                return titles;
            }
        }

        /// <summary>
        /// Each column's Type string is resolved with Type.GetType, which returns null for a name
        /// it cannot find, so entries of the result can be null.
        /// </summary>
        public System.Type[] ColumnTypes
        {
            get
            {
                System.Type[] types = new System.Type[Columns.Length];
                for (int i = 0; i < Columns.Length; i++)
                {
                    types[i] = System.Type.GetType(Columns[i].Type);
                }
                return types;
            }
        }

        /// <summary>
        /// Columns must be non-null. The target gets a new Column array with a fresh copy of each
        /// column, and the table description is copied into the target's existing TableDescription.
        /// </summary>
        public void CopyTo(TableParamsDesc copy)
        {
            copy.SqlAll = SqlAll;
            copy.SqlNew = SqlNew;

            copy.TableName = TableName;
            copy.Columns = new Column[Columns.Length];
            for (int i = 0; i < Columns.Length; i++)
            {
                copy.Columns[i] = new Column();
                Columns[i].CopyTo(copy.Columns[i]);
            }
            TableDescription.CopyTo(copy.TableDescription);
            copy.FilterType = FilterType;
        }
    }
}
