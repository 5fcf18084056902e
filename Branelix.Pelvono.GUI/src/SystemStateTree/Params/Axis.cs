/*
 * Holds one chart axis's title, visibility and date-time flag as XML attributes, and copies all
 * three into another Axis.
 */
using System.Xml.Serialization;

namespace Branelix.Pelvono.GUI.SystemStateTree.Params
{
    public class Axis
    {
        [XmlAttribute]
        public string Title = "";
        [XmlAttribute]
        public bool Visible = true;
        [XmlAttribute]
        public bool IsDateTime = false;

        public void CopyTo(Axis copy)
        {
            copy.Title = Title;
            copy.Visible = Visible;
            copy.IsDateTime = IsDateTime;
        }
    }
}
