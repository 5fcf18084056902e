/*
 * Writes audit records of the user's actions to FRC_ACTION_CLIENT_LOG, with a sequence-generated
 * id and the database server's time, unless logging was disabled at construction. Error entries
 * use record type 0 and info entries use type 1, both under the current login name.
 */
using System;
using Branelix.Zalsazo.GUI.Data;
using System.Windows.Forms;
using log4net;
using System.Reflection;

namespace Branelix.Pelvono.GUI.Tools.Security
{
    public class SecurityLog
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly bool _isTableExist;
        public SecurityLog(bool isExist)
        {
            _isTableExist = isExist;
        }
        public void Error(string message)
        {
            Write(GlobalSettings.UserLogin, 0, message);
        }

        public void Info(string message)
        {
            Write(GlobalSettings.UserLogin, 1, message);
        }

        public void Write(string userName, int recordType, string message)
        {
            // With logging disabled, every write returns here without touching the database.
            if (!_isTableExist) return;

            try
            {
                GlobalSettings.Sdbc.SendRequest(new XmlRequest(
                    new[] { new SqlBranch(string.Format(
                        "INSERT INTO FRC_ACTION_CLIENT_LOG (ID,UPDATEDT,USER_NAME,REC_TYPE,REC_NOTE) VALUES (FRC_ACTION_CLIENT_LOG_ID_SEQ.NextVal,SYSDATE,'{0}',{1},'{2}')",
                        EscapeSql(userName), recordType, EscapeSql(message)) ) },
                    GlobalSettings.UniversalFormId));
            }
            catch (Exception e)
            {
                // A failed insert is only logged locally and never reaches the caller.
                Log.Error("Ошибка при записи в лог. Пользователь: " + userName + ". Тип Записи: "
                          + (recordType == 0 ? "Ошибка" : "Событие") + ". Текст: " + message, e);
            }
        }

        private static string EscapeSql(string value)
        {
            // For example, it's becomes it''s inside the quoted literal, and a null value is
            // formatted as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
