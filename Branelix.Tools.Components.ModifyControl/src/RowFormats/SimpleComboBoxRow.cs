/*
 * Shows a property as a grid combo box over a plain list of strings, with the chosen text as the
 * value. Setting Value keeps a text only if it is in the list and stores an empty string
 * otherwise. Setting Data replaces the list and, when Nullable is set, puts an empty entry first.
 * Options, flags and styles round-trip through the row's XML node.
 */
namespace Branelix.Tools.Components.ModifyControl.RowFormats {
	using System;
  using System.Xml;
  using System.Collections;
  using System.Collections.Specialized;
  using Syncfusion.Windows.Forms.Grid;

	/// <summary>
	/// Summary description for SimpleComboBoxRow.
	/// </summary>
	public class SimpleComboBoxRow : ARowFormat {
    /// <summary>
    /// Option texts; ApplyFormat passes this collection to the cell as its choice list.
    /// </summary>
    private StringCollection _mData = new StringCollection();
    /// <summary>
    /// When true, ToXmlNode writes the options as elem children of a Data element.
    /// </summary>
    private bool _dataInXml;
    public bool Nullable;

    Hashtable _availableShowButtons = new Hashtable(), _availableDropDownStyles = new Hashtable();

    GridShowButtons _mShowButtons = GridShowButtons.Show;
    GridDropDownStyle _mDropDownStyle = GridDropDownStyle.Exclusive;

    public string[] Data {
      get {
        // Returns a copy of the options.
        string[] resArr = new string[_mData.Count];
        _mData.CopyTo(resArr, 0);
        return resArr;
      }
      set {
        _mData.Clear();
        _mData.AddRange(value);
        // For example, with Nullable set, the list a and b becomes an empty entry, a and b.
        // Nullable has to be set before Data, because the empty entry is added only here.
        if(Nullable && !_mData.Contains("")) {
          _mData.Insert(0, "");
        }
      }
    }

#region Properties
    public string ShowButtons {
      get {
        // Returns the name of the current button mode, or an empty string if none maps to it; the
        // setter ignores unknown names.
        IDictionaryEnumerator iter = _availableShowButtons.GetEnumerator();
        while(iter.MoveNext()) {
          if((GridShowButtons)iter.Value == _mShowButtons)
            return (string)iter.Key;
        }
        return "";
      }
      set {
        if(_availableShowButtons.ContainsKey(value))
          _mShowButtons = (GridShowButtons)_availableShowButtons[value];
      }
    }

    public string DropDownStyle {
      get {
        // Returns the name of the current drop-down style, or an empty string; the setter ignores
        // unknown names.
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

    public string Value {
      get {
        return (string)base.Value;
      }
      set {
        if(_mData != null) {
          // For example, with options a and b, setting c stores an empty string.
          if(_mData.Contains(value)) {
            MValue= value;
          } else {
            MValue= "";
          }
        } else {
          MValue = value;
        }
      }
    }

    public override void SetValue() {
      GridStyleInfo valueCell = ValueCell;
      if (null == valueCell)
        return;
      // Stores the cell text directly, without the list check that Value applies.
      MValue = valueCell.Text;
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
    }

    /// <summary>
    /// The options are read from the Data child element, as in DataComboBoxRow; Nullable,
    /// DropDownStyle and ShowButtons from attributes, as ToXmlNode writes them. Init must run
    /// before the setters are called.
    /// </summary>
    public SimpleComboBoxRow(XmlNode node): base(node) {
      Init();
      if (node.Attributes != null) {
        if (node.Attributes["Nullable"] != null) Nullable = int.Parse(node.Attributes["Nullable"].Value) == 1;
        if (node.Attributes["DropDownStyle"] != null) DropDownStyle = node.Attributes["DropDownStyle"].Value;
        if (node.Attributes["ShowButtons"] != null) ShowButtons = node.Attributes["ShowButtons"].Value;
      }
      // Child elements named Nullable, DropDownStyle or ShowButtons also set those options and
      // override the attribute read above.
      foreach (XmlNode nd in node) {
        if(nd != null) {
          if(nd.Name == "Nullable") Nullable = int.Parse(nd.InnerText) == 1;
          if(nd.Name == "DropDownStyle") DropDownStyle = nd.InnerText;
          if(nd.Name == "ShowButtons") ShowButtons = nd.InnerText;
        }
        if (nd == null || nd.Name != "Data")
          continue;
        if (!nd.HasChildNodes)
          continue;
        {
          // Only elem children become options, taken from their inner text; no empty entry is
          // added here even when Nullable is set.
          _dataInXml = true;
          _mData.Clear();
          for (int i = 0; i < nd.ChildNodes.Count; i++) {
            if (nd.ChildNodes[i].Name == "elem")
              _mData.Add(nd.ChildNodes[i].InnerText);
          }
        }
      }

      // Default is applied after the loop, so the options from Data are already loaded even though
      // ToXmlNode writes Default before Data, and a text not among them becomes an empty string.
      if (node["Default"] != null) Value = node["Default"].InnerText;
    }
    public SimpleComboBoxRow(string inText, string inDefault, bool inDataInXml, bool inNullable): base(inText, "ComboBox") {
      // The options come later through Data, so the default is stored as given and not checked
      // against the still empty list, which would make it an empty string.
      MValue = inDefault;
      _dataInXml = inDataInXml;
      Nullable = inNullable;
      Init();
    }
    public override void ToXmlNode(XmlDocument doc, string defaultValue) {
      base.ToXmlNode(doc, defaultValue);
      XmlAttribute nodeNullable = doc.CreateAttribute("Nullable");
      // Saved as 1 or 0, matching the check in the XML constructor.
      nodeNullable.Value = string.Format("{0}", Nullable ? "1" : "0");

      if(N.Attributes != null) {
        N.Attributes.Append(nodeNullable);

        XmlAttribute nodeDropDownStyle = doc.CreateAttribute("DropDownStyle");
        nodeDropDownStyle.Value = DropDownStyle;
        N.Attributes.Append(nodeDropDownStyle);

        XmlAttribute nodeShowButtons = doc.CreateAttribute("ShowButtons");
        nodeShowButtons.Value = ShowButtons;
        N.Attributes.Append(nodeShowButtons);
      }

      // Each option becomes an elem child holding its text; an empty list still writes an empty
      // Data element.
      if(_dataInXml) {
        XmlElement data = doc.CreateElement("Data");
        if(_mData.Count > 0) {
          for(int i=0;i<_mData.Count;i++) {
            XmlElement dataElem = doc.CreateElement("elem");
            dataElem.InnerText = _mData[i];
            data.AppendChild(dataElem);
          }
        }
        N.AppendChild(data);
      }
    }
    
    public override void ApplyFormat() {
      base.ApplyFormat ();
      GridStyleInfo valueCell = ValueCell;
      if (null == valueCell)
        return;
      valueCell.CellType = MEditType;

      // Passes the options collection itself as the choice list; Text is set last to show the
      // stored value.
      valueCell.ChoiceList = _mData;
      valueCell.DropDownStyle = _mDropDownStyle;
      valueCell.ShowButtons = _mShowButtons;
      valueCell.Text = Value;
    }
	}
}
