/*
 * Stores four corner colours and a bidir flag, serialized under the short XML attribute names
 * given below. Its constructors fill the corners one by one, all with one colour, or as a
 * two-colour gradient. CopyTo overwrites an existing instance field by field.
 */
using System.Xml.Serialization;

namespace Branelix.Pelvono.GUI.SystemStateTree.Params
{
	/// <summary>
	/// Цвета углов панели (для радиального градиента)
	/// или цвета вершин прямоугольника, задающего градиент
	/// </summary>
    public class BackGroundStyle
    {
        [XmlAttribute("LT")]
        public int Lt = 0;
        [XmlAttribute("TR")]
        public int Tr = 0;
        [XmlAttribute("RB")]
        public int Rb = 0;
        [XmlAttribute("BL")]
        public int Bl = 0;
        [XmlAttribute("bidir")]
        public bool Bidir = false;

        /// <summary>
        /// XmlSerializer builds objects through this parameterless constructor, so a deserialized
        /// style starts with -1 in every corner instead of the initializers' 0 until the XML
        /// attributes overwrite them.
        /// </summary>
        public BackGroundStyle()
        {
            Lt = -1;
            Tr = -1;
            Rb = -1;
            Bl = -1;
        }

        public BackGroundStyle(int backGroundColor)
        {
            Lt = backGroundColor;
            Tr = backGroundColor;
            Rb = backGroundColor;
            Bl = backGroundColor;
        }

        public BackGroundStyle(int colorLt, int colorTr, int colorRb, int colorBl)
        {
            Lt = colorLt;
            Tr = colorTr;
            Rb = colorRb;
            Bl = colorBl;
        }

        public BackGroundStyle(int colorLt, int colorTr, int colorRb, int colorBl, bool biDir)
        {
            Lt = colorLt;
            Tr = colorTr;
            Rb = colorRb;
            Bl = colorBl;
            Bidir = biDir;
        }

        /// <summary>
        /// A vertical gradient puts color1 on the top corners and color2 on the bottom ones;
        /// otherwise color1 goes to the left corners and color2 to the right. For example, (true,
        /// 29, 27) gives Lt = Tr = 29 and Rb = Bl = 27.
        /// </summary>
        public BackGroundStyle(bool vertGrad, int color1, int color2)
        {
            if (vertGrad)
            {
                Lt = color1;
                Tr = color1;
                Rb = color2;
                Bl = color2;
            }
            else
            {
                Lt = color1;
                Tr = color2;
                Rb = color2;
                Bl = color1;
            }

        }

        /// <summary>
        /// Fills the corners the same way as the three-argument constructor, then sets Bidir.
        /// </summary>
        public BackGroundStyle(bool vertGrad, int color1, int color2, bool biDir)
        {
            if (vertGrad)
            {
                Lt = color1;
                Tr = color1;
                Rb = color2;
                Bl = color2;
            }
            else
            {
                Lt = color1;
                Tr = color2;
                Rb = color2;
                Bl = color1;
            }
            Bidir = biDir;
        }

        

        /// <summary>
        /// The target must already exist; all four corners and Bidir are overwritten.
        /// </summary>
        public void CopyTo(BackGroundStyle copy)
        {
            copy.Lt = Lt;
            copy.Tr = Tr;
            copy.Rb = Rb;
            copy.Bl = Bl;
            copy.Bidir = Bidir;
        }

    }
}
