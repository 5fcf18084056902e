using System;
using System.Data;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.Reports;

namespace Branelix.Pelvono.GUI.Dialogs.Editors
{
    /// <summary>
    /// Word report parameters of a criterion: a template per report kind (ReportAssist's nst*.dot)
    /// and the values of the template fields that the signal does not fill, each a formula.
    /// Closing hides it, so the criterion editor reads it back later.
    /// </summary>
    public class ReportModify : Form
    {
        /// <summary>
        /// Rows of Name and Value; the grid edits them and ReportAssist reads and rewrites them.
        /// </summary>
        private readonly DataTable _dt;
        private Panel _panel;
        private Label _labelNotify;
        private Label _labelRequest;
        private Label _labelReport;
        private ComboBox _comboNotify;
        private ComboBox _comboRequest;
        private ComboBox _comboReport;
        private DataGridView _dgvParams;

        public ReportModify()
        {
            InitializeComponent();

            _dt = new DataTable();
            _dt.Columns.Add("Name");
            _dt.Columns.Add("Value");
            // The columns are the grid's own, so a later binding does not replace them.
            _dgvParams.AutoGenerateColumns = false;
            _dgvParams.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = "Name", HeaderText = "Наименование параметра", ReadOnly = true, Width = 170
            });
            _dgvParams.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = "Value", HeaderText = "Значение", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill
            });
            // Bound only after both columns exist, so each column takes its cell values from the
            // table column named in DataPropertyName.
            _dgvParams.DataSource = _dt;

            // Each list offers no template ("") and the templates of its kind.
            foreach (ReportKind kind in new[] { ReportKind.RepNotify, ReportKind.RepRequest, ReportKind.RepReport })
            {
                ComboBox combo = Combo(kind);
                combo.Items.Add("");
                foreach (string name in ReportAssist.Instance.GetTemplatesNames(kind))
                    combo.Items.Add(name);
                // Selected before the handler is attached, so filling the lists never runs
                // CheckParams on the still empty table.
                combo.SelectedIndex = 0;
                combo.SelectedIndexChanged += Template_Changed;
            }

            //диалог не закрывается, а скрывается, чтобы повторно использовать уже созданную форму
            FormClosing += (s, e) =>
            {
                // Only a close by the user is turned into hiding; any other close reason still
                // closes the form.
                if (e.CloseReason != CloseReason.UserClosing) return;
                e.Cancel = true;
                Hide();
            };
        }

        private ComboBox Combo(ReportKind kind)
        {
            switch (kind)
            {
                case ReportKind.RepNotify:
                    return _comboNotify;
                case ReportKind.RepRequest:
                    return _comboRequest;
                // Covers RepReport and any other kind.
                default:
                    return _comboReport;
            }
        }

        /// <summary>
        /// A stored template that is not in the Templates folder stays selectable.
        /// </summary>
        public void SetReportName(ReportKind kind, string name)
        {
            ComboBox combo = Combo(kind);
            name = name ?? "";
            // With DropDownList style, setting SelectedItem to a value missing from Items leaves
            // the selection unchanged. A null name maps to item 0.
            if (!combo.Items.Contains(name))
                combo.Items.Add(name);
            combo.SelectedItem = name;
        }

        public string GetReportName(ReportKind kind)
        {
            // Nothing selected reads as no template.
            return (string) Combo(kind).SelectedItem ?? "";
        }

        /// <summary>
        /// Fills the parameter list from the stored text, then adds the fields of the chosen
        /// templates.
        /// </summary>
        public void SetParamData(string rawText)
        {
            // A null text is read as empty. CheckParams then runs against the templates already
            // selected.
            ReportAssist.Instance.ParseRawTextToParam(_dt, rawText ?? "");
            CheckParams();
        }

        /// <summary>
        /// The stored text; with no values it is the empty string literal of the formula language.
        /// </summary>
        public string GetReportParams()
        {
            // EditOnEnter keeps the current cell in edit, so this commits the value being typed
            // before the table is read.
            _dgvParams.EndEdit();
            return ReportAssist.Instance.ParseParamToRawText(_dt);
        }

        public void SetCriteriaName(string critName)
        {
            Text = "Параметры отчета для критерия \"" + critName + "\"";
        }

        private void CheckParams()
        {
            _dgvParams.EndEdit();
            ReportAssist.Instance.CheckDataTable(_dt, GetReportName(ReportKind.RepNotify),
                GetReportName(ReportKind.RepRequest), GetReportName(ReportKind.RepReport));
        }

        private void Template_Changed(object sender, EventArgs e)
        {
            CheckParams();
        }

        /// <summary>
        /// Shows the form again from any thread.
        /// </summary>
        public void SafeShow(string critName)
        {
            if (InvokeRequired)
            {
                // Invoke waits until the UI thread has shown the form.
                Invoke(new MethodInvoker(() => SafeShow(critName)));
                return;
            }
            SetCriteriaName(critName);
            Show();
            Activate();
        }

        private void InitializeComponent()
        {
            this._panel = new Panel();
            this._labelNotify = new Label();
            this._labelRequest = new Label();
            this._labelReport = new Label();
            this._comboNotify = new ComboBox();
            this._comboRequest = new ComboBox();
            this._comboReport = new ComboBox();
            this._dgvParams = new DataGridView();
            this._panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._dgvParams)).BeginInit();
            this.SuspendLayout();
            // 
            // _panel
            // 
            this._panel.Controls.Add(this._labelNotify);
            this._panel.Controls.Add(this._comboNotify);
            this._panel.Controls.Add(this._labelRequest);
            this._panel.Controls.Add(this._comboRequest);
            this._panel.Controls.Add(this._labelReport);
            this._panel.Controls.Add(this._comboReport);
            this._panel.Dock = DockStyle.Top;
            this._panel.Size = new System.Drawing.Size(622, 88);
            // 
            // labels and template lists
            // 
            this._labelNotify.Location = new System.Drawing.Point(12, 11);
            this._labelNotify.Size = new System.Drawing.Size(180, 13);
            this._labelNotify.Text = "Шаблон уведомления";
            this._comboNotify.DropDownStyle = ComboBoxStyle.DropDownList;
            this._comboNotify.Location = new System.Drawing.Point(200, 8);
            this._comboNotify.Size = new System.Drawing.Size(250, 21);
            this._labelRequest.Location = new System.Drawing.Point(12, 37);
            this._labelRequest.Size = new System.Drawing.Size(180, 13);
            this._labelRequest.Text = "Шаблон запроса";
            this._comboRequest.DropDownStyle = ComboBoxStyle.DropDownList;
            this._comboRequest.Location = new System.Drawing.Point(200, 34);
            this._comboRequest.Size = new System.Drawing.Size(250, 21);
            this._labelReport.Location = new System.Drawing.Point(12, 63);
            this._labelReport.Size = new System.Drawing.Size(180, 13);
            this._labelReport.Text = "Шаблон отчета о проверке";
            this._comboReport.DropDownStyle = ComboBoxStyle.DropDownList;
            this._comboReport.Location = new System.Drawing.Point(200, 60);
            this._comboReport.Size = new System.Drawing.Size(250, 21);
            // 
            // _dgvParams
            // 
            this._dgvParams.AllowUserToAddRows = false;
            this._dgvParams.AllowUserToDeleteRows = false;
            this._dgvParams.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._dgvParams.Dock = DockStyle.Fill;
            this._dgvParams.EditMode = DataGridViewEditMode.EditOnEnter;
            // 
            // ReportModify
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(622, 360);
            this.Controls.Add(this._dgvParams);
            this.Controls.Add(this._panel);
            this.Name = "ReportModify";
            this.SizeGripStyle = SizeGripStyle.Show;
            this.Text = "Параметры отчета";
            this._panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._dgvParams)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
