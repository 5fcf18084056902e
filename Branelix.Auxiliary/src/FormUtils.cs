/*
 * Windows Forms helpers: an icon taken lazily from the running executable, and the folder holding
 * this assembly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
namespace Branelix.Auxiliary
{
    public static class FormUtils
    {
        private static Icon _defaultFormIcon;

        public static Icon DefaultFormIcon
        {
            get
            {
                // A failed extraction returns null without caching anything, so the next access
                // tries again.
                try
                {
                    if (_defaultFormIcon == null)
                        _defaultFormIcon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
                    return _defaultFormIcon;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }


        public static String AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI. The path is unescaped so that encoded characters such as
                // %20 become real ones before the directory is taken.
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

    }
}
