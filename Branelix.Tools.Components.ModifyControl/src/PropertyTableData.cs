/*
 * Holds the ordered rows of a property grid and links them to a PropertyTable. Rows added here get
 * this object as Root, and their list position plus one is their grid row. Attaching sizes the
 * grid and lets each row style its cells. Detaching first copies the edited values back. ToXml and
 * the XmlDocument constructor save and load the rows through each row's node and
 * FormatDeserialiser.
 */
namespace Branelix.Tools.Components.ModifyControl {
  using System;
  using System.Xml;
  using System.Xml.Serialization;
  using System.Collections;

  /// <summary>
  /// Summary description for PropertyTableData.
  /// </summary>
  public class PropertyTableData {
    private RowFormatList _mRowsList = new RowFormatList();
    public ARowFormat[] RowsList {
      get {
        // Returns a new array, so changes to it do not alter the list.
        return _mRowsList.ToArray();
      }
    }

    protected PropertyTable MLinkedControl;
    public PropertyTable LinkedControl {
      get {
        return MLinkedControl;
      }
    }
    /// <summary>
    /// Width in pixels of the name column; it is applied on attach and saved as the NameColumnWidth
    /// attribute.
    /// </summary>
    public int NameColumnWidth = 30;

    public PropertyTableData() {
    }
    public PropertyTableData(ARowFormat[] rows) : this() {
      for (int i = 0; i < rows.Length; i++) {
        ARowFormat row = rows[i];
        // Only rows that the list accepts get this data as Root.
        if (_mRowsList.Add(row) >= 0)
          row.Root = this;
      }
    }
    public PropertyTableData(RowFormatList rows) : this() {
      for (int i = 0; i < rows.Count; i++) {
        ARowFormat row = rows[i];
        if (_mRowsList.Add(row) >= 0)
          row.Root = this;
      }
    }

    public PropertyTableData(XmlDocument doc) {
      // Each child of the document's first node is one row; children that rebuild as null are
      // skipped.
      foreach (XmlNode nd in doc.FirstChild.ChildNodes) {
        ARowFormat row = FormatDeserialiser.DeSerialisation(nd);
        if (row != null) {
          if (_mRowsList.Add(row) >= 0)
            row.Root = this;
        }
      }

      if (doc.FirstChild.Attributes != null) NameColumnWidth = int.Parse(doc.FirstChild.Attributes["NameColumnWidth"].Value);
    }

    public int RowIndex(ARowFormat row) {
      // Grid rows count from 1, so list index 0 maps to grid row 1.
      return _mRowsList.IndexOf(row) + 1;

    }

    public int AddRow(ARowFormat newRow) {
      int result = _mRowsList.Add(newRow);
      if (result >= 0)
        newRow.Root = this;
      return result;
    }

    /// <summary>
    /// Does nothing while no table is linked, because the rows have no cells to read.
    /// </summary>
    public void Synchonize() {
      if (LinkedControl != null) {
        foreach (ARowFormat row in _mRowsList) {
          if (row == null)
            continue;
          row.SetValue();
        }
      }
    }

    public void AttachToPropertyTable(PropertyTable pt) {
      // Assigning DataSource first lets the table detach any other data linked to it. When the
      // table already held other data, that setter calls this method again, so the formatting
      // below can run twice.
      pt.DataSource = this;
      MLinkedControl = pt;
      // The row count starts at 0 and grows by one before each ApplyFormat, so every row's grid
      // line exists when it is styled; null entries still take a line.
      pt.UserEdit.RowCount = 0;
      pt.UserEdit.ColWidths[1] = NameColumnWidth;


      foreach (ARowFormat row in _mRowsList) {
        pt.UserEdit.RowCount++;
        if (row == null)
          continue;
        row.ApplyFormat();
      }

    }

    public void DetachFromPropertyTable() {
      Synchonize();
      MLinkedControl = null;
    }

    /// <summary>
    /// Row elements are named Row_1, Row_2 and so on by list position; a null entry uses up a
    /// number but writes nothing, so the numbering can have gaps.
    /// </summary>
    public XmlDocument ToXml() {
      XmlDocument result = new XmlDocument();

      XmlElement data = result.CreateElement("Data");
      result.PrependChild(data);

      XmlAttribute width = result.CreateAttribute("NameColumnWidth");
      width.Value = string.Format("{0}", NameColumnWidth);
      data.Attributes.Append(width);

      IEnumerator iter = _mRowsList.GetEnumerator();
      int i = 0;
      while (iter.MoveNext()) {
        i++;
        ARowFormat row = (ARowFormat)iter.Current;
        XmlElement r = result.CreateElement(string.Format("Row_{0}", i));
        if (row != null) {
          row.SetNode(r);
          // The row writes into the element given by SetNode, using its current value text as the
          // Default.
          row.ToXmlNode(result, row.ValueToString());
          data.AppendChild(row.GetNode());
        }
      }
      return result;
    }
  }
}
