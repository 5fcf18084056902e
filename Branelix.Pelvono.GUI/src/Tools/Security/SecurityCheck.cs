/*
 * Loads the current user's permitted actions once, at construction, from the market schema's
 * FRC_ACTION_CONTROL_LIST table, and answers permission checks against that set. Each check is
 * written to the security audit log, and a refusal also shows a modal message box. If the query
 * fails, the error is logged and the rights stay as the default list set them.
 */
using System;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Zalsazo.LogicalRepresentation;
using log4net;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.Tools.Security
{
    public class SecurityCheck
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly SecurityLog _secLog;
        private readonly Dictionary<Actions, ActionRightAttributes> _actionRights;
        public SecurityCheck()
        {
            Log.Info("Создание класса Security. Текущая схема: " + GlobalSettings.Market.Schema);
            _secLog = new SecurityLog(true);
            _actionRights = ActionRightAttributes.GetDefaultActionList();
            try
            {
                var result = GlobalSettings.Sdbc.ExecuteSelectSql(string.Format("SELECT User_ID, Action_ID FROM {0}.FRC_ACTION_CONTROL_LIST WHERE User_ID = {1} ORDER BY Action_ID",
                                                    GlobalSettings.Market.Schema, GlobalSettings.UserId),
                    new[] { "Action_ID" },
                    new[] { typeof(int) });
                Log.Info("Получены права доступа. Считано записей: " + result.Table.Rows.Count);
                foreach (System.Data.DataRow r in result.Table.Rows)
                {
                    // An Action_ID that has no entry in the default list is skipped.
                    var action = (Actions)r["Action_ID"];
                    ActionRightAttributes attrs;
                    if (_actionRights.TryGetValue(action, out attrs))
                        attrs.SetRight(true);
                }

                // Positions is derived: it is granted when any one of the five export or position
                // rights is held, and this runs only after the query has succeeded.
                _actionRights[Actions.Positions].SetRight(
                    _actionRights[Actions.ExportGerber].Right ||
                    _actionRights[Actions.PositionGerber].Right ||
                    _actionRights[Actions.ExportExcel].Right ||
                    _actionRights[Actions.PositionExcel].Right
                    || _actionRights[Actions.PositionResultsAll].Right);
            }
            catch (Exception e)
            {
                Log.Error("Ошибка при получении прав доступа из таблицы '" + GlobalSettings.Market.Schema + ".FRC_ACTION_CONTROL_LIST'. Права доступа не настроены. Доступ запрещён.", e);
            }
        }
        public bool CheckAction(Actions action, string objectName)
        {
            // The object name is quoted with a leading space before it is inserted into the
            // action's message format, so "Report" becomes  "Report", and a null or empty name
            // inserts nothing. An action missing from the dictionary throws KeyNotFoundException.
            var msg = string.Format(_actionRights[action].MessageFormat, (string.IsNullOrEmpty(objectName) ? "" : " \"" + objectName + "\""));
            if (_actionRights[action].Right)
            {
                _secLog.Info("Предоставление доступа для " + msg);
                return true;
            }
            else
            {
                _secLog.Error("Отказ в доступе для " + msg);
                // The modal dialog blocks until the user closes it, and only then is false
                // returned.
                MessageBox.Show("Не хватает прав для " + msg + "Для получения прав на это действие обратитесь к Администратору.",
                    "Сообщение системы безопасности",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
    }
}
