/*
 * Shows a property as a grid combo box whose options come from a table of string Key and Value
 * columns; the list shows the Value texts. Init builds the option table and the name maps for
 * button and drop-down styles, and both constructors call it. Options, Nullable, ShowButtons and
 * DropDownStyle round-trip through the row's XML node. Options are written only when they are
 * marked as held in the XML.
 */
namespace Branelix.Tools.Components.ModifyControl.RowFormats
{
	using System;
  using System.Collections;
	using System.Xml;
  using System.Data;
	using Syncfusion.Windows.Forms.Grid;

	/// <summary>
	/// Summary description for DataComboBoxRow.
	/// </summary>
	public class DataComboBoxRow : ARowFormat
	{
    /// <summary>
    /// Map the names used in the XML and in the string properties to grid enum values; Init fills
    /// them.
    /// </summary>
    private Hashtable _availableShowButtons = new Hashtable(), _availableDropDownStyles = new Hashtable();

    private GridShowButtons _mShowButtons = GridShowButtons.Show;
    private GridDropDownStyle _mDropDownStyle = GridDropDownStyle.Exclusive;

    /// <summary>
    /// Option table with string columns Key and Value, created in Init.
    /// </summary>
    private DataTable _mData = null;
    /// <summary>
    /// When true, ToXmlNode writes the options as a Data child; the XML constructor sets it when it
    /// finds options there.
    /// </summary>
    private bool _dataInXml;
    /// <summary>
    /// Saved in the XML as 1 or 0.
    /// </summary>
    public bool Nullable;

    /// <summary>
    /// Replaces the options with the given table's two columns, as text. A table that lacks either
    /// column leaves the options unchanged, and a repeated key keeps its first value.
    /// </summary>
    public void SetDataSource(DataTable dt, string dtKey, string dtValue) {
      if(!dt.Columns.Contains(dtKey) || !dt.Columns.Contains(dtValue))
        return;
      _mData.Rows.Clear();
      for(int i=0;i<dt.Rows.Count;i++) {
        DataRow row = dt.Rows[i];
        AddRow(row[dtKey].ToString(), row[dtValue].ToString());
      }
    }
    public void SetDataSource(DataTable dt) {
      SetDataSource(dt, "Key", "Value");
    }

    public void AddRow(string key, string value) {
      // A key that is already present is ignored, so the first value for a key wins.
      if(ContainsKey(key))
        return;
      DataRow newRow = _mData.NewRow();
      newRow["Value"] = value;
      newRow["Key"] = key;
      _mData.Rows.Add(newRow);
    }
    public bool ContainsKey(string key) {
      // Linear scan with exact, case-sensitive string comparison.
      for(int i=0;i<_mData.Rows.Count;i++)
        if((string)_mData.Rows[i]["Key"] == key)
          return true;
      return false;
    }
#region Properties
    public string ShowButtons {
      get {
        // Returns the name mapped to the current button mode, or an empty string if no name maps
        // to it.
        IDictionaryEnumerator iter = _availableShowButtons.GetEnumerator();
        while(iter.MoveNext()) {
          if((GridShowButtons)iter.Value == _mShowButtons)
            return (string)iter.Key;
        }
        return "";
      }
      set {
        // Unknown names are ignored and the current mode is kept.
        if(_availableShowButtons.ContainsKey(value))
          _mShowButtons = (GridShowButtons)_availableShowButtons[value];
      }
    }
    public string DropDownStyle {
      get {
        // Returns the name of the current drop-down style, or an empty string if none maps to it;
        // unknown names in the setter are ignored.
        IDictionaryEnumerator iter = _availableDropDownStyles.GetEnumerator();
        while(iter.MoveNext()) {
          if((GridDropDownStyle)iter.Value == _mDropDownStyle)
            return (string)iter.Key;
        }
        return "";
      }
      set {
        if(_availableDropDownStyles.ContainsKey(value))
          _mDropDownStyle = (GridDropDownStyle)_availableDropDownStyles[value];
      }
    }
    public override void SetValue() {
      GridStyleInfo valueCell = ValueCell;
      if(null == valueCell)
        return;
      // Stores the cell's display text; ApplyFormat puts Value into that text.
      MValue = valueCell.Text;
    }
    public string Value {
      get {
        return (string)base.Value;
      }
      set {
        MValue = value;
      }
    }
#endregion

