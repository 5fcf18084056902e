using System.Xml;

using Syncfusion.Windows.Forms.Grid;

namespace Branelix.Tools.Components.ModifyControl.RowFormats
{
    /// <summary>
    /// Defines a simple input row that contains a text edit control
    /// </summary>
    public class SimpleInputRow : ARowFormat
    {
        /// <summary>
        /// Value of the field
        /// </summary>
        new public string Value { get { return (string)base.Value; } set { MValue = value; } }

        /// <summary>
        /// Constructor for SimpleInputRow
        /// </summary>
        /// <param name="node">Xml node from settings file</param>
        public SimpleInputRow(XmlNode node)
            : base(node)
        {
            // obtain default value
            XmlElement defs = node["Default"];
            // Without a Default element the value stays as the base constructor left it.
            if (defs != null) Value = defs.InnerText;
        }

        /// <summary>
        /// Constructor for SimpleInputRow
        /// </summary>
        /// <param name="inText">Text for the header cell</param>
        /// <param name="inDefault">Default field value</param>
        public SimpleInputRow(string inText, string inDefault)
            : base(inText, "TextBox")
        {
            // The caller's default is stored as is, including null.
            Value = inDefault;
        }

        /// <summary>
        /// Sets the value of the internal value so it can contain the data of the value cell (if registered)
        /// </summary>
        public override void SetValue()
        {
            // With no registered value cell the previous value is kept unchanged.
            if (ValueCell == null) return;
            // A direct cast, so a non-string CellValue throws here instead of becoming null.
            Value = (string)ValueCell.CellValue;
        }

        /// <summary>
        /// Applies the format onto the live grid
        /// </summary>
        public override void ApplyFormat()
        {
            base.ApplyFormat();
            // Runs after base.ApplyFormat; a row not yet in a linked grid has no ValueCell and is
            // left as it is, as in SetValue.
            if (ValueCell == null) return;
            ValueCell.CellValue = Value;
        }
    }
}
