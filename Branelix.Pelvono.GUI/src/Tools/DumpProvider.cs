using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace Branelix.Pelvono.GUI.Tools
{
    /// <summary>
    /// The packed form of the state tree dump, as it is kept in the local file and in
    /// FRC_UserSettings.UserXML: the XML deflated, then Base64, so it is plain ASCII text.
    /// </summary>
    public static class DumpProvider
    {
        public static string Zip(byte[] data)
        {
            var packed = new MemoryStream();
            using (var deflater = new DeflaterOutputStream(packed))
                deflater.Write(data, 0, data.Length);
            return Convert.ToBase64String(packed.ToArray());
        }

        public static byte[] UnZip(string zipped)
        {
            using (var inflater = new InflaterInputStream(new MemoryStream(Convert.FromBase64String(zipped))))
            {
                var data = new MemoryStream();
                inflater.CopyTo(data);
                return data.ToArray();
            }
        }

        /// <summary>
        /// The SQL literal that stores a packed dump in the CLOB column.
        /// </summary>
        public static string WrapIntoClob(string zipped)
        {
            return "'" + zipped.Replace("'", "''") + "'";
        }

        /// <summary>
        /// The packed dump read back from the CLOB column, without the line breaks a reader may
        /// add; empty when there is none.
        /// </summary>
        public static string UnWrapFromClob(string clob)
        {
            return Regex.Replace(clob ?? "", @"\s", "");
        }

        /// <summary>
        /// Removes a deleted task's node from the local dump of the current market.
        /// </summary>
        public static void DeleteTask(Guid nodeId)
        {
            if (!File.Exists(GlobalSettings.DataFileFull)) return;
            var dump = new XmlDocument();
            dump.Load(new MemoryStream(UnZip(File.ReadAllText(GlobalSettings.DataFileFull))));
            foreach (var node in dump.SelectNodes("//Element[ID='" + nodeId + "']").Cast<XmlNode>().ToList())
                node.ParentNode.RemoveChild(node);
            var data = new MemoryStream();
            dump.Save(data);
            File.WriteAllText(GlobalSettings.DataFileFull, Zip(data.ToArray()));
        }
    }
}