    private void Init() {
      _availableShowButtons.Add("Hide", GridShowButtons.Hide);
      _availableShowButtons.Add("Show", GridShowButtons.Show);
      _availableShowButtons.Add("ShowCurrentRow", GridShowButtons.ShowCurrentRow);
      _availableShowButtons.Add("ShowCurrentCell", GridShowButtons.ShowCurrentCell);
      _availableShowButtons.Add("ShowCurrentCellEditing", GridShowButtons.ShowCurrentCellEditing);


      _availableDropDownStyles.Add("Exclusive", GridDropDownStyle.Exclusive);
      _availableDropDownStyles.Add("AutoComplete", GridDropDownStyle.AutoComplete);

      _mData = new DataTable();
      _mData.Columns.Add(new DataColumn("Key", typeof(string)));
      _mData.Columns.Add(new DataColumn("Value", typeof(string)));
    }
    /// <summary>
    /// Attribute names are matched exactly, and Nullable is true only for the integer 1. The style
    /// setters depend on the maps that Init has just filled.
    /// </summary>
    public DataComboBoxRow(XmlNode node): base(node) {
      Init();

      if (node.Attributes != null)
        foreach (XmlAttribute attr in node.Attributes) {
          if (attr != null) {
            if (attr.Name == "Nullable") Nullable = int.Parse(attr.Value) == 1;
            if (attr.Name == "DropDownStyle") DropDownStyle = attr.Value;
            if (attr.Name == "ShowButtons") ShowButtons = attr.Value;
          }
        }

      // Option items are read only from a child element named Data that has children.
      XmlNode dataNode = node["Data"];
      if (dataNode != null && dataNode.HasChildNodes)
          {
            _dataInXml = true;
            // Clear removes the rows of the table, and the Key and Value columns stay.
            _mData.Clear();
            for (int i = 0; i < dataNode.ChildNodes.Count; i++) {
              // Only child items named elem are read.
              if (dataNode.ChildNodes[i].Name != "elem")
                continue;
              XmlAttributeCollection attrs = dataNode.ChildNodes[i].Attributes;
              if (attrs == null)
                continue;
              // Each elem needs both a Key and a Value attribute; AddRow drops a repeated key.
              string value = attrs["Value"].Value;
              string key = attrs["Key"].Value;
              AddRow(key, value);
            }
          }

      // The Default text is stored as it is, without checking it against the options.
      if (node["Default"] != null) Value = node["Default"].InnerText;
    }
    public DataComboBoxRow(string inText, string inDefault, bool inDataInXml, bool inNullable): base(inText, "ComboBox") {
      // The Value setter stores only the field, so it can run before Init.
      Value = inDefault;
      _dataInXml = inDataInXml;
      Nullable = inNullable;
      Init();
    }
    /// <summary>
    /// Adds Nullable, ShowButtons and DropDownStyle attributes to the node; base.ToXmlNode has to
    /// run first because it clears the node.
    /// </summary>
    public override void ToXmlNode(XmlDocument doc, string defaultValue) {
      base.ToXmlNode (doc, defaultValue);
      XmlAttribute nodeNullable = doc.CreateAttribute("Nullable");
      nodeNullable.Value = Nullable?"1":"0";

      if(N.Attributes != null) {
        N.Attributes.Append(nodeNullable);

        XmlAttribute nodeShowButtons = doc.CreateAttribute("ShowButtons");
        nodeShowButtons.Value = ShowButtons;
        N.Attributes.Append(nodeShowButtons);

        XmlAttribute nodeDropDownStyle = doc.CreateAttribute("DropDownStyle");
        nodeDropDownStyle.Value = DropDownStyle;
        N.Attributes.Append(nodeDropDownStyle);
      }

      // An empty option list still writes a Data element, which loads back as no options and
      // leaves the flag false.
      if(_dataInXml) {
        XmlElement data = doc.CreateElement("Data");
        if(_mData.Rows.Count > 0) {
          for(int i=0;i<_mData.Rows.Count;i++) {
            XmlElement dataElem = doc.CreateElement("elem");

            XmlAttribute attrKey = doc.CreateAttribute("Key");
            attrKey.Value = (string)_mData.Rows[i]["Key"];
            dataElem.Attributes.Append(attrKey);

            XmlAttribute attrValue = doc.CreateAttribute("Value");
            attrValue.Value = (string)_mData.Rows[i]["Value"];
            dataElem.Attributes.Append(attrValue);

            data.AppendChild(dataElem);
          }
        }
        N.AppendChild(data);
      }
    }

    /// <summary>
    /// Binds the cell to the option table, so the list shows Value and the cell keys by Key; Text
    /// is set last to show the stored value.
    /// </summary>
    public override void ApplyFormat() {
      base.ApplyFormat ();
      GridStyleInfo valueCell = ValueCell;
      if (null == valueCell)
        return;
      valueCell.CellType = MEditType;
      valueCell.DataSource = _mData;
      valueCell.DisplayMember = "Value";
      valueCell.ValueMember = "Key";
      valueCell.DropDownStyle = _mDropDownStyle;
      valueCell.ShowButtons = _mShowButtons;
      valueCell.Text = Value;
    }
  }
}
