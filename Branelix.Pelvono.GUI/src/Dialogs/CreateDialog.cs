/*
 * Runs a modal dialog that collects a date mode (today, a history range, or an open-ended online
 * range) plus participant, security and board filters, then turns them into a SQL select over an
 * orders, trades or signals view and adds a new table node and view to the application. Each
 * public Create*Table method sets the title and shows the dialog through ShowNewDialog, which
 * first loads the global settings into the panel's own CurrentSettings. On OK it picks a column
 * set by market DirName and calls CreateTable, which builds the select list, the title and a
 * TableParams whose SQL comes from CreateSql. CreateSql reads the panel's settings and the radio
 * and check boxes, chaining every non-empty condition with "and" through AddWhere.
 * CreateButton_Click runs before the dialog closes and can copy the chosen settings back into the
 * global settings.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Pelvono.GUI.SystemStateTree.Params.WhereTable;
using Branelix.Tools.Components.TableControl;
using Branelix.Pelvono.GUI.Container;
using Branelix.Auxiliary;

namespace Branelix.Pelvono.GUI.Dialogs
{
    /// <summary>
    /// Summary description for CreateDialog.
    /// </summary>

    public class CreateDialog : Form
    {
        private Panel _panel1;
        /// <summary>
        /// Owns the CurrentSettings that CreateSql and CreateTable read, and the two date pickers
        /// that SetChange enables or disables.
        /// </summary>
        private CurrentVarsPanel _currentVarsPanel;
        private Panel _panel2;
        /// <summary>
        /// Starts checked, so a fresh dialog is in history mode; it shares _panel2 with
        /// _todayRadioButton, so the two toggle each other.
        /// </summary>
        private RadioButton _historyRadioButton;
        private RadioButton _todayRadioButton;
        /// <summary>
        /// Forced off and hidden by CreateOrdersTable and CreateTradesTable; only
        /// CreateSignalsTable leaves it usable, and it decides both the open upper bound in
        /// CreateSql and the refresh time in CreateTable.
        /// </summary>
        private CheckBox _onlineCheckBox;

        /// <summary>
        /// Type names handed to each Column in the column arrays below, one constant per .NET type
        /// a column carries.
        /// </summary>
        private const string StrType = "System.String";
        private const string DoubleType = "System.Double";
        private const string CharType = "System.Char";
        private const string IntType = "System.Int32";
        private const string BigIntType = "System.Int64";

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container _components = null;

        /// <summary>
        /// Sets up the controls, then gives the panel a settings object of its own.
        /// </summary>
        public CreateDialog()
        {
            InitializeComponent();
            // The panel edits this object rather than GlobalSettings.CurrentSettings;
            // ShowNewDialog and CreateButton_Click move values between the two with CopyTo.
            _currentVarsPanel.CurrentSettings = new CurrentSettings();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not when the call comes
            // from the finalizer.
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
        /// Public fields; each button ends the modal ShowDialog through the DialogResult set in
        /// InitializeComponent, Cancel for this one and OK for CreateButton.
        /// </summary>
        public Button CancelButton;
        public Button CreateButton;
        /// <summary>
        /// When checked, CreateButton_Click pushes the dialog's settings into the global settings
        /// so they outlive this one table.
        /// </summary>
        private CheckBox _saveCheckBox;

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateDialog));
            this._panel1 = new System.Windows.Forms.Panel();
            this.CancelButton = new System.Windows.Forms.Button();
            this.CreateButton = new System.Windows.Forms.Button();
            this._saveCheckBox = new System.Windows.Forms.CheckBox();
            this._currentVarsPanel = new CurrentVarsPanel();
            this._panel2 = new System.Windows.Forms.Panel();
            this._historyRadioButton = new System.Windows.Forms.RadioButton();
            this._todayRadioButton = new System.Windows.Forms.RadioButton();
            this._onlineCheckBox = new System.Windows.Forms.CheckBox();
            this._panel1.SuspendLayout();
            this._panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // _panel1
            // 
            this._panel1.Controls.Add(this.CancelButton);
            this._panel1.Controls.Add(this.CreateButton);
            this._panel1.Controls.Add(this._saveCheckBox);
            this._panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._panel1.Location = new System.Drawing.Point(0, 283);
            this._panel1.Name = "_panel1";
            this._panel1.Size = new System.Drawing.Size(272, 80);
            this._panel1.TabIndex = 0;
            // 
            // CancelButton
            // 
            this.CancelButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelButton.Location = new System.Drawing.Point(160, 40);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(75, 23);
            this.CancelButton.TabIndex = 1;
            this.CancelButton.Text = "Отмена";
            // 
            // CreateButton
            // 
            this.CreateButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.CreateButton.Location = new System.Drawing.Point(40, 40);
            this.CreateButton.Name = "CreateButton";
            this.CreateButton.Size = new System.Drawing.Size(75, 23);
            this.CreateButton.TabIndex = 0;
            this.CreateButton.Text = "Создать";
            this.CreateButton.Click += new System.EventHandler(this.CreateButton_Click);
            // 
            // _saveCheckBox
            // 
            this._saveCheckBox.Location = new System.Drawing.Point(40, 8);
            this._saveCheckBox.Name = "_saveCheckBox";
            this._saveCheckBox.Size = new System.Drawing.Size(184, 24);
            this._saveCheckBox.TabIndex = 0;
            this._saveCheckBox.Text = "Сделать настройки текущими";
            // 
            // _currentVarsPanel
            // 
            this._currentVarsPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this._currentVarsPanel.Location = new System.Drawing.Point(0, 88);
            this._currentVarsPanel.Name = "_currentVarsPanel";
            this._currentVarsPanel.Size = new System.Drawing.Size(272, 184);
            this._currentVarsPanel.TabIndex = 1;
            this._currentVarsPanel.Load += new System.EventHandler(this.currentVarsPanel_Load);
            // 
            // _panel2
            // 
            this._panel2.Controls.Add(this._historyRadioButton);
            this._panel2.Controls.Add(this._todayRadioButton);
            this._panel2.Controls.Add(this._onlineCheckBox);
            this._panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this._panel2.Location = new System.Drawing.Point(0, 0);
            this._panel2.Name = "_panel2";
            this._panel2.Size = new System.Drawing.Size(272, 88);
            this._panel2.TabIndex = 2;
            // 
            // _historyRadioButton
            // 
            this._historyRadioButton.Checked = true;
            this._historyRadioButton.Location = new System.Drawing.Point(40, 56);
            this._historyRadioButton.Name = "_historyRadioButton";
            this._historyRadioButton.Size = new System.Drawing.Size(104, 24);
            this._historyRadioButton.TabIndex = 11;
            this._historyRadioButton.TabStop = true;
            this._historyRadioButton.Text = "История";
            // 
            // _todayRadioButton
            // 
            this._todayRadioButton.Location = new System.Drawing.Point(40, 32);
            this._todayRadioButton.Name = "_todayRadioButton";
            this._todayRadioButton.Size = new System.Drawing.Size(104, 24);
            this._todayRadioButton.TabIndex = 10;
            this._todayRadioButton.Text = "Сегодня";
            this._todayRadioButton.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // _onlineCheckBox
            // 
            this._onlineCheckBox.Location = new System.Drawing.Point(40, 8);
            this._onlineCheckBox.Name = "_onlineCheckBox";
            this._onlineCheckBox.Size = new System.Drawing.Size(104, 24);
            this._onlineCheckBox.TabIndex = 9;
            this._onlineCheckBox.Text = "Online";
            this._onlineCheckBox.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // CreateDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(272, 363);
            this.Controls.Add(this._panel1);
            this.Controls.Add(this._currentVarsPanel);
            this.Controls.Add(this._panel2);
            this.Icon = Branelix.Auxiliary.FormUtils.DefaultFormIcon;
            this.MinimumSize = new System.Drawing.Size(280, 390);
            this.Name = "CreateDialog";
            this.ShowInTaskbar = false;
            this.Text = "CreateDialog";
            this._panel1.ResumeLayout(false);
            this._panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Enables the date pickers to match the mode: today turns both off, history with online
        /// turns on only From, and plain history turns on both. This mirrors which dates CreateSql
        /// actually uses, so a picker is never live for a value the query ignores.
        /// </summary>
        private void SetChange()
        {
            // В режиме Сегодня выбор дат времени не активен - т.к. задаются в SQL-запросе.
            if (_todayRadioButton.Checked)
            {
                _currentVarsPanel.DateTimePickerCurTimeIntervalFrom.Enabled = false;
                _currentVarsPanel.DateTimePickerCurTimeIntervalTo.Enabled = false;
            } else
            {
                // В данный момент, при создании таблицы, выбор даты действует только в режиме истории.
                _currentVarsPanel.DateTimePickerCurTimeIntervalFrom.Enabled = true;
                // Online leaves the range open at the top, which is why CreateSql adds no upper
                // bound in this case.
                if (_onlineCheckBox.Checked)
                {
                    _currentVarsPanel.DateTimePickerCurTimeIntervalTo.Enabled = false;
                }
                else
                {
                    _currentVarsPanel.DateTimePickerCurTimeIntervalTo.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Shared handler for the today radio button and the online check box; because the history
        /// button toggles today's state, switching to history also lands here.
        /// </summary>
        private void CheckedChanged(object sender, EventArgs e)
        {
            SetChange();
        }

        /// <summary>
        /// Runs on the Create click, before the OK result closes the dialog. Settings are copied
        /// only when the save box is checked and the main user interface exists; RefreshPanel then
        /// redraws it with the new values. Without the box, the choices shape only the table about
        /// to be created.
        /// </summary>
        private void CreateButton_Click(object sender, EventArgs e)
        {
            if (_saveCheckBox.Checked)
            {
                if (GlobalSettings.MUserInterface != null)
                {
                    _currentVarsPanel.CurrentSettings.CopyTo(GlobalSettings.CurrentSettings);
                    GlobalSettings.MUserInterface.RefreshPanel();
                }
            }
        }

        /// <summary>
        /// Loads the current global settings into the panel, refreshes its controls, and shows the
        /// form modally, returning OK or Cancel from the two buttons.
        /// </summary>
        private DialogResult ShowNewDialog()
        {
            // Пользователю необходимо выдавать настройки, которые действительно есть.
            GlobalSettings.CurrentSettings.CopyTo(_currentVarsPanel.CurrentSettings);
            // Needed after CopyTo so the controls show the copied values instead of whatever the
            // panel held before.
            _currentVarsPanel.RefreshPanel();
            return ShowDialog();
        }

        /// <summary>
        /// Doubles each single quote so the value stays one SQL string literal: A'B becomes A''B.
        /// Null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns one filter setting into a condition. All yields an empty string, which AddWhere
        /// skips. A group yields groupIdName=id with the id unquoted; otherwise idName='id' with
        /// the id escaped, for example FRC_ORDERSView.FirmCode='F1'.
        /// </summary>
        private string SettingsToString(string idName, string groupIdName, bool isGroup, bool all, string id)
        {
            if (all)
                return "";
            else
                if (isGroup)
                    return groupIdName + "=" + id;
                else
                    return idName + "='" + EscapeSql(id) + "'";
        }

        /// <summary>
        /// Appends a condition to where with the given operator between them. An empty addString
        /// changes nothing; the first non-empty one becomes where itself. Tracing "" then "a=1"
        /// then "b=2" with "and" gives "a=1 and b=2". Both strings must be non-null, since Equals
        /// is called on them.
        /// </summary>
        private void AddWhere(ref string where, string addString, string Operator)
        {
            if (addString.Equals(""))
                return;
            if (where.Equals(""))
                where = addString;
            else
                where = where + " " + Operator + " " + addString;
        }

        /// <summary>
        /// Every caller in this class uses this overload, so all conditions in the query are joined
        /// by "and".
        /// </summary>
        private void AddWhere(ref string where, string addString)
        {
            AddWhere(ref where, addString, "and");
        }

        /// <summary>
        /// Converts the date with DateFormat.DateToInt and writes name, operator and number with no
        /// spaces, such as FRC_ORDERSView.EVDATE&gt;=N, so the date column is compared as an
        /// integer.
        /// </summary>
        private string DateTimeToString(DateTime t, string dateName, string Operator)
        {
            int intDate = DateTimeFormat.DateToInt(t); 
            return
                dateName +
                Operator +
                intDate;
        }

        /// <summary>
        /// Builds an IN list over the trimmed board column from each entry, trimmed and escaped:
        /// {"A ", "B"} gives Trim(X) in ('A', 'B'). An empty array gives an empty string, so no
        /// board condition is added.
        /// </summary>
        private string BoardToString(string fullBoardName, string[] currentBoards)
        {
            if (currentBoards.Length != 0)
            {
                string boards = "'" + EscapeSql(currentBoards[0].Trim()) + "'";
                for (int j = 1; j < currentBoards.Length; j++)
                    boards = boards + ", '" + EscapeSql(currentBoards[j].Trim()) + "'";
                return "Trim(" + fullBoardName + ") in (" + boards + ")";
            }
            else
                return "";
        }

        /// <summary>
        /// Builds the full query from the panel settings and the mode controls. Group filters add a
        /// lookup table to FROM as a comma join and put the join condition into WHERE first; the
        /// date range, participant, security and board conditions follow. With history mode, no
        /// online, all participants, security S1 not a group and all boards, the result is select
        /// ... from V Where V.EVDATE&gt;=F and V.EVDATE&lt;=T and V.SECCODE='S1'.
        /// </summary>
        private string CreateSql(string selectedRows, string mainTable, string fullBoardName, string fullPartFirmName, string fullPartTrAccName, string fullSecName, string fullDateName)
        {
            string where = "";
            string sql = "select " + selectedRows + " from " + mainTable;
            CurrentSettings cs = _currentVarsPanel.CurrentSettings;
            // The participant join is made only for a group of firms or trading accounts; the
            // switch further down filters only those two types too, so any other participant type
            // adds no participant condition.
            if (!cs.CurrentParticipantAll)
            {
                if (cs.CurrentParticipantIsGroup && (cs.CurrentParticipantType == (int)ParticipantType.Firm || cs.CurrentParticipantType == (int)ParticipantType.TrAccount))
                {
                    // A comma join with the PARTID match added to WHERE acts as an inner join, and
                    // it must come before SettingsToString refers to
                    // FRC_PART_PARTGROUP.PARTGROUPID.
                    sql = sql + ", FRC_PART_PARTGROUP";
                    switch (cs.CurrentParticipantType)
                    {
                        case (int)ParticipantType.Firm:
                            AddWhere(ref where, "Trim(FRC_PART_PARTGROUP.PARTID)=Trim(" + fullPartFirmName + ")");
                            break;
                        case (int)ParticipantType.TrAccount:
                            AddWhere(ref where, "Trim(FRC_PART_PARTGROUP.PARTID)=Trim(" + fullPartTrAccName + ")");
                            break;
                    }
                }
            }
            if (!cs.CurrentSecurityAll)
            {
                if (cs.CurrentSecurityIsGroup)
                {
                    // Same pattern for security groups; SettingsToString later refers to
                    // FRC_SEC_SECGROUP.SECGROUPID, which needs this table in FROM.
                    sql = sql + ", FRC_SEC_SECGROUP";
                    AddWhere(ref where, "Trim(FRC_SEC_SECGROUP.SecCode)=Trim(" + fullSecName + ")");
                }
            }

            if (_todayRadioButton.Checked)
            {
                // The server works out today's date as day + month*100 + year*10000, so the 5th of
                // March gives year*10000 + 305; the date pickers play no part here.
                AddWhere(ref where, fullDateName + "=EXTRACT (day from current_date)+EXTRACT (month from current_date)*100+EXTRACT (year from current_date)*10000");
            }
            else
            {
                AddWhere(ref where, DateTimeToString(cs.CurrentTimeIntervalFrom, fullDateName, ">="));
                // Online leaves out the upper bound, so rows for later days keep matching as the
                // table refreshes.
                if (!_onlineCheckBox.Checked)
                {
                    AddWhere(ref where, DateTimeToString(cs.CurrentTimeIntervalTo, fullDateName, "<="));
                }
            }
            // Only Firm and TrAccount select a participant column; for any other type no
            // participant condition is added.
            switch (cs.CurrentParticipantType)
            {
                case (int)ParticipantType.Firm:
                    AddWhere(ref where, SettingsToString(fullPartFirmName, "FRC_PART_PARTGROUP.PARTGROUPID",
                        cs.CurrentParticipantIsGroup, cs.CurrentParticipantAll, cs.CurrentParticipantId));
                    break;
                case (int)ParticipantType.TrAccount:
                    AddWhere(ref where, SettingsToString(fullPartTrAccName, "FRC_PART_PARTGROUP.PARTGROUPID",
                        cs.CurrentParticipantIsGroup, cs.CurrentParticipantAll, cs.CurrentParticipantId));
                    break;
            }
            // Always called; when CurrentSecurityAll is set SettingsToString returns an empty
            // string and nothing is added.
            AddWhere(ref where, SettingsToString(fullSecName, "FRC_SEC_SECGROUP.SECGROUPID",
                cs.CurrentSecurityIsGroup, cs.CurrentSecurityAll, cs.CurrentSecurityId));
            if (!cs.CurrentBoardsAll)
                AddWhere(ref where, BoardToString(fullBoardName, cs.CurrentBoards));

            // With no conditions at all, the query selects every row of the view.
            if (!where.Equals(""))
                sql = sql + " Where " + where;

            return sql;
        }

        /// <summary>
        /// Builds a new table node from the current dialog state and shows it. The column array
        /// sets both the select list and the table's column description, and the remaining names
        /// tell CreateSql which view and columns to filter on. The node is added under parentNode
        /// and a view for it is opened in the main container.
        /// </summary>
        private void CreateTable(SystemStateNode parentNode, string tableName, Column[] column, string mainTable, string fullBoardName, string fullPartFirmName, string fullPartTrAccName, string fullSecName, string fullDateName)
        {
            // The array must not be empty, since column[0] is read without a check. A plain column
            // is qualified with the view, as the rests dialog does, because a group filter adds a
            // second table to FROM (FRC_SEC_SECGROUP has a SecCode too); an expression such as
            // ORDERTIME + 1e-6*... goes into the select list unchanged, the connector naming its
            // result by its text.
            Func<Column, string> qualified = c => (c.SysName.Contains("(") ? "" : mainTable + ".") + c.SysName;
            // Columns are joined in array order, so the SQL result columns line up with
            // ep.TableDescription.DataColumns below.
            string selectedRows = qualified(column[0]);
            for (int i = 1; i < column.Length; i++)
                selectedRows = selectedRows + ", " + qualified(column[i]);
            // The title names the table and its range, for example "Таблица заявок на сегодня";
            // dates use ToShortDateString and so follow the current culture.
            string tname = "Таблица " + tableName;
            if (_todayRadioButton.Checked)
            {
                tname += " на сегодня";
            }
            else
            {
                if (_onlineCheckBox.Checked)
                {
                    tname = tname + " с " + _currentVarsPanel.CurrentSettings.CurrentTimeIntervalFrom.ToShortDateString();
                }
                else
                {
                    tname = tname + " с " + _currentVarsPanel.CurrentSettings.CurrentTimeIntervalFrom.ToShortDateString() + " по " + _currentVarsPanel.CurrentSettings.CurrentTimeIntervalTo.ToShortDateString();
                }
            }
            // The viewer type depends on the table name: "сигналов" gets TableView, every other
            // table TableView2.
            SystemStateNode child =
                new SystemStateNode(tname,
                "Branelix.Pelvono.GUI.SystemStateTree.UpdatableTableData",
                "Branelix.Pelvono.GUI.Container.Viewers.TableView" + (tableName.Equals("сигналов")?"":"2"));
            child.ImageIndex = 13;
            // Only an online table refreshes on its own; for the others a RefreshTime of 0 is set.
            // Because orders and trades force the online box off, only a signals table can get a
            // refresh time.
            if (_onlineCheckBox.Checked)
                child.RefreshTime = GlobalSettings.DefaultTableRefreshTime;
            else
                child.RefreshTime = 0;
            // Bundles what the data source needs: the form and target ids, the column description
            // and the SQL text.
            TableParams ep =
                new TableParams();
            ep.FormId = GlobalSettings.UniversalFormId;
            ep.TargetId = "0";
            ep.TableDescription.DataColumns = column;
            ep.SqlAll = CreateSql(selectedRows, mainTable, fullBoardName, fullPartFirmName, fullPartTrAccName, fullSecName, fullDateName);
            child.EtalonParams = ep;

            // The node goes into the state tree before the view is opened for it.
            parentNode.AddNode(child);
            // Type.GetType with a name that has no assembly part looks only in the calling
            // assembly and the core library.
            GlobalSettings.MUserInterface.MainContainer.AddView(Type.GetType(child.ViewerTypeFullName), child.Name, child);
        }

        /// <summary>
        /// Hides and clears the online option, so orders support only today or a closed history
        /// range. Unchecking raises CheckedChanged if the box was checked, and SetChange updates
        /// the pickers. On OK the new node goes under the orders-tables node; the column set and
        /// the participant column names depend on the market, and a market not listed below creates
        /// no table.
        /// </summary>
        public void CreateOrdersTable()
        {
            this.Text = "Создание таблицы заявок";
            _onlineCheckBox.Checked = false;
            _onlineCheckBox.Visible = false;
            if (ShowNewDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Parent node of every orders table, looked up by its fixed GUID.
                SystemStateNode node = GlobalSettings.StateTree.FindByGuid(GlobalSettings.OrdersTablesGuid);
                // These four markets share one layout, filtering participants by FirmCode and
                // TrdAccCode.
                if (GlobalSettings.Market.DirName.Equals("EQ") ||
                    GlobalSettings.Market.DirName.Equals("INS") ||
                    GlobalSettings.Market.DirName.Equals("C4TBR") ||
                    GlobalSettings.Market.DirName.Equals("C4TPROD"))
                {
                    // The ORDERTIME entry adds the microseconds to the time in SQL, with coalesce
                    // turning a null MICROSECONDS into 0.
                    Column[] column = { 
                                          new Column("EVDATE",        "EVDATE",                                     IntType,     false,  true),
                                          new Column("ID",            "ID",                                         BigIntType,  false,  false),
                                          new Column("ORDERNO",       "ORDERNO",                                    BigIntType,  false,  false),
                                          new Column("ORDERTIME",     "ORDERTIME + 1e-6*coalesce(MICROSECONDS,0)",  StrType,     false,  true),
                                          new Column("STATUS",        "STATUS",                                     CharType,    false,  false),
                                          new Column("NEGDEAL",       "NEGDEAL",                                    CharType,    false,  false),
                                          new Column("MKTLIMIT",      "MKTLIMIT",                                   CharType,    false,  false),
                                          new Column("BUYSELL",       "BUYSELL",                                    CharType,    false,  false),
                                          new Column("SPLITFLAG",     "SPLITFLAG",                                  CharType,    false,  false),
                                          new Column("IMMCANCEL",     "IMMCANCEL",                                  CharType,    false,  false),
                                          new Column("UserCode",      "UserCode",                                   StrType,     false,  false),
                                          new Column("FirmCode",      "FirmCode",                                   StrType,     false,  false),
                                          new Column("CPFirmCode",    "CPFirmCode",                                 StrType,     false,  false),
                                          new Column("TrdAccCode",    "TrdAccCode",                                 StrType,     false,  false),
                                          new Column("SECBOARD",      "SECBOARD",                                   StrType,     false,  false),
                                          new Column("SECCODE",       "SECCODE",                                    StrType,     false,  false),
                                          new Column("PRICE",         "PRICE",                                      DoubleType,  false,  false),
                                          new Column("QUANTITY",      "QUANTITY",                                   IntType,     false,  false),
                                          new Column("BALANCE",       "BALANCE",                                    IntType,     false,  false),
                                          new Column("VALUE",         "VALUE",                                      DoubleType,  false,  false),
                                          new Column("YIELD",         "YIELD",                                      DoubleType,  false,  false),
                                          new Column("PERIOD",        "PERIOD",                                     CharType,    false,  false),
                                          new Column("CLIENTCODE",    "CLIENTCODE",                                 StrType,     false,  false),
                                          new Column("PRIMARYDIST",   "PRIMARYDIST",                                CharType,    false,  false),
                                          new Column("WITHDRAWTIME",  "WITHDRAWTIME",                               IntType,     false,  false), 
                                          new Column("SPECIALCODE",   "EQPART",                                     StrType,     false,  false)
                                      };
                    // The board, firm, account, security and date names are passed qualified with
                    // the view, so CreateSql's conditions stay unambiguous once a group table
                    // joins the FROM list.
                    CreateTable(node, "заявок", column, "FRC_ORDERSView", "FRC_ORDERSView.SecBoard", "FRC_ORDERSView.FirmCode", "FRC_ORDERSView.TrdAccCode", "FRC_ORDERSView.SECCODE", "FRC_ORDERSView.EVDATE");
                }
                else if (GlobalSettings.Market.DirName.Equals("CUR"))
                {
                    // CUR uses ID-style columns, such as FirmID and TrdAccID, and adds HIDDEN,
                    // ENTRYTYPE and BROKERREF.
                    Column[] column = { 
                                          new Column("EVDATE",        "EVDATE",                                     IntType,     false,  true),
                                          new Column("ID",            "ID",                                         BigIntType,  false,  false),
                                          new Column("ORDERNO",       "ORDERNO",                                    BigIntType,  false,  false),
                                          new Column("ORDERTIME",     "ORDERTIME + 1e-6*coalesce(MICROSECONDS,0)",  StrType,     false,  true),
                                          new Column("STATUS",        "STATUS",                                     CharType,    false,  false),
                                          new Column("NEGDEAL",       "NEGDEAL",                                    CharType,    false,  false),
                                          new Column("MKTLIMIT",      "MKTLIMIT",                                   CharType,    false,  false),
                                          new Column("BUYSELL",       "BUYSELL",                                    CharType,    false,  false),
                                          new Column("SPLITFLAG",     "SPLITFLAG",                                  CharType,    false,  false),
                                          new Column("IMMCANCEL",     "IMMCANCEL",                                  CharType,    false,  false),
                                          new Column("BROKERREF",     "BROKERREF",                                  StrType,     false,  false),
                                          new Column("UserID",        "UserID",                                     StrType,     false,  false),
                                          new Column("FirmCode",      "FirmID",                                     StrType,     false,  false),
                                          new Column("CPFirmID",      "CPFirmID",                                   StrType,     false,  false),
                                          new Column("TrdAccID",      "TrdAccID",                                   StrType,     false,  false),
                                          new Column("SECBOARD",      "SECBOARD",                                   StrType,     false,  false),
                                          new Column("SECCODE",       "SECCODE",                                    StrType,     false,  false),
                                          new Column("PRICE",         "PRICE",                                      DoubleType,  false,  false),
                                          new Column("QUANTITY",      "QUANTITY",                                   IntType,     false,  false),
                                          new Column("HIDDEN",        "HIDDEN",                                     IntType,     false,  false),
                                          new Column("BALANCE",       "BALANCE",                                    IntType,     false,  false),
                                          new Column("VALUE",         "VALUE",                                      DoubleType,  false,  false),
                                          new Column("ENTRYTYPE",     "ENTRYTYPE",                                  CharType,    false,  false),
                                          new Column("PERIOD",        "PERIOD",                                     CharType,    false,  false),
                                          new Column("WITHDRAWTIME",  "WITHDRAWTIME",                               IntType,     false,  false),
                                          new Column("Участник",      "SPECIALCODE",                                StrType,     false,  false)
                                      };
                    // For CUR the participant filters use FirmID and TrdAccID rather than the code
                    // columns.
                    CreateTable(node, "заявок", column, "FRC_ORDERSView", "FRC_ORDERSView.SecBoard", "FRC_ORDERSView.FirmID", "FRC_ORDERSView.TrdAccID", "FRC_ORDERSView.SECCODE", "FRC_ORDERSView.EVDATE");
                }
                else if (GlobalSettings.Market.DirName.Equals("FO"))
                {
                    // FO has the shortest orders layout: no status or flag columns.
                    Column[] column = { 
                                          new Column("EVDATE",        "EVDATE",                                     IntType,     false,  true),
                                          new Column("ID",            "ID",                                         BigIntType,  false,  false),
                                          new Column("ORDERNO",       "ORDERNO",                                    BigIntType,  false,  false),
                                          new Column("ORDERTIME",     "ORDERTIME + 1e-6*coalesce(MICROSECONDS,0)",  StrType,     false,  true),
                                          new Column("BUYSELL",       "BUYSELL",                                    CharType,    false,  false),
                                          new Column("UserID",        "UserID",                                     StrType,     false,  false),
                                          new Column("FirmCode",      "FirmID",                                     StrType,     false,  false),
                                          new Column("SECBOARD",      "SECBOARD",                                   StrType,     false,  false),
                                          new Column("SECCODE",       "SECCODE",                                    StrType,     false,  false),
                                          new Column("PRICE",         "PRICE",                                      DoubleType,  false,  false),
                                          new Column("QUANTITY",      "QUANTITY",                                   IntType,     false,  false),
                                          new Column("Участник",      "SPECIALCODE",                                StrType,     false,  false)
                                      };
                    // Passes the same filter column names as CUR.
                    CreateTable(node, "заявок", column, "FRC_ORDERSView", "FRC_ORDERSView.SecBoard", "FRC_ORDERSView.FirmID", "FRC_ORDERSView.TrdAccID", "FRC_ORDERSView.SECCODE", "FRC_ORDERSView.EVDATE");
                }
            }
        }

        /// <summary>
        /// Same flow as CreateOrdersTable, over FRC_TRADESView and under the trades-tables node:
        /// online hidden and off, one column set per market, nothing created for other markets.
        /// </summary>
        public void CreateTradesTable()
        {
            this.Text = "Создание таблицы сделок";
            _onlineCheckBox.Checked = false;
            _onlineCheckBox.Visible = false;
            if (ShowNewDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Parent node of every trades table, looked up by its fixed GUID.
                SystemStateNode node = GlobalSettings.StateTree.FindByGuid(GlobalSettings.TradesTablesGuid);
                if (GlobalSettings.Market.DirName.Equals("EQ") ||
                    GlobalSettings.Market.DirName.Equals("INS") ||
                    GlobalSettings.Market.DirName.Equals("C4TBR") ||
                    GlobalSettings.Market.DirName.Equals("C4TPROD"))
                {
                    // Besides the order layout this adds counterparty columns, the trade number,
                    // the accrued interest and the trade type.
                    Column[] column = { 
	                                      new Column("EVDATE",        "EVDATE",                                     IntType,     false,  true),
	                                      new Column("ID",            "ID",                                         BigIntType,  false,  false),
	                                      new Column("TRADENO",       "TRADENO",                                    BigIntType,  false,  false),
	                                      new Column("ORDERNO",       "ORDERNO",                                    BigIntType,  false,  false),
	                                      new Column("CPORDERNO",     "CPORDERNO",                                  BigIntType,  false,  false),
	                                      new Column("TRADETIME",     "TRADETIME+1E-6*coalesce(MICROSECONDS,0)",    StrType,     false,  true),
	                                      new Column("BUYSELL",       "BUYSELL",                                    CharType,    false,  false),
	                                      new Column("UserCode",      "UserCode",                                   StrType,     false,  false),
	                                      new Column("FirmCode",      "FirmCode",                                   StrType,     false,  false),
	                                      new Column("CPUserCode",    "CPUserCode",                                 StrType,     false,  false),
	                                      new Column("CPFirmCode",    "CPFirmCode",                                 StrType,     false,  false),
	                                      new Column("TrdAccCode",    "TrdAccCode",                                 StrType,     false,  false),
	                                      new Column("CPTrdAccCode",  "CPTrdAccCode",                               StrType,     false,  false),
	                                      new Column("SECBOARD",      "SECBOARD",                                   StrType,     false,  false),
	                                      new Column("SECCODE",       "SECCODE",                                    StrType,     false,  false),
	                                      new Column("PRICE",         "PRICE",                                      DoubleType,  false,  false),
	                                      new Column("QUANTITY",      "QUANTITY",                                   IntType,     false,  false),
	                                      new Column("VALUE",         "VALUE",                                      DoubleType,  false,  false),
	                                      new Column("ACCRUEDINT",    "ACCRUEDINT",                                 DoubleType,  false,  false),
                                          new Column("YIELD",         "YIELD",                                      DoubleType,  false,  false),
	                                      new Column("PERIOD",        "PERIOD",                                     CharType,    false,  false),
	                                      new Column("TRADETYPE",     "TRADETYPE",                                  CharType,    false,  false),
	                                      new Column("CLIENTCODE",    "CLIENTCODE",                                 StrType,     false,  false),
	                                      new Column("CPCLIENTCODE",  "CPCLIENTCODE",                               StrType,     false,  false),
	                                      new Column("SPECIALCODE",   "EQPART",                                     StrType,     false,  false),
	                                      new Column("CPSPECIALCODE", "CPEQPART",                                   StrType,     false,  false)
                                      };
                    // Filters on FirmCode and TrdAccCode, like the orders table for these markets.
                    CreateTable(node, "сделок", column, "FRC_TRADESView", "FRC_TRADESView.SecBoard", "FRC_TRADESView.FirmCode", "FRC_TRADESView.TrdAccCode", "FRC_TRADESView.SECCODE", "FRC_TRADESView.EVDATE");
                }
                else if (GlobalSettings.Market.DirName.Equals("CUR"))
                {

                    // CUR trades add counterparty broker references and SETTLEDATE.
                    Column[] column = { 
	                                      new Column("EVDATE",        "EVDATE",                                     IntType,     false,  true),
	                                      new Column("ID",            "ID",                                         BigIntType,  false,  false),
	                                      new Column("TRADENO",       "TRADENO",                                    BigIntType,  false,  false),
	                                      new Column("ORDERNO",       "ORDERNO",                                    BigIntType,  false,  false),
	                                      new Column("CPORDERNO",     "CPORDERNO",                                  BigIntType,  false,  false),
	                                      new Column("TRADETIME",     "TRADETIME + 1e-6*coalesce(MICROSECONDS,0)",  StrType,     false,  true),
	                                      new Column("BUYSELL",       "BUYSELL",                                    CharType,    false,  false),
	                                      new Column("BROKERREF",     "BROKERREF",                                  StrType,     false,  false),
	                                      new Column("CPBROKERREF",   "CPBROKERREF",                                StrType,     false,  false),
	                                      new Column("UserID",        "UserID",                                     StrType,     false,  false),
	                                      new Column("FirmID",        "FirmID",                                     StrType,     false,  false),
	                                      new Column("CPUserID",      "CPUserID",                                   StrType,     false,  false),
	                                      new Column("CPFirmID",      "CPFirmID",                                   StrType,     false,  false),
	                                      new Column("TrdAccID",      "TrdAccID",                                   StrType,     false,  false),
	                                      new Column("CPTrdAccID",    "CPTrdAccID",                                 StrType,     false,  false),
	                                      new Column("SECBOARD",      "SECBOARD",                                   StrType,     false,  false),
	                                      new Column("SECCODE",       "SECCODE",                                    StrType,     false,  false),
                                          new Column("PRICE",         "PRICE",                                      DoubleType,  false,  false),
	                                      new Column("QUANTITY",      "QUANTITY",                                   IntType,     false,  false),
	                                      new Column("VALUE",         "VALUE",                                      DoubleType,  false,  false),
	                                      new Column("SETTLEDATE",    "SETTLEDATE",                                 IntType,     false,  true), 
	                                      new Column("PERIOD",        "PERIOD",                                     CharType,    false,  false),
	                                      new Column("TRADETYPE",     "TRADETYPE",                                  CharType,    false,  false),
	                                      new Column("Участник",      "SPECIALCODE",                                StrType,     false,  false),
	                                      new Column("Участник контрагент", "CPSPECIALCODE",                        StrType,     false,  false)
                                      };
                    // The participant filters use the ID columns.
                    CreateTable(node, "сделок", column, "FRC_TRADESView", "FRC_TRADESView.SecBoard", "FRC_TRADESView.FirmID", "FRC_TRADESView.TrdAccID", "FRC_TRADESView.SECCODE", "FRC_TRADESView.EVDATE");
                }
                else if (GlobalSettings.Market.DirName.Equals("FO"))
                {

                    Column[] column = { 
	                                      new Column("EVDATE",        "EVDATE",                                     IntType,     false,  true),
	                                      new Column("ID",            "ID",                                         BigIntType,  false,  false),
	                                      new Column("TRADENO",       "TRADENO",                                    BigIntType,  false,  false),
	                                      new Column("ORDERNO",       "ORDERNO",                                    BigIntType,  false,  false),
	                                      new Column("CPORDERNO",     "CPORDERNO",                                  BigIntType,  false,  false),
	                                      new Column("TRADETIME",     "TRADETIME + 1e-6*coalesce(MICROSECONDS,0)",  StrType,     false,  true),
	                                      new Column("BUYSELL",       "BUYSELL",                                    CharType,    false,  false),
	                                      new Column("UserID",        "UserID",                                     StrType,     false,  false),
	                                      new Column("FirmID",        "FirmID",                                     StrType,     false,  false),
	                                      new Column("CPUserID",      "CPUserID",                                   StrType,     false,  false),
	                                      new Column("CPFirmID",      "CPFirmID",                                   StrType,     false,  false),
	                                      new Column("SECBOARD",      "SECBOARD",                                   StrType,     false,  false),
	                                      new Column("SECCODE",       "SECCODE",                                    StrType,     false,  false),
	                                      new Column("PRICE",         "PRICE",                                      DoubleType,  false,  false),
	                                      new Column("QUANTITY",      "QUANTITY",                                   IntType,     false,  false),
	                                      new Column("VALUE",         "VALUE",                                      DoubleType,  false,  false),
	                                      new Column("Участник",      "SPECIALCODE",                                StrType,     false,  false),
	                                      new Column("Участник контрагент", "CPSPECIALCODE",                        StrType,     false,  false)
                                      };
                    // Same view and filter column names as CUR.
                    CreateTable(node, "сделок", column, "FRC_TRADESView", "FRC_TRADESView.SecBoard", "FRC_TRADESView.FirmID", "FRC_TRADESView.TrdAccID", "FRC_TRADESView.SECCODE", "FRC_TRADESView.EVDATE");
                }
            }
        }

        /// <summary>
        /// Unlike orders and trades, the online option is neither cleared nor hidden here, so a
        /// signals table can be online and refresh itself. One column set is used for every market,
        /// and the name "сигналов" makes CreateTable pick TableView.
        /// </summary>
        public void CreateSignalsTable()
        {
            this.Text = "Создание таблицы сигналов";
            // Для таблицы сигналов не нужно - как бы то ни было это расчетная таблица.
            if (ShowNewDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Parent node of every signals table, looked up by its fixed GUID.
                SystemStateNode node = GlobalSettings.StateTree.FindByGuid(GlobalSettings.SignalsTablesGuid);
                Column[] column = { 
	                                  new Column("CUSTOMSIGNALS_ID",  "CUSTOMSIGNALS_ID",  IntType,   true,   false), 
		                              new Column("SignalType",        "SignalType",        StrType,   true,   false), 
		                              new Column("Критерий",          "CritName",          StrType,   false,  false), 
		                              new Column("Время",             "EvTime",            IntType,   false,  false), 
		                              new Column("Дата",              "EvDate",            IntType,   false,  false), 
		                              new Column("Порядок",           "EvNo",              IntType,   false,  false), 
		                              new Column("Событие",           "TransName",         StrType,   false,  false), 
		                              new Column("Номер",             "TsNo",              IntType,   false,  false), 
		                              new Column("Сообщение",         "Message",           StrType,   false,  false), 
		                              new Column("Инструмент",        "SecCode",           StrType,   false,  false), 
		                              new Column("Режим",             "SecBoard",          StrType,   false,  false), 
		                              new Column("Фирма",             "FirmCode",          StrType,   false,  false), 
		                              new Column("Участник",          "SpecialCode",       StrType,   false,  false)  }; 
                // Filters run on FRC_OfficialSignalsView, using its SecBoard, FirmCode,
                // TrdAccCode, SECCODE and EVDATE columns.
                CreateTable(node, "сигналов", column, "FRC_OfficialSignalsView", "FRC_OfficialSignalsView.SecBoard", "FRC_OfficialSignalsView.FirmCode", "FRC_OfficialSignalsView.TrdAccCode", "FRC_OfficialSignalsView.SECCODE", "FRC_OfficialSignalsView.EVDATE");
            }
        }

        /// <summary>
        /// Wired to the panel's Load event in InitializeComponent; it does nothing.
        /// </summary>
        private void currentVarsPanel_Load(object sender, System.EventArgs e)
        {

        }
    }
}
