/*
 * Represents a boolean property as a grid check box whose cell value is the text True or False.
 * SetValue turns that text back into a bool. The XML constructor reads the Default child without
 * regard to case, and empty text means false.
 */
namespace Branelix.Tools.Components.PropertyTable.RowFormats {
  using System;
  using System.Xml;
  using Syncfusion.Windows.Forms.Grid;

  using Branelix.Tools.Components.ModifyControl;

  /// <summary>
  /// Summary description for CheckBoxRow.
  /// </summary>
  public class CheckBoxRow : ARowFormat {
    public override void SetValue() {
      GridStyleInfo valueCell = ValueCell;
      if (null == valueCell)
        return;
      // Any cell value other than the exact text True gives false.
      MValue = (string)valueCell.CellValue == "True";
    }

    public bool Value {
      get {
        return (bool)base.Value;
      }

      set {
        MValue = value;
      }
    }

    public CheckBoxRow(XmlNode node) : base(node) {
      // For example, a Default of TRUE gives true, and an empty Default gives false.
      Value = (node["Default"].InnerText != "" ? string.Equals(node["Default"].InnerText, "true", StringComparison.OrdinalIgnoreCase) : false);
    }

    public CheckBoxRow(string inText, bool defaultValue) : base(inText, "CheckBox") {
      Value = defaultValue;
    }

    public override void ApplyFormat() {
      base.ApplyFormat();
      GridStyleInfo valueCell = ValueCell;
      if (null == valueCell)
        return;

      GridCheckBoxCellInfo info = new GridCheckBoxCellInfo();
      info.UncheckedValue = "False";
      info.CheckedValue = "True";
      // The checked and unchecked texts are set on the whole table style, so every check box row
      // shares them.
      MRoot.LinkedControl.UserEdit.TableStyle.CheckBoxOptions = info;

      valueCell.CellType = MEditType;
      valueCell.Description = "Check box 1";
      valueCell.CellValue = (Value ? "True" : "False");
      valueCell.TriState = false;
    }
  }
}
