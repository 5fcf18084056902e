/*
 * Rebuilds a row from an XML node: the Type attribute names the class, and the constructor whose
 * single parameter matches the node's runtime type is invoked with the node.
 */
namespace Branelix.Tools.Components.ModifyControl {
  using System;
  using System.Xml;
  using System.Reflection;

  using Syncfusion.Windows.Forms.Grid;

  /// <summary>
  /// Summary description for FormatDeserialiser.
  /// </summary>
  public class FormatDeserialiser {
    public static ARowFormat DeSerialisation(XmlNode xml) {
      if (xml.Attributes == null)
        return null;
      
      string typeClass = xml.Attributes["Type"].Value;
      Type[] param = {xml.GetType()};
      object[] obj = {xml};

      Type type = Type.GetType(typeClass);

      // A type that resolves to a class not derived from ARowFormat gives null.
      if (type != null && !type.IsSubclassOf(typeof(ARowFormat)))
        return null;

      // A type that is not found, or that has no matching constructor, also gives null.
      ConstructorInfo constructor = type?.GetConstructor(param);
      return (ARowFormat)constructor?.Invoke(obj);
    }
  }
}
