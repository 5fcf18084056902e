/*
 * Creates the application's database connector on the first call and returns that same instance
 * afterwards. The configured connector name selects Xml2SqlConnector or OraConnector. An unknown
 * name is logged as fatal and shown to the user, and the process then exits with code 1.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.DataFactory
{
    internal static class ZalsazoDbConnector
    {
      private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      /// <summary>
      /// Cached connector; null until the first successful call.
      /// </summary>
      private static IDbConnector _sdbc = null;
        public static IDbConnector GetInstance()
        {
          if (_sdbc != null)
            return _sdbc;
            // Names must match exactly, in upper case; e.g. "oracle" falls to the default branch.
            switch (GlobalSettings.DbConnector)
            {
                case "XML2SQL":
                    _sdbc = new Xml2SqlConnector();
                    break;
                case "ORACLE":
                    _sdbc = new OraConnector();
                    break;
                default:
                    var s = string.Format("Неизвестный DbConnector: '{0}' (поддерживаются: ORACLE, XML2SQL)",
                                          GlobalSettings.DbConnector);
                    Log.Fatal(s);
                    MessageBox.Show("Фатальная ошибка в кофигурационном файле!\\nНеизвестный DbConnector: детали в файле журнала", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Environment.Exit(1);
                    break;
            }
            return _sdbc;
        }
    }
}
