/*
 * Shows a settings panel seeded from the global settings and, when the user confirms, turns the
 * chosen settings into a new rests table. CreateRestsTable maps the rests type to a parent node
 * guid, a view name and a caption, then calls ShowNewDialog. On OK it picks a column set and calls
 * CreateTable. CreateTable builds the qualified select list, gets the SELECT text from CreateSql,
 * adds the new node to the state tree and opens a view for it. CreateSql assembles the WHERE
 * clause through AddWhere, SettingsToString and DateTimeToString. Finally the chosen participant
 * or client groups are written back to GlobalSettings.CurrentSettings.
 */
using System;
using System.Windows.Forms;
using Branelix.Auxiliary;
using Branelix.Tools.Components.TableControl;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Pelvono.GUI.Container;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Pelvono.GUI.SystemStateTree.Params.WhereTable;
using Branelix.Zalsazo.GUI.Data;


namespace Branelix.Pelvono.GUI.Dialogs
{
    /// <summary>
    /// Dialog for creating a rests report table.
    /// </summary>
    public class CreateRestsReportDialog : Form
    {
        /// <summary>
        /// Full CLR type names handed to each Column as its data type; the rests column sets below
        /// use only the string and 32-bit integer names.
        /// </summary>
        private const string StrType = "System.String";
        private const string DoubleType = "System.Double";
        private const string BigIntType = "System.Int64";
        private const string CharType = "System.Char";
        private const string IntType = "System.Int32";

        private System.Windows.Forms.Panel _panel1;
        /// <summary>
        /// Holds the dialog's working CurrentSettings, which CreateSql and CreateTable read;
        /// ShowNewDialog reseeds it from the global settings before every display.
        /// </summary>
        private Container.CurrentVarsRestsPanel _currentVarsRestsFinalPanel;

        private System.ComponentModel.Container _components = null;

        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public System.Windows.Forms.Button CancelButton;
        public System.Windows.Forms.Button CreateButton;

