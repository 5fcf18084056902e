/*
 * Describes one chart panel: its names and title, three axes, an autoscale mode taken from the
 * Const values, a table title, two background styles, grid and border settings, and visibility,
 * all XML-serializable. CopyTo writes every field into another panel.
 */
using System.Xml.Serialization;

namespace Branelix.Pelvono.GUI.SystemStateTree.Params
{
	/// <summary>
	/// Параметры панелей для графиков
	/// </summary>
    public class PanelDesc
    {
        /// <summary>
        /// Values stored in AutoScale; the default is ConstAutoscaleOff.
        /// </summary>
        public const int ConstAutoscaleActive = 1;
        public const int ConstAutoscaleOff = 2;
        public const int ConstAutoscaleMax = 4;
        public const int ConstAutoscaleRobust = 6;
        public const int ConstAutoscaleVar = 8;

        [XmlAttribute]
        public string Name = "";
        [XmlAttribute]
        public string FullName = "";
        [XmlAttribute]
        public string Title = "";

        public Axis XAxis = new Axis();
        public Axis YAxis = new Axis();
        public Axis ZAxis = new Axis();
        [XmlAttribute]
        public int AutoScale = ConstAutoscaleOff;
        [XmlAttribute]
        public string TableTitle = "";

        public BackGroundStyle BackGround = new BackGroundStyle(29);
        /// <summary>
        /// Horizontal gradient: left corners 28, right corners 27.
        /// </summary>
        public BackGroundStyle TitleBackGround = new BackGroundStyle(false, 28, 27);

        [XmlAttribute]
        public int VGrid = 0;
        [XmlAttribute]
        public int HGrid = 0;
        [XmlAttribute]
        public int GridColor = 20;

        [XmlAttribute("TRBorder")]
        public int TrBorder = 1;
        [XmlAttribute("TRBorderColor")]
        public int TrBorderColor = 8;

        [XmlAttribute]
        public bool Visible = true;

        /// <summary>
        /// Axes are copied into the target's existing Axis objects, so those must be non-null. Each
        /// background style is either copied into the target's existing style or, when this one is
        /// null, the target's is set to null.
        /// </summary>
        public void CopyTo(PanelDesc copy)
        {
            copy.Name = Name;
            copy.FullName = FullName;
            copy.Title = Title;
            XAxis.CopyTo(copy.XAxis);
            YAxis.CopyTo(copy.YAxis);
            ZAxis.CopyTo(copy.ZAxis);
            copy.AutoScale = AutoScale;
            copy.TableTitle = TableTitle;
            if (BackGround != null)
                BackGround.CopyTo(copy.BackGround);
            else
                copy.BackGround = null;
            if (TitleBackGround != null)
                TitleBackGround.CopyTo(copy.TitleBackGround);
            else
                copy.TitleBackGround = null;
            copy.VGrid = VGrid;
            copy.HGrid = HGrid;
            copy.GridColor = GridColor;
            copy.TrBorder = TrBorder;
            copy.TrBorderColor = TrBorderColor;
            copy.Visible = Visible;

        }
    }
}
