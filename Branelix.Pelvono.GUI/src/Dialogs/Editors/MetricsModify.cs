/*
 * Edits one metric record in a dialog whose formula-checking base works with the current metric
 * through MObject. On Load it fills the category list from the database, then copies the metric's
 * fields into the controls, then hides the table selector for AVFM. GetAllMetrics, UniqueName and
 * Save are overrides the base calls. GetAllMetrics rejects a missing mask, result type or table,
 * then puts the edited metric into the full metric list. UniqueName checks the typed name against
 * existing names. Save writes the controls back to the metric, turning the textbox "\r\n" line
 * breaks into the stored "\n" form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;

using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Zalsazo.GUI;
using Branelix.Zalsazo.LogicalRepresentation;

namespace Branelix.Pelvono.GUI.Dialogs.Editors
{
    /// <summary>
    /// Диалоговое окно редактирования метрики.
    /// </summary>
    public class MetricsModify : CheckFormulaModify
    {
        /// <summary>
        /// Each group box holds one control docked to fill it. Hiding a group box, as the AVFM
        /// branch does with the table one, also hides its control.
        /// </summary>
        private GroupBox _groupBoxName;
        private TextBox _textBoxName;

        private GroupBox _groupBoxTable;
        private ComboBox _comboBoxTable;

        private GroupBox _groupBoxFilter;
        private TextBox _textBoxFilter;

        private GroupBox _groupBoxFormula;
        private TextBox _textBoxFormula;

        private GroupBox _groupBoxMType;
        private ComboBox _comboBoxMType;

        private GroupBox _groupBoxComment;
        private TextBox _textBoxComment;

        private GroupBox _groupBoxCategory;
        private ComboBox _comboBoxCategory;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container _components = null;

        /// <summary>
        /// Load skips Init when MObject is null, so a dialog built this way can open with empty
        /// fields.
        /// </summary>
        public MetricsModify()
        {
            InitializeComponent();
        }

        /// <param name="metric"></param>
        public MetricsModify(MetricData metric) : base(metric)
        {
            // The metric goes to the base constructor. Its values reach the controls only in the
            // Load handler, once the controls exist.
            InitializeComponent();
        }

        /// <summary>
        /// Categories are loaded before Init fills in the metric's own values, and product-specific
        /// hiding runs last so it applies to the filled form.
        /// </summary>
        private void MetricsModify_Load(object sender, EventArgs e)
        {
            // This base-class step runs before the category query and before Init fills any field.
            Initialize();
            InitCategory();
            if (MObject != null)
                Init();

            HideSomeUselessFunctionality();
        }

        private void HideSomeUselessFunctionality()
        {
            // For AVFM, MetricTableId returns 1 whatever the hidden combo box holds. Validation
            // and Save therefore still get a table.
            if (GlobalSettings.Product == ProductType.AVFM)
            {
                _groupBoxTable.Visible = false;
                HideSomeMenuItems();
            }
        }

        /// <summary>
        /// Lists each category once, sorted, from the current user's metrics and from official
        /// ones. The combo box stays editable, so a new category can still be typed in. An empty
        /// result leaves the list empty.
        /// </summary>
        private void InitCategory()
        {
            SqlBranch sql;
            DbResponse response;
            DataTable table;
            // The user id is joined into the SQL text. GROUP BY makes each category appear once,
            // and ORDER BY sorts them.
            sql = new SqlBranch("SELECT Category FROM FRC_METRICS where AuthorID="
                + GlobalSettings.UserId
                + " or is_official>0 group by Category order by Category", new string[] { "Category" }, new System.Type[] { typeof(string) });
            response = GlobalSettings.Sdbc.SendRequest(new XmlRequest(sql, GlobalSettings.UniversalFormId));
            table = response.Table;
            // Clearing first means a second load replaces the list instead of adding duplicates to
            // it.
            _comboBoxCategory.Items.Clear();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                _comboBoxCategory.Items.Add(table.Rows[i]["Category"]);
            }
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

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._groupBoxName = new System.Windows.Forms.GroupBox();
            this._textBoxName = new System.Windows.Forms.TextBox();
            this._groupBoxTable = new System.Windows.Forms.GroupBox();
            this._comboBoxTable = new System.Windows.Forms.ComboBox();
            this._groupBoxFilter = new System.Windows.Forms.GroupBox();
            this._textBoxFilter = new System.Windows.Forms.TextBox();
            this._groupBoxFormula = new System.Windows.Forms.GroupBox();
            this._textBoxFormula = new System.Windows.Forms.TextBox();
            this._groupBoxMType = new System.Windows.Forms.GroupBox();
            this._comboBoxMType = new System.Windows.Forms.ComboBox();
            this._groupBoxComment = new System.Windows.Forms.GroupBox();
            this._textBoxComment = new System.Windows.Forms.TextBox();
            this._groupBoxCategory = new System.Windows.Forms.GroupBox();
            this._comboBoxCategory = new System.Windows.Forms.ComboBox();
            this.Panel1.SuspendLayout();
            this.GroupBoxOutput.SuspendLayout();
            this.GroupBoxEvType.SuspendLayout();
            this._groupBoxName.SuspendLayout();
            this._groupBoxTable.SuspendLayout();
            this._groupBoxFilter.SuspendLayout();
            this._groupBoxFormula.SuspendLayout();
            this._groupBoxMType.SuspendLayout();
            this._groupBoxComment.SuspendLayout();
            this._groupBoxCategory.SuspendLayout();
            this.SuspendLayout();
            // 
            // ButtonCheck
            // 
            this.ButtonCheck.Location = new System.Drawing.Point(8, 358);
            // 
            // ButtonSave
            // 
            this.ButtonSave.Location = new System.Drawing.Point(164, 358);
            // 
            // Panel1
            // 
            this.Panel1.Controls.Add(this._groupBoxComment);
            this.Panel1.Controls.Add(this._groupBoxMType);
            this.Panel1.Controls.Add(this._groupBoxFormula);
            this.Panel1.Controls.Add(this._groupBoxFilter);
            this.Panel1.Controls.Add(this._groupBoxTable);
            this.Panel1.Controls.Add(this._groupBoxName);
            this.Panel1.Controls.Add(this._groupBoxCategory);
            this.Panel1.Size = new System.Drawing.Size(784, 250);
            this.Panel1.Controls.SetChildIndex(this._groupBoxCategory, 0);
            this.Panel1.Controls.SetChildIndex(this._groupBoxName, 0);
            this.Panel1.Controls.SetChildIndex(this._groupBoxTable, 0);
            this.Panel1.Controls.SetChildIndex(this._groupBoxFilter, 0);
            this.Panel1.Controls.SetChildIndex(this._groupBoxFormula, 0);
            this.Panel1.Controls.SetChildIndex(this._groupBoxMType, 0);
            this.Panel1.Controls.SetChildIndex(this._groupBoxComment, 0);
            this.Panel1.Controls.SetChildIndex(this.GroupBoxEvType, 0);
            // 
            // GroupBoxOutput
            // 
            this.GroupBoxOutput.Location = new System.Drawing.Point(0, 250);
            // 
            // CheckedListBoxEvType
            // 
            this.CheckedListBoxEvType.Size = new System.Drawing.Size(154, 139);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Location = new System.Drawing.Point(704, 358);
            // 
            // ButtonOk
            // 
            this.ButtonOk.Location = new System.Drawing.Point(624, 358);
            // 
            // _groupBoxName
            // 
            this._groupBoxName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._groupBoxName.Controls.Add(this._textBoxName);
            this._groupBoxName.Location = new System.Drawing.Point(160, 0);
            this._groupBoxName.Name = "_groupBoxName";
            this._groupBoxName.Size = new System.Drawing.Size(216, 40);
            this._groupBoxName.TabIndex = 1;
            this._groupBoxName.TabStop = false;
            this._groupBoxName.Text = "Имя метрики";
            // 
            // _textBoxName
            // 
            this._textBoxName.Dock = System.Windows.Forms.DockStyle.Fill;
            this._textBoxName.Location = new System.Drawing.Point(3, 16);
            this._textBoxName.Name = "_textBoxName";
            this._textBoxName.Size = new System.Drawing.Size(210, 20);
            this._textBoxName.TabIndex = 0;
            // 
            // _groupBoxTable
            // 
            this._groupBoxTable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._groupBoxTable.Controls.Add(this._comboBoxTable);
            this._groupBoxTable.Location = new System.Drawing.Point(584, 0);
            this._groupBoxTable.Name = "_groupBoxTable";
            this._groupBoxTable.Size = new System.Drawing.Size(200, 40);
            this._groupBoxTable.TabIndex = 2;
            this._groupBoxTable.TabStop = false;
            this._groupBoxTable.Text = "Таблица";
            // 
            // _comboBoxTable
            // 
            this._comboBoxTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this._comboBoxTable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoxTable.Location = new System.Drawing.Point(3, 16);
            this._comboBoxTable.Name = "_comboBoxTable";
            this._comboBoxTable.Size = new System.Drawing.Size(194, 21);
            this._comboBoxTable.TabIndex = 0;
            // 
            // _groupBoxFilter
            // 
            this._groupBoxFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._groupBoxFilter.Controls.Add(this._textBoxFilter);
            this._groupBoxFilter.Location = new System.Drawing.Point(160, 80);
            this._groupBoxFilter.Name = "_groupBoxFilter";
            this._groupBoxFilter.Size = new System.Drawing.Size(624, 80);
            this._groupBoxFilter.TabIndex = 3;
            this._groupBoxFilter.TabStop = false;
            this._groupBoxFilter.Text = "Фильтр";
            // 
            // _textBoxFilter
            // 
            this._textBoxFilter.AcceptsReturn = true;
            this._textBoxFilter.AcceptsTab = true;
            this._textBoxFilter.BackColor = System.Drawing.Color.LightGray;
            this._textBoxFilter.Dock = System.Windows.Forms.DockStyle.Fill;
            this._textBoxFilter.Font = new System.Drawing.Font("Lucida Console", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._textBoxFilter.Location = new System.Drawing.Point(3, 16);
            this._textBoxFilter.Multiline = true;
            this._textBoxFilter.Name = "_textBoxFilter";
            this._textBoxFilter.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this._textBoxFilter.Size = new System.Drawing.Size(618, 61);
            this._textBoxFilter.TabIndex = 0;
            this._textBoxFilter.WordWrap = false;
            this._textBoxFilter.Enter += new System.EventHandler(this.TextBoxFilter_Enter);
            // 
            // _groupBoxFormula
            // 
            this._groupBoxFormula.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._groupBoxFormula.Controls.Add(this._textBoxFormula);
            this._groupBoxFormula.Location = new System.Drawing.Point(0, 160);
            this._groupBoxFormula.Name = "_groupBoxFormula";
            this._groupBoxFormula.Size = new System.Drawing.Size(784, 99);
            this._groupBoxFormula.TabIndex = 4;
            this._groupBoxFormula.TabStop = false;
            this._groupBoxFormula.Text = "Формула";
            // 
            // _textBoxFormula
            // 
            this._textBoxFormula.AcceptsReturn = true;
            this._textBoxFormula.AcceptsTab = true;
            this._textBoxFormula.BackColor = System.Drawing.Color.LightGray;
            this._textBoxFormula.Dock = System.Windows.Forms.DockStyle.Fill;
            this._textBoxFormula.Font = new System.Drawing.Font("Lucida Console", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._textBoxFormula.Location = new System.Drawing.Point(3, 16);
            this._textBoxFormula.Multiline = true;
            this._textBoxFormula.Name = "_textBoxFormula";
            this._textBoxFormula.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this._textBoxFormula.Size = new System.Drawing.Size(778, 80);
            this._textBoxFormula.TabIndex = 0;
            this._textBoxFormula.WordWrap = false;
            this._textBoxFormula.Enter += new System.EventHandler(this.TextBoxFilter_Enter);
            // 
            // _groupBoxMType
            // 
            this._groupBoxMType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._groupBoxMType.Controls.Add(this._comboBoxMType);
            this._groupBoxMType.Location = new System.Drawing.Point(376, 0);
            this._groupBoxMType.Name = "_groupBoxMType";
            this._groupBoxMType.Size = new System.Drawing.Size(208, 40);
            this._groupBoxMType.TabIndex = 5;
            this._groupBoxMType.TabStop = false;
            this._groupBoxMType.Text = "Тип значения метрики";
            // 
            // _comboBoxMType
            // 
            this._comboBoxMType.Dock = System.Windows.Forms.DockStyle.Fill;
            this._comboBoxMType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoxMType.Location = new System.Drawing.Point(3, 16);
            this._comboBoxMType.Name = "_comboBoxMType";
            this._comboBoxMType.Size = new System.Drawing.Size(202, 21);
            this._comboBoxMType.TabIndex = 0;
            // 
            // _groupBoxComment
            // 
            this._groupBoxComment.Controls.Add(this._textBoxComment);
            this._groupBoxComment.Location = new System.Drawing.Point(320, 40);
            this._groupBoxComment.Name = "_groupBoxComment";
            this._groupBoxComment.Size = new System.Drawing.Size(464, 40);
            this._groupBoxComment.TabIndex = 6;
            this._groupBoxComment.TabStop = false;
            this._groupBoxComment.Text = "Комментарий";
            // 
            // _textBoxComment
            // 
            this._textBoxComment.Dock = System.Windows.Forms.DockStyle.Fill;
            this._textBoxComment.Location = new System.Drawing.Point(3, 16);
            this._textBoxComment.Name = "_textBoxComment";
            this._textBoxComment.Size = new System.Drawing.Size(458, 20);
            this._textBoxComment.TabIndex = 0;
            // 
            // _groupBoxCategory
            // 
            this._groupBoxCategory.Controls.Add(this._comboBoxCategory);
            this._groupBoxCategory.Location = new System.Drawing.Point(160, 40);
            this._groupBoxCategory.Name = "_groupBoxCategory";
            this._groupBoxCategory.Size = new System.Drawing.Size(160, 40);
            this._groupBoxCategory.TabIndex = 7;
            this._groupBoxCategory.TabStop = false;
            this._groupBoxCategory.Text = "Категория";
            // 
            // _comboBoxCategory
            // 
            this._comboBoxCategory.Dock = System.Windows.Forms.DockStyle.Fill;
            this._comboBoxCategory.Location = new System.Drawing.Point(3, 16);
            this._comboBoxCategory.Name = "_comboBoxCategory";
            this._comboBoxCategory.Size = new System.Drawing.Size(154, 21);
            this._comboBoxCategory.TabIndex = 0;
            // 
            // MetricsModify
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(784, 388);
            this.Name = "MetricsModify";
            this.Text = "Редактирование метрики";
            this.Load += new System.EventHandler(this.MetricsModify_Load);
            this.Panel1.ResumeLayout(false);
            this.GroupBoxOutput.ResumeLayout(false);
            this.GroupBoxOutput.PerformLayout();
            this.GroupBoxEvType.ResumeLayout(false);
            this._groupBoxName.ResumeLayout(false);
            this._groupBoxName.PerformLayout();
            this._groupBoxTable.ResumeLayout(false);
            this._groupBoxFilter.ResumeLayout(false);
            this._groupBoxFilter.PerformLayout();
            this._groupBoxFormula.ResumeLayout(false);
            this._groupBoxFormula.PerformLayout();
            this._groupBoxMType.ResumeLayout(false);
            this._groupBoxComment.ResumeLayout(false);
            this._groupBoxComment.PerformLayout();
            this._groupBoxCategory.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private MetricData MMetric
        {
            get
            {
                // A direct cast: a null MObject gives null, and an MObject of any other type
                // throws InvalidCastException.
                return (MetricData)MObject;
            }

        }

        private void Init()
        {
            if (MMetric == null)
                return;
            // The data source is bound before SelectedValue is set further down, so the selection
            // can match a Key in the bound list.
            _comboBoxTable.DataSource = MMetric.DtTables;
            _comboBoxTable.DisplayMember = "Value";
            _comboBoxTable.ValueMember = "Key";

            _comboBoxMType.DataSource = MMetric.DtTypes;
            _comboBoxMType.DisplayMember = "Value";
            _comboBoxMType.ValueMember = "Key";

            // Filter and formula are stored with "\n" line breaks, but the multiline TextBox needs
            // "\r\n". For example, "a\nb" is shown as "a\r\nb"; Save converts it back.
            _textBoxFilter.Text = MMetric.Filter.Replace("\n", "\r\n");
            _textBoxFormula.Text = MMetric.Formula.Replace("\n", "\r\n");
            _textBoxName.Text = MMetric.Name;
            _textBoxComment.Text = MMetric.Comment;
            _comboBoxMType.SelectedValue = MMetric.ResultType;
            _comboBoxTable.SelectedValue = MMetric.TableId;
            _comboBoxCategory.Text = MMetric.Category;

            // A blocked metric can still be opened and viewed, but it cannot be saved.
            ButtonOk.Enabled = !MMetric.IsBlocked;
            ButtonSave.Enabled = !MMetric.IsBlocked;

            // Opening an official metric edits a copy. With Id 0 the save creates a new metric.
            // The name box already holds the original name, but MMetric.Name is now empty, so
            // UniqueName no longer lets the copy keep that name.
            if (MMetric.IsOfficial)
            {
                MMetric.Id = 0;
                MMetric.Name = "";
            }
            if (MMetric.Id == 0)
                this.Text = "Создание метрики";
            else
            {
                // Form title and name box are set separately. A later rename in the box does not
                // change the title.
                this.Text = Text + " - " + _textBoxName.Text;
                // Renaming is allowed only when no criterion refers to the metric. Criteria find
                // metrics by their name inside formula, message and filter text.
                _textBoxName.Enabled = DeletePromtMetrics1(MMetric.Id.ToString()) == "";
            }
        }

        /// <summary>
        /// Whole-word, case-insensitive match. For example, "M1" matches in "x+m1*2" but not in
        /// "M10". The name goes into the pattern as is, so any regex syntax in it takes effect.
        /// </summary>
        private static bool IsContain(string where, string what)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(where, "\\b" + what + "\\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Returns a warning that lists the criteria using this metric, or "" when none do. INSTR
        /// in the query is only a substring prefilter, and IsContain keeps the whole-word hits. For
        /// example, a criterion mentioning "M10" passes INSTR for metric "M1" but is then dropped.
        /// </summary>
        static string DeletePromtMetrics1(string idValue)
        {
            // Joins the three text fields of every criterion with spaces into one src column. The
            // subquery looks up the metric's name by the id formatted into {0}.
            var sql = @"
SELECT FRC_CRITERIA.CRITNAME , Formula || ' ' || Message || ' ' || Filter as src
  from FRC_CRITERIA
  where INSTR(Formula || ' ' || Message || ' ' || Filter,
  (
  select METRICNAME from FRC_METRICS
  where METRICS_ID={0})) > 0

";
            sql = string.Format(sql, idValue);

            var typeString = typeof(string);
            IDbConnector connector = Branelix.Pelvono.GUI.DataFactory.ZalsazoDbConnector.GetInstance();
            DbResponse response = connector.ExecuteSelectSql(
                sql,
                new[] { "critname", "Src" },
                new[] { typeString, typeString }
                );

            DataTable tableCriteria = response.Table;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Reads the name again by id and the current user's UserId. This value is both the
            // pattern given to IsContain and the name shown in the warning.
            string metricName = connector.ExecuteString(
                string.Format(@"
                    select METRICNAME res from FRC_METRICS
                      where METRICS_ID={0} and UserId={1}
                    ", idValue, GlobalSettings.UserId));

            // No candidate rows, or no whole-word hits among them, both give "", which is what
            // lets Init enable renaming.
            if (tableCriteria.Rows.Count >= 1)
            {
                bool usedInCriteria = false;
                sb.AppendLine("Данная метрика " + metricName + " используется в критериях:");
                sb.AppendLine("");
                foreach (DataRow row in tableCriteria.Rows)
                {
                    // Column 1 is the joined src text and column 0 is the criterion name,
                    // following the order of the column list passed above.
                    if (IsContain(row[1].ToString(), metricName))
                    {
                        sb.AppendLine("\t" + row[0]);
                        usedInCriteria = true;
                    }
                }

                if (usedInCriteria)
                {
                    sb.AppendLine("");
                    sb.AppendLine("Чтобы удалить метрику, на нее не должен ссылаться ни один критерий.");
                    sb.AppendLine("");
                    sb.AppendLine("Вы действительно хотите удалить данную метрику?");
                    return sb.ToString();
                }
                else
                    return "";
            }
            else
                return "";
        }

        private void TextBoxFilter_Enter(object sender, EventArgs e)
        {
            TextBoxFocusEnter(sender as TextBox);
        }

        /// <summary>
        /// True when at least one event type in the base's checked list is ticked.
        /// </summary>
        protected bool IsMaskSelected { get { return CheckedListBoxEvType.CheckedItems.Count > 0; } }

        /// <summary>
        /// Throws with a user-facing message before anything is built if no event mask or result
        /// type is chosen.
        /// </summary>
        protected override DataTable GetAllMetrics()
        {
            // Checks run in order: mask, then result type, then table. Only the first missing one
            // is reported.
            if (!IsMaskSelected)
                throw new Exception("Пожалуйста, выберете хотя бы одно событие (маску).");

            if (_comboBoxMType.SelectedValue == null)
                throw new Exception("Не выбран тип результата.");

            if (! MetricTableId.HasValue)
                throw new Exception("Не выбрана таблица.");


            // The edited metric's stored row, if the base list has one, is taken out below and
            // replaced by a row built from the unsaved controls.
            DataTable allMetrics = base.GetAllMetrics();

            //Удалим "себя" из списка всех метрик     
            for (int i = 0; i < allMetrics.Rows.Count; i++)
            {
                // The cast requires IdColumn to hold boxed int values.
                if ((int)allMetrics.Rows[i][IdColumn] == MMetric.Id)
                {
                    // Stepping i back re-checks the row that moved into slot i. For example, with
                    // ids 5,7,7,9 and Id 7, both 7s go and 5 and 9 stay.
                    allMetrics.Rows.RemoveAt(i);
                    i--;
                }
            }

            //Добавим "себя" в список всех метрик, чтобы проверить циклы
            DataRow row = allMetrics.NewRow();
            // For a new metric or an official copy this is 0, so no stored row matched above.
            row[IdColumn] = MMetric.Id;
            row[MetricName] = _textBoxName.Text;
            row[ResultType] = _comboBoxMType.SelectedValue;
            // Uses the same "\n" conversion as Save, so the check sees the text in the form it
            // will be stored.
            row[FormulaColumn] = _textBoxFormula.Text.Replace("\r\n", "\n");
            row[FilterColumn] = _textBoxFilter.Text.Replace("\r\n", "\n");
            row[MaskColumn] = EvType;
            row[TableId] = MetricTableId;
            row[NeedColumn] = true;
            allMetrics.Rows.Add(row);

            return allMetrics;
        }

        /// <summary>
        /// bimNames is split on "\r" only. For example, "A\rB" gives "A" and "B", but with "\r\n"
        /// separators every piece after the first starts with "\n" and never matches. Matching is
        /// exact and case-sensitive. Keeping the metric's current name always passes.
        /// </summary>
        protected override bool UniqueName(string bimNames)
        {
            char[] enter = ("\r").ToCharArray();
            string[] bim = bimNames.Split(enter);
            string newName = _textBoxName.Text;

            // "not is_official<>0" keeps only the user's non-official metrics.
            SqlBranch sqlBranch = new SqlBranch(("SELECT MetricName FROM FRC_METRICS WHERE not is_official<>0 and UserId=" + GlobalSettings.UserId.ToString()), new string[] { MetricName }, new System.Type[] { typeof(string) });

            XmlRequest request = new XmlRequest(new SqlBranch[] { sqlBranch }, GlobalSettings.UniversalFormId, "0");
            DataTable table = new DataTable();
            // If the request throws, count stays 0 and the loop below reads no rows from the empty
            // table.
            int count = 0;
            try
            {
                IDbConnector connector = Branelix.Pelvono.GUI.DataFactory.ZalsazoDbConnector.GetInstance();
                table = connector.SendRequest(request).Table;
                count = table.Rows.Count;
            }
            catch (Exception)
            {
                // On a database failure a message is posted, and only the names from bimNames are
                // checked.
                SystemMessage.Post("Не удалось получить ответ от  базы данных");
            }

            List<string> metricNames = new List<string>();
            for (int i = 0; i < count; i++)
                metricNames.Add((string)table.Rows[i][0]);

            foreach (string name in bim)
                metricNames.Add(name);
            // For example, with names "A" and "B": typing "B" passes only if MMetric.Name is "B",
            // and typing "C" passes.
            return (!metricNames.Contains(newName) || (newName == MMetric.Name));
        }

        protected override void Save()
        {
            // Line breaks go back to the "\n" form used in storage and in GetAllMetrics.
            MMetric.Name = _textBoxName.Text.Replace("\r\n", "\n");
            MMetric.Comment = _textBoxComment.Text.Replace("\r\n", "\n");
            // Convert.ToInt32 turns a null selection into 0. GetAllMetrics rejects a null result
            // type, but Save itself does not check it.
            MMetric.ResultType = Convert.ToInt32(_comboBoxMType.SelectedValue);
            MMetric.Formula = _textBoxFormula.Text.Replace("\r\n", "\n");
            MMetric.Filter = _textBoxFilter.Text.Replace("\r\n", "\n");
            MMetric.EvType = EvType.ToString();
            // With no table selected, the metric keeps its previous TableId.
            if (MetricTableId.HasValue)
                MMetric.TableId = MetricTableId.Value;
            // Text rather than SelectedItem, so a category typed into the editable box is saved
            // too.
            MMetric.Category = _comboBoxCategory.Text;
            // Every field is copied before this call, so the base save works with the edited
            // values.
            base.Save();
        }

        /// <summary>
        /// For AVFM the table box is hidden, so the table is fixed to 1.
        /// </summary>
        protected int? MetricTableId
        {
            get
            {
                // AVFM - всегда таблица 1.
                // Для остальных продуктов - выбранная таблица.
                if (GlobalSettings.Product == ProductType.AVFM)
                {
                    return 1;
                }
                else
                {
                    // Null when nothing is selected. GetAllMetrics turns that into the "Не выбрана
                    // таблица." error.
                    return _comboBoxTable.SelectedValue == null ? (int?)null : Convert.ToInt32(_comboBoxTable.SelectedValue);
                }
            }
        }
    }
}
