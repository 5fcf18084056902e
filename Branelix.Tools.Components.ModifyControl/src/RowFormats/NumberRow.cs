/*
 * Represents an integer property as a numeric up-down cell with optional bounds and a step. A
 * value of -1 in MinValue or MaxValue means no bound, and ApplyFormat then leaves that limit
 * unset. The XML constructor reads the value from the Default child and reads the bounds and step
 * from attributes, and ToXmlNode writes them back.
 */
namespace Branelix.Tools.Components.ModifyControl.RowFormats {
  using System.Xml;

  using Syncfusion.Windows.Forms.Grid;

  /// <summary>
  /// Summary description for NumberRow.
  /// </summary>
  public class NumberRow : ARowFormat {
    /// <summary>
    /// -1 means unbounded, so -1 itself cannot serve as a limit.
    /// </summary>
    public int MaxValue = -1, MinValue = -1;
    public int Step = 1;

    public override void SetValue() {
      GridStyleInfo valueCell = ValueCell;
      if (null == valueCell)
        return;
      Value = (int)valueCell.CellValue;
    }

    public int Value {
      get {
        return (int)base.Value;
      }
      set {
        MValue = value;
      }
    }
    public NumberRow(XmlNode node) : base(node) {
      XmlElement def = node["Default"];
      // def and spinbox both refer to the Default child. Empty Default text gives 0.
      XmlElement spinbox = node["Default"];
      if (spinbox != null)
        Value = def != null && def.InnerText != "" ? int.Parse(spinbox.InnerText) : 0;

      // Attributes other than MaxValue, MinValue and Step are skipped.
      if (N.Attributes != null)
        foreach (XmlAttribute attr in N.Attributes) {
          if (attr != null && attr.Name == "MaxValue") {
            MaxValue = int.Parse(attr.Value);
          } else if (attr != null && attr.Name == "MinValue") {
            MinValue = int.Parse(attr.Value);
          } else if (attr != null && attr.Name == "Step") {
            Step = int.Parse(attr.Value);
          }
        }
    }
    public NumberRow(string inText, int inDefault) : base(inText, "NumericUpDown") {
      Value = inDefault;
    }
    public override void ToXmlNode(XmlDocument doc, string defaultValue) {
      base.ToXmlNode(doc, defaultValue);

      XmlAttribute nodeMax = doc.CreateAttribute("MaxValue");
      nodeMax.Value = MaxValue.ToString();

      if (N.Attributes == null)
        return;
      N.Attributes.Append(nodeMax);

      XmlAttribute nodeMin = doc.CreateAttribute("MinValue");
      nodeMin.Value = MinValue.ToString();
      N.Attributes.Append(nodeMin);

      XmlAttribute nodeStep = doc.CreateAttribute("Step");
      nodeStep.Value = Step.ToString();
      N.Attributes.Append(nodeStep);
    }

    public override void ApplyFormat() {
      base.ApplyFormat();
      if (null == ValueCell)
        return;
      // The spinner starts from the stored value. For example, MinValue 0, MaxValue -1 and Step 5
      // set a minimum of 0, no maximum and a step of 5.
      GridNumericUpDownCellInfo info = new GridNumericUpDownCellInfo();

      info.StartValue = Value;
      info.Step = Step;
      if (MinValue != -1) info.Minimum = MinValue;
      if (MaxValue != -1) info.Maximum = MaxValue;

      ValueCell.NumericUpDown = info;
    }
  }
}
