// Stand-in for Syncfusion's shared pieces (namespaces Syncfusion.Windows.Forms, Syncfusion.Drawing,
// Syncfusion.Runtime.Serialization), which no served package holds: only what the project calls.
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Syncfusion.Windows.Forms
{
    /// <summary>The panel a drop-down cell shows under the cell.</summary>
    public class PopupControlContainer : UserControl
    {
        public bool IgnoreDialogKey { get; set; }
    }
}

namespace Syncfusion.Drawing
{
    using System.Drawing;

    public enum GradientStyle { None, Horizontal, Vertical }

    /// <summary>A cell background of the designer's base styles, which the grid here does not draw.</summary>
    public class BrushInfo
    {
        public BrushInfo(Color color)
        {
        }

        public BrushInfo(GradientStyle style, Color from, Color to)
        {
        }
    }
}

namespace Syncfusion.Runtime.Serialization
{
    public enum SerializeMode { XMLFmtStream }

    /// <summary>Writes the persisted state of the application's components as an XML document into a stream.</summary>
    public class AppStateSerializer
    {
        private readonly SerializeMode _mode;
        private readonly Stream _stream;

        public AppStateSerializer(SerializeMode mode, object target)
        {
            _mode = mode;
            _stream = target as Stream;
        }

        /// <summary>No component of this program registers a state, so the document holds none.</summary>
        public void PersistNow()
        {
            if (_stream == null || _mode != SerializeMode.XMLFmtStream)
                return;
            var settings = new XmlWriterSettings {Encoding = new UTF8Encoding(false), Indent = true};
            using (XmlWriter writer = XmlWriter.Create(_stream, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("AppState");
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
    }
}