        /// <summary>
        /// Initializes a new instance of the CreateRestsReportDialog class.
        /// </summary>
        public CreateRestsReportDialog()
        {
            InitializeComponent();
            // Gives the panel a settings object of its own, so edits made in the dialog land there
            // rather than in GlobalSettings.CurrentSettings until CreateRestsTable copies selected
            // values back.
            _currentVarsRestsFinalPanel.CurrentSettings = new CurrentSettings();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_components != null)
                {
                    _components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateRestsReportDialog));
            this._panel1 = new System.Windows.Forms.Panel();
            this.CancelButton = new System.Windows.Forms.Button();
            this.CreateButton = new System.Windows.Forms.Button();
            this._currentVarsRestsFinalPanel = new Branelix.Pelvono.GUI.Container.CurrentVarsRestsPanel();
            this._panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _panel1
            // 
            this._panel1.Controls.Add(this.CancelButton);
            this._panel1.Controls.Add(this.CreateButton);
            this._panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._panel1.Location = new System.Drawing.Point(0, 152);
            this._panel1.Name = "_panel1";
            this._panel1.Size = new System.Drawing.Size(272, 57);
            this._panel1.TabIndex = 2;
            // 
            // CancelButton
            // 
            this.CancelButton.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelButton.Location = new System.Drawing.Point(160, 19);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(75, 23);
            this.CancelButton.TabIndex = 1;
            this.CancelButton.Text = "Отмена";
            // 
            // CreateButton
            // 
            this.CreateButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.CreateButton.Location = new System.Drawing.Point(41, 19);
            this.CreateButton.Name = "CreateButton";
            this.CreateButton.Size = new System.Drawing.Size(75, 23);
            this.CreateButton.TabIndex = 0;
            this.CreateButton.Text = "Создать";
            // 
            // _currentVarsRestsFinalPanel
            // 
            this._currentVarsRestsFinalPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._currentVarsRestsFinalPanel.Location = new System.Drawing.Point(0, 0);
            this._currentVarsRestsFinalPanel.Name = "_currentVarsRestsFinalPanel";
            this._currentVarsRestsFinalPanel.Size = new System.Drawing.Size(272, 152);
            this._currentVarsRestsFinalPanel.TabIndex = 5;
            // 
            // CreateRestsFinalReportDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(272, 209);
            this.Controls.Add(this._currentVarsRestsFinalPanel);
            this.Controls.Add(this._panel1);
            this.Icon = Branelix.Auxiliary.FormUtils.DefaultFormIcon;
            this.MinimumSize = new System.Drawing.Size(280, 100);
            this.Name = "CreateRestsFinalReportDialog";
            this.ShowInTaskbar = false;
            this.Text = "CreateRestsFinalReportDialog";
            this._panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Copies the global settings into the panel before each display, so every opening starts
        /// from the last global state, not from the previous dialog's edits. RefreshPanel follows
        /// the copy so the controls show the copied values. The modal result is OK when
        /// CreateButton is pressed, because of its DialogResult.
        /// </summary>
        private DialogResult ShowNewDialog()
        {
            GlobalSettings.CurrentSettings.CopyTo(_currentVarsRestsFinalPanel.CurrentSettings);
            _currentVarsRestsFinalPanel.RefreshPanel();
            return ShowDialog();
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; Convert.ToString turns null into an empty string.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Yields one predicate. It is empty when all is set, which AddWhere then skips. For a
        /// group it compares the group column with the bare id, e.g.
        /// FRC_PART_PARTGROUP.PARTGROUPID=5. Otherwise it is a trimmed, quoted match, e.g.
        /// TRIM(V.FirmID)=TRIM('F1').
        /// </summary>
        private string SettingsToString(string idName, string groupIdName, bool isGroup, bool all, string id)
        {
            if (all) return "";
            if (isGroup) return groupIdName + "=" + id;
            return "TRIM(" + idName + ")=TRIM('" + EscapeSql(id) + "')";
        }

        /// <summary>
        /// An empty addString is ignored, so callers can pass SettingsToString output directly; the
        /// first non-empty part becomes the clause on its own. Example: "" then "a" gives "a", then
        /// "b" gives "a and b".
        /// </summary>
        private void AddWhere(ref string where, string addString, string Operator)
        {
            if (addString.Equals("")) return;
            if (where.Equals("")) where = addString;
            else where = where + " " + Operator + " " + addString;
        }

        /// <summary>
        /// Default joiner is "and", so every condition built by CreateSql must hold at once.
        /// </summary>
        private void AddWhere(ref string where, string addString)
        {
            AddWhere(ref where, addString, "and");
        }

        /// <summary>
        /// Compares the column with whatever integer DateTimeFormat.DateToInt yields for t, so the
        /// column must store dates in that same integer form.
        /// </summary>
        private string DateTimeToString(DateTime t, string dateName, string Operator)
        {
            int i = DateTimeFormat.DateToInt(t);
            return dateName + Operator + i;
        }

        /// <summary>
        /// Starts from "select &lt;columns&gt; from &lt;view&gt;", appends group tables to the FROM
        /// list when a group is chosen, and then collects conditions in a fixed order. That order
        /// is the group link, the date range, participant, security, then client groups or a single
        /// participant.
        /// </summary>
        private string CreateSql(string selectedRows, string mainTable, string fullBoardName, string fullPartFirmName,
                                 string fullPartTrAccName, string fullSecName, string fullDateName)
        {
            string sql;
            string where = "";
            sql = "select " + selectedRows + " from " + mainTable;
            var settings = _currentVarsRestsFinalPanel.CurrentSettings;
            // The participant group table is joined only when a specific group (not all) of firms
            // or trading accounts is chosen; its PARTID is linked to the firm or account column.
            // The later SettingsToString call then filters on FRC_PART_PARTGROUP.PARTGROUPID.
            if (!settings.CurrentParticipantAll && settings.CurrentParticipantIsGroup &&
                (settings.CurrentParticipantType == (int)ParticipantType.Firm || settings.CurrentParticipantType == (int)ParticipantType.TrAccount))
            {
                sql += ", FRC_PART_PARTGROUP";
                switch (settings.CurrentParticipantType)
                {
                    case (int)ParticipantType.Firm:
                        AddWhere(ref where, "Trim(FRC_PART_PARTGROUP.PARTID)=Trim(" + fullPartFirmName + ")");
                        break;
                    case (int)ParticipantType.TrAccount:
                        AddWhere(ref where,
                                 "Trim(FRC_PART_PARTGROUP.PARTID)=Trim(" + fullPartTrAccName + ")");
                        break;
                }
            }
            // Same pattern for securities: a chosen security group adds FRC_SEC_SECGROUP, linked
            // by SecCode and later filtered on SECGROUPID.
            if (!settings.CurrentSecurityAll && settings.CurrentSecurityIsGroup)
            {
                sql += ", FRC_SEC_SECGROUP";
                AddWhere(ref where, "Trim(FRC_SEC_SECGROUP.SecCode)=Trim(" + fullSecName + ")");
            }

            // Both bounds are inclusive and always added, because DateTimeToString never returns
            // an empty string.
            AddWhere(ref where, DateTimeToString(settings.CurrentTimeIntervalFrom, fullDateName, ">="));
            AddWhere(ref where, DateTimeToString(settings.CurrentTimeIntervalTo, fullDateName, "<="));
            // Participant types other than Firm and TrAccount add no participant condition.
            switch (settings.CurrentParticipantType)
            {
                case (int)ParticipantType.Firm:
                    AddWhere(ref where,
                             SettingsToString(fullPartFirmName, "FRC_PART_PARTGROUP.PARTGROUPID",
                                              settings.CurrentParticipantIsGroup, settings.CurrentParticipantAll,
                                              settings.CurrentParticipantId));
                    break;
                case (int)ParticipantType.TrAccount:
                    AddWhere(ref where,
                             SettingsToString(fullPartTrAccName, "FRC_PART_PARTGROUP.PARTGROUPID",
                                              settings.CurrentParticipantIsGroup, settings.CurrentParticipantAll,
                                              settings.CurrentParticipantId));
                    break;
            }
            AddWhere(ref where,
                     SettingsToString(fullSecName, "FRC_SEC_SECGROUP.SECGROUPID", settings.CurrentSecurityIsGroup,
                                      settings.CurrentSecurityAll, settings.CurrentSecurityId));
            // Final settings filter on the view's CLGROUPID and others on RESTID. The column sets
            // in CreateRestsTable contain CLGROUPID only for final views and RESTID only for
            // intermediate ones.
            if (settings.IsRestsFinal)
            {
                if (!settings.CurrentParticipantsGroupsAll)
                {
                    string _predicate;
                    var groupIdsList = new System.Collections.Generic.List<string>();
                    foreach(string id in settings.CurrentParticipantsGroups)
                    {
                        groupIdsList.Add(mainTable + ".CLGROUPID='" + EscapeSql(id) + "'");
                    }
                    // Groups "A" and "B" on view V give "(V.CLGROUPID='A' or V.CLGROUPID='B')";
                    // with no groups in the list the text is "()".
                    _predicate = "(" + String.Join(" or ", groupIdsList.ToArray()) + ")";
                    AddWhere(ref where, _predicate);
                }
            }
            else
            {
                if (!settings.CurrentParticipantsAll)
                {
                    var sWhere = mainTable + ".RESTID='" + EscapeSql(settings.CurrentParticipant) + "'";
                    AddWhere(ref where, sWhere);
                }
            }
            if (!where.Equals("")) sql = sql + " Where " + where;
            // Logs the complete statement at debug level, including every filter value.
            Log.Debug("SQL = " + sql);
            return sql;
        }

        /// <summary>
        /// Builds the node for one table. The view data type is fixed, and the viewer is TableView
        /// only for the description "сигналов" and TableView2 otherwise. The only caller,
        /// CreateRestsTable, passes rests descriptions, so it gets TableView2.
        /// </summary>
        private void CreateTable(SystemStateNode parentNode, string tableName, Column[] column, string mainTable, string fullBoardName, string fullPartFirmName,
                               string fullPartTrAccName, string fullSecName, string fullDateName)
        {
            // Reads column[0] unconditionally, so at least one column is required; the result is
            // e.g. "FRC_RESTS_DAY_VIEW.RESTID, FRC_RESTS_DAY_VIEW.SECCODE, ...".
            string s = mainTable + "." + column[0].SysName;
            for (int i = 1; i < column.Length; i++) s = s + ", " + mainTable + "." + column[i].SysName;
            // Node name is e.g. "Таблица портфелей (день) с <from> по <to>", with both dates in
            // the current culture's short format.
            string name = "Таблица " + tableName;
            name = name + " с " + _currentVarsRestsFinalPanel.CurrentSettings.CurrentTimeIntervalFrom.ToShortDateString();
            name = name + " по " + _currentVarsRestsFinalPanel.CurrentSettings.CurrentTimeIntervalTo.ToShortDateString();
            var node = new SystemStateNode(name, "Branelix.Pelvono.GUI.SystemStateTree.UpdatableTableData", ("Branelix.Pelvono.GUI.Container.Viewers.TableView" + (tableName.Equals("сигналов") ? "" : "2")))
            {
                ImageIndex = 13,
                RefreshTime = 0
            };
            // The same column array feeds DataColumns and the select list, so the table
            // description and the query columns stay in the same order.
            var paramsTable = new TableParams
                                  {
                                      FormId = GlobalSettings.UniversalFormId,
                                      TargetId = "0",
                                      TableDescription = {DataColumns = column},
                                      SqlAll =
                                          CreateSql(s, mainTable, fullBoardName, fullPartFirmName, fullPartTrAccName,
                                                    fullSecName, fullDateName)
                                  };
            // Attaches the query parameters before the node is added to the tree and handed to the
            // view.
            node.EtalonParams = paramsTable;
            parentNode.AddNode(node);
            // The viewer type is resolved from the node's ViewerTypeFullName by Type.GetType, and
            // the node name becomes the view's title.
            GlobalSettings.MUserInterface.MainContainer.AddView(Type.GetType(node.ViewerTypeFullName), node.Name, node);
        }

        /// <summary>
        /// An unknown rests type throws before the dialog is shown. On Cancel nothing is created
        /// and no settings are written back.
        /// </summary>
        public void CreateRestsTable(RestsType restsTableType)
        {
            Guid guid;
            string tableName; 
            string descriptionTableName;
            switch (restsTableType)
            {
                case RestsType.IntermDay:
                    guid = GlobalSettings.RestsIntermediateDayTablesGuid;
                    tableName = "FRC_RESTS_DAY_VIEW";
                    descriptionTableName = "промежуточных портфелей (день)";
                    break;
                case RestsType.IntermHour:
                    guid = GlobalSettings.RestsIntermediateHourTablesGuid;
                    tableName = "FRC_RESTS_HOUR_VIEW";
                    descriptionTableName = "промежуточных портфелей (час)";
                    break;
                case RestsType.FinalDay:
                    guid = GlobalSettings.RestsDayTablesGuid;
                    tableName = "FRC_RESTS_DAY_FINAL_VIEW";
                    descriptionTableName = "портфелей (день)";
                    break;
                case RestsType.FinalHour:
                    guid = GlobalSettings.RestsHourTablesGuid;
                    tableName = "FRC_RESTS_HOUR_FINAL_VIEW";
                    descriptionTableName = "портфелей (час)";
                    break;
                case RestsType.FinalMinute:
                    guid = GlobalSettings.RestsMinuteTablesGuid;
                    tableName = "FRC_RESTS_MIN_FINAL_VIEW";
                    descriptionTableName = "портфелей (минута)";
                    break;
                default:
                    throw new System.ComponentModel.InvalidEnumArgumentException("Необработанный тип таблицы портфелей! Обратитесь к разработчикам.");
            }
            // Replaces the designer caption each time the dialog is used.
            Text = "Создание таблицы портфелей";
            if (ShowNewDialog() == DialogResult.OK)
            {
                // The guid chosen in the switch selects the tree node under which the new table
                // node is added.
                SystemStateNode node = GlobalSettings.StateTree.FindByGuid(guid);
                // Every branch below either replaces this empty array or throws, so CreateTable
                // always gets a filled column list.
                Column[] columns = new Column[0];
                if (restsTableType == RestsType.IntermDay || restsTableType == RestsType.IntermHour)
                {
                    // Intermediate views: 20 columns, led by RESTID, which CreateSql filters on
                    // for a single participant.
                    columns = new[]
                                  {
                                      new Column("RESTID", "RESTID", StrType, false, false),
                                      new Column("SECCODE", "SECCODE", StrType, false, false),
                                      new Column("QUANTITY", "QUANTITY", IntType, false, false),
                                      new Column("BUYQTYPERIOD", "BUYQTYPERIOD", IntType, false, false),
                                      new Column("BUYQTYALL", "BUYQTYALL", IntType, false, false),
                                      new Column("SELLQTYPERIOD", "SELLQTYPERIOD", IntType, false, false),
                                      new Column("SELLQTYALL", "SELLQTYALL", IntType, false, false),
                                      new Column("BUYSUMPERIOD", "BUYSUMPERIOD", IntType, false, false),
                                      new Column("BUYSUMALL", "BUYSUMALL", IntType, false, false),
                                      new Column("SELLSUMPERIOD", "SELLSUMPERIOD", IntType, false, false),
                                      new Column("SELLSUMALL", "SELLSUMALL", IntType, false, false),
                                      new Column("BUYNUMPERIOD", "BUYNUMPERIOD", IntType, false, false),
                                      new Column("BUYNUMALL", "BUYNUMALL", IntType, false, false),
                                      new Column("SELLNUMPERIOD", "SELLNUMPERIOD", IntType, false, false),
                                      new Column("SELLNUMALL", "SELLNUMALL", IntType, false, false),
                                      new Column("SECBOARD", "SECBOARD", StrType, false, false),
                                      new Column("FirmCode", "FirmID", StrType, false, false),
                                      new Column("TrdAccID", "TrdAccID", StrType, false, false),
                                      new Column("EVDATE", "EVDATE", IntType, false, true),
                                      new Column("EVTIME", "EVTIME", IntType, false, false)
                                  };
                }
                else if (restsTableType == RestsType.FinalDay || restsTableType == RestsType.FinalHour ||
                         restsTableType == RestsType.FinalMinute)
                {
                    // Final views: 22 columns, led by CLGROUPID, which CreateSql filters on for
                    // client groups, with GROUPSIZE and USERIDS added at the end.
                    columns = new[]
                                  {
                                      new Column("CLGROUPID", "CLGROUPID", StrType, false, false),
                                      new Column("SECCODE", "SECCODE", StrType, false, false),
                                      new Column("QUANTITY", "QUANTITY", IntType, false, false),
                                      new Column("BUYQTYPERIOD", "BUYQTYPERIOD", IntType, false, false),
                                      new Column("BUYQTYALL", "BUYQTYALL", IntType, false, false),
                                      new Column("SELLQTYPERIOD", "SELLQTYPERIOD", IntType, false, false),
                                      new Column("SELLQTYALL", "SELLQTYALL", IntType, false, false),
                                      new Column("BUYSUMPERIOD", "BUYSUMPERIOD", IntType, false, false),
                                      new Column("BUYSUMALL", "BUYSUMALL", IntType, false, false),
                                      new Column("SELLSUMPERIOD", "SELLSUMPERIOD", IntType, false, false),
                                      new Column("SELLSUMALL", "SELLSUMALL", IntType, false, false),
                                      new Column("BUYNUMPERIOD", "BUYNUMPERIOD", IntType, false, false),
                                      new Column("BUYNUMALL", "BUYNUMALL", IntType, false, false),
                                      new Column("SELLNUMPERIOD", "SELLNUMPERIOD", IntType, false, false),
                                      new Column("SELLNUMALL", "SELLNUMALL", IntType, false, false),
                                      new Column("SECBOARD", "SECBOARD", StrType, false, false),
                                      new Column("FirmCode", "FirmID", StrType, false, false),
                                      new Column("TrdAccID", "TrdAccID", StrType, false, false),
                                      new Column("EVDATE", "EVDATE", IntType, false, true),
                                      new Column("EVTIME", "EVTIME", IntType, false, false),
                                      new Column("GROUPSIZE", "GROUPSIZE", IntType, false, false),
                                      new Column("USERIDS", "USERIDS", StrType, false, false)
                                  };
                }
                else
                {
                    throw new System.ComponentModel.InvalidEnumArgumentException("Необработанный тип таблицы портфелей. Обратитесь к разработчикам.");
                }

                // Each filter column is qualified with the view name, e.g.
                // FRC_RESTS_DAY_VIEW.EVDATE, matching the qualified select list.
                CreateTable(node, descriptionTableName, columns, tableName, tableName + ".SecBoard", tableName + ".FirmID", tableName + ".TrdAccID",
                                tableName + ".SECCODE", tableName + ".EVDATE");
                // Only the selection that matches the mode is copied back to the global settings,
                // so the next ShowNewDialog starts from it; other settings edited in the dialog
                // stay local.
                if (_currentVarsRestsFinalPanel.CurrentSettings.IsRestsFinal)
                {
                    GlobalSettings.CurrentSettings.CurrentParticipantsGroups =
                        _currentVarsRestsFinalPanel.CurrentSettings.CurrentParticipantsGroups;
                }
                else
                {
                    GlobalSettings.CurrentSettings.CurrentParticipant =
                        _currentVarsRestsFinalPanel.CurrentSettings.CurrentParticipant;
                }
            }
        }
    }
}
