/*
 * Serves as the base for one row of a two-column property grid, where column 1 shows the label and
 * column 2 edits the value. A row is built either from its text and edit type or from an XML node,
 * and ToXmlNode writes the same attributes back with the class name and a Default child. The row
 * finds its grid line through Root, which PropertyTableData sets when the row is added. Subclasses
 * override SetValue to pull the edited value back from the grid and ApplyFormat to give the value
 * cell its type.
 */
namespace Branelix.Tools.Components.ModifyControl {
  using System;
  using System.Xml;
  using System.Xml.Serialization;

  using Syncfusion.Windows.Forms.Grid;
  using System.Drawing;

  /// <summary>
  /// Summary description for ARowFormat.
  /// </summary>
  public abstract class ARowFormat {
    protected string MText;
    protected string MEditType;

    /// <summary>
    /// Row height in pixels; ApplyFormat writes it to the grid and ToXmlNode saves it as the Height
    /// attribute.
    /// </summary>
    public int Height = 20;

    /// <summary>
    /// These three flags are copied onto the value cell by ApplyFormat and saved as the texts True
    /// or False.
    /// </summary>
    private bool _mEnabled = true;
    private bool _mReadOnly;
    private bool _mClickable = true;

    /// <summary>
    /// Current value; each subclass decides its type, and DataType and ValueToString are derived
    /// from it.
    /// </summary>
    protected object MValue = null;

    /// <summary>
    /// Reads the edited value back from the grid. The base does nothing, and
    /// PropertyTableData.Synchonize calls it on each row while the data is linked.
    /// </summary>
    public virtual void SetValue() {
    }

    /// <summary>
    /// Owning data set, assigned when the row is added there; while it is null, TableIndex is -1.
    /// </summary>
    protected PropertyTableData MRoot = null;
    public PropertyTableData Root {
      get {
        return MRoot;
      }
      set {
        MRoot = value;
      }
    }

    public string Text {
      get {
        return MText;
      }
      set {
        MText = value;
      }
    }

    public string EditType {
      get {
        return MEditType;
      }
    }

    /// <summary>
    /// XML node the row was read from or will be written into; ToXmlNode fills it, so SetNode has
    /// to come first when saving.
    /// </summary>
    protected XmlNode N;

    protected GridStyleInfo NameCell {
      get {
        int index = TableIndex;
        if (TableIndex >= 0 && MRoot.LinkedControl != null) {
          if (MRoot.LinkedControl != null) {
            // Column 1 of the row's grid line is the name cell.
            return MRoot.LinkedControl.UserEdit[index,1];
          }
        }
        return null;
      }
    }

    protected GridStyleInfo ValueCell {
      get {
        int index = TableIndex;
        if (index >= 0 && MRoot != null) {
          if (MRoot.LinkedControl != null) {
            // Column 2 is the value cell.
            return MRoot.LinkedControl.UserEdit[index, 2];
          }
        }
        return null;
      }
    }

    public Type DataType {
      get {
        // Null until a value has been stored.
        return MValue == null?null:MValue.GetType();
      }
    }

    protected int TableIndex {
      get {
        // PropertyTableData.RowIndex returns the list position plus one, so the first row in the
        // list maps to grid row 1.
        return MRoot == null?-1:MRoot.RowIndex(this);
      }
    }

    public object Value {
      get {
        return MValue;
      }
    }

    public ARowFormat(string inText, string inEditType) {
      MText = inText;
      MEditType = inEditType;
    }
    protected ARowFormat(XmlNode node) {
      N = node;
      if (node.Attributes != null) {
        // Each attribute is read as ToXmlNode writes it; the boolean flags are true only for the
        // exact text True.
        MText = node.Attributes["Text"].Value;
        MEditType = node.Attributes["EditType"].Value;
        _mEnabled = node.Attributes["Enabled"].Value == "True";
        _mReadOnly = node.Attributes["ReadOnly"].Value == "True";
        _mClickable = node.Attributes["Clickable"].Value == "True";
        Height = int.Parse(node.Attributes["Height"].Value);
      }
    }

    public XmlNode GetNode() {
      return N;
    }

    public void SetNode(XmlNode node) {
      N = node;
    }

    /// <summary>
    /// Gives an empty string when no value is set; PropertyTableData.ToXml passes this text as the
    /// default.
    /// </summary>
    public virtual string ValueToString() {
      return MValue == null?"":MValue.ToString();
    }
    
    /// <summary>
    /// Clears the node's attributes and children before rewriting them, so writing twice into the
    /// same node does not duplicate entries.
    /// </summary>
    public virtual void ToXmlNode(XmlDocument doc, string defaultValue) {
      if (N.Attributes != null) {
        N.Attributes.RemoveAll();
        N.RemoveAll();

        XmlAttribute text = doc.CreateAttribute("Text");
        text.Value = MText;

        if (N.Attributes != null) {
          N.Attributes.Append(text);

          XmlAttribute editType = doc.CreateAttribute("EditType");
          editType.Value = MEditType;
          N.Attributes.Append(editType);

          XmlAttribute height = doc.CreateAttribute("Height");
          height.Value = string.Format("{0}", Height);
          N.Attributes.Append(height);

          XmlAttribute type = doc.CreateAttribute("Type");
          // The full class name is what FormatDeserialiser resolves to rebuild the row from the
          // node.
          type.Value = GetType().FullName;
          N.Attributes.Append(type);

          XmlAttribute enabled = doc.CreateAttribute("Enabled");
          enabled.Value = _mEnabled ? "True" : "False";
          N.Attributes.Append(enabled);

          XmlAttribute readOnly = doc.CreateAttribute("ReadOnly");
          readOnly.Value = _mReadOnly ? "True" : "False";
          N.Attributes.Append(readOnly);

          XmlAttribute clickable = doc.CreateAttribute("Clickable");
          clickable.Value = _mClickable ? "True" : "False";
          N.Attributes.Append(clickable);
        }
      }
      // The Default child holds the value text, which each subclass constructor reads back.
      XmlElement def = doc.CreateElement("Default");
      XmlText defText = doc.CreateTextNode(defaultValue);
      def.AppendChild(defText);
      N.AppendChild(def);
    }

    /// <summary>
    /// Sets the row height and makes the name cell a static, disabled, grey label; the value cell
    /// gets only alignment, margin and the three flags, so subclasses set the rest after calling
    /// this.
    /// </summary>
    public virtual void ApplyFormat() {
      int index = TableIndex;
      if (index < 0 || MRoot.LinkedControl == null)
        return;
      MRoot.LinkedControl.UserEdit.RowHeights[index] = Height;
      GridStyleInfo nameCell = NameCell;

      nameCell.CellType = "Static";
      nameCell.Clickable = false;
      nameCell.Enabled = false;

      nameCell.HorizontalAlignment = GridHorizontalAlignment.Left;
      nameCell.VerticalAlignment = GridVerticalAlignment.Middle;
      nameCell.Text = MText;
      nameCell.TextAlign = GridTextAlign.Left;
      nameCell.BackColor = Color.LightGray;
      nameCell.TextMargins.Left = 3;

      GridStyleInfo valueCell = ValueCell;
      valueCell.VerticalAlignment = GridVerticalAlignment.Middle;
      valueCell.TextMargins.Left = 3;
      valueCell.Clickable = _mClickable;
      valueCell.Enabled = _mEnabled;
      valueCell.ReadOnly = _mReadOnly;
    }
  }
}
