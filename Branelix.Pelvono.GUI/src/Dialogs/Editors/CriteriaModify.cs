/*
 * A criteria editor form that builds on CheckFormulaModify and keeps a CritereaData object in step
 * with its controls. On Load it runs the base Initialize, fills the category list from the
 * database, and copies the criteria into the controls through Init if MObject is set. Save writes
 * the control values back to the criteria and then calls the base save. GetAllMetrics adds four
 * named rows per criterion to the base metric table. The two report forms are created on first
 * use, are read back when saving and are disposed when this form closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Drawing;

using Branelix.Zalsazo.GUI.Data;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Zalsazo.Client.Logic;
using Branelix.Zalsazo.Client.Objects;

using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.Reports;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.Dialogs.Editors
{
    /// <summary>
    /// Provides for editing the properties of object Critereia.
    /// </summary>
    public class CriteriaModify : CheckFormulaModify
    {
        private GroupBox _groupBoxName;
        private TextBox _textBoxName;
        private GroupBox _groupBoxFilter;
        private TextBox _textBoxFilter;
        private GroupBox _groupBoxPriority;
        private TextBox _textBoxPriority;
        private GroupBox _groupBoxFormula;
        private TextBox _textBoxFormula;
        private GroupBox _groupBoxMessage;
        private TextBox _textBoxMessage;
        private GroupBox _groupBoxIterator;
        /// <summary>
        /// Despite its name this is a drop-down list, and its selected index stands for the
        /// criteria Initiator code. Init and Save must use the same index order.
        /// </summary>
        private ComboBox _textBoxIterator;
        private GroupBox _groupBoxMergeTime;
        /// <summary>
        /// Holds the merge time and has a minimum of 0. The MergeTime property reads it, except for
        /// the novice product.
        /// </summary>
        private Syncfusion.Windows.Forms.Tools.IntegerTextBox _textBoxMergeTime;
        private GroupBox _groupBoxCategory;
        private ComboBox _textBoxCategory;
        private SplitContainer _splitContainer1;
        private Button _buttonReport;
        private Button _buttonReportEx;

        /// <summary> 
        /// The variable for designing the form.
        /// </summary>
        private System.ComponentModel.Container _components = null;

        /// <summary>
        /// Created on the first click of the reports button and reused after that. While it is
        /// null, GetAllMetrics and CollectReportParams fall back on the report values already
        /// stored in the criteria.
        /// </summary>
        private ReportModify _reportForm;
        /// <summary>
        /// Created on the first click of the Excel reports button. While it is null,
        /// CollectReportParams leaves ReportParamsEx unchanged.
        /// </summary>
        private ReportExcelModify _reportExcelForm;

        /// <summary>
        /// Only builds the controls and passes nothing to the base, so Load calls Init only if
        /// MObject has been set by other means.
        /// </summary>
        public CriteriaModify()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Creates this form.
		/// </summary>
        public CriteriaModify(CritereaData mCriteria)
            : base(mCriteria)
		{
            InitializeComponent();
            // Shrinks the event type group by 40 pixels after layout, and only when a criteria
            // object is passed in.
            GroupBoxEvType.Height -= 40;
		}

        /// <summary>
		/// Initializes the form upon loading.
		/// </summary>
		private void CriteriaModify_Load(object sender, EventArgs e)
		{
			// Initialize static controls.
			Initialize();
            // Initialize controls.
            InitCategory();
            // Initialize the form.
            if (MObject != null) Init();

            // Attached here, not in the designer code, so the report forms opened from this editor
            // are disposed when it closes.
            FormClosed += Form_OnClose;
            HideSomeUselessFunctionality();
		}

        protected void HideSomeUselessFunctionality()
        {
            // For the novice product the priority and merge time inputs are hidden. The Priority
            // and MergeTime properties then return fixed values instead of reading these controls.
            if (GlobalSettings.Product == ProductType.novice)
            {
                _groupBoxPriority.Hide();
                _groupBoxMergeTime.Hide();
            }
        }

        /// <summary>
        /// Gets value if CheckedListBoxEvType has any checked items
        /// </summary>
        protected bool IsMaskSelected
        {
            get
            {
                // GetAllMetrics checks this first and refuses to build metrics when no event mask
                // is checked.
                return CheckedListBoxEvType.CheckedItems.Count > 0;
            }
        }

        /// <summary>
        /// Priority
        /// </summary>
        protected int Priority
        {
            get
            {
                // Novice always gets 1. Otherwise the text goes through int.Parse, so empty or
                // non-numeric text throws a FormatException into Save or GetAllMetrics.
                if (GlobalSettings.Product == ProductType.novice) return 1; 
                else return int.Parse(_textBoxPriority.Text.Replace("\r\n", "\n"));
            }
        }

        /// <summary>
        /// MergeTime
        /// </summary>
        protected int MergeTime
        {
            get 
            {
                // Otherwise the control's long IntegerValue is narrowed to int.
                if (GlobalSettings.Product == ProductType.novice) return 300; // 5 minutes = 300 secondes
                else return (int)_textBoxMergeTime.IntegerValue;
            }
        }

        /// <summary>
        /// Init Criteria Category
        /// </summary>
        private void InitCategory()
        {
            // Lists the categories owned by the current user or by UserID 0. Grouping removes
            // duplicates and the result is sorted. The combo box keeps its default editable style,
            // so a new category can still be typed.
            var sql = new SqlBranch("SELECT Category FROM FRC_CRITERIA where UserID=" + GlobalSettings.UserId + 
                                    " or UserID=0 group by Category order by Category", new[] { "Category" }, 
                                    new[] { typeof(string) });

            var response = GlobalSettings.Sdbc.SendRequest(new XmlRequest(sql, GlobalSettings.UniversalFormId));

            var table = response.Table;

            // Cleared before refilling so that a repeated call does not duplicate entries.
            _textBoxCategory.Items.Clear();

            for (int i = 0; i < table.Rows.Count; i++)
            {
                _textBoxCategory.Items.Add(table.Rows[i]["Category"]);
            }
        }


		/// <summary> 
		/// Disposes all the resources used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The designer container is released only on an explicit Dispose, not during
			// finalization.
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
		/// This method is required for Windows Form Designer support - 
        /// DO NOT change the contents of this method using the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this._groupBoxName = new GroupBox();
            this._textBoxName = new TextBox();
            this._groupBoxFilter = new GroupBox();
            this._textBoxFilter = new TextBox();
            this._groupBoxPriority = new GroupBox();
            this._textBoxPriority = new TextBox();
            this._groupBoxFormula = new GroupBox();
            this._textBoxFormula = new TextBox();
            this._groupBoxMessage = new GroupBox();
            this._textBoxMessage = new TextBox();
            this._groupBoxIterator = new GroupBox();
            this._textBoxIterator = new ComboBox();
            this._groupBoxMergeTime = new GroupBox();
            this._textBoxMergeTime = new Syncfusion.Windows.Forms.Tools.IntegerTextBox();
            this._groupBoxCategory = new GroupBox();
            this._textBoxCategory = new ComboBox();
            this._splitContainer1 = new SplitContainer();
            this._buttonReport = new Button();
            this._buttonReportEx = new Button();
            Panel1.SuspendLayout();
            GroupBoxOutput.SuspendLayout();
            GroupBoxEvType.SuspendLayout();
            this._groupBoxName.SuspendLayout();
            this._groupBoxFilter.SuspendLayout();
            this._groupBoxPriority.SuspendLayout();
            this._groupBoxFormula.SuspendLayout();
            this._groupBoxMessage.SuspendLayout();
            this._groupBoxIterator.SuspendLayout();
            this._groupBoxMergeTime.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._textBoxMergeTime)).BeginInit();
            this._groupBoxCategory.SuspendLayout();
            this._splitContainer1.Panel1.SuspendLayout();
            this._splitContainer1.Panel2.SuspendLayout();
            this._splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ButtonCheck
            // 
            ButtonCheck.Location = new System.Drawing.Point(8, 435);
            // 
            // ButtonSave
            // 
            ButtonSave.Location = new System.Drawing.Point(164, 435);
            // 
            // Panel1
            // 
            Panel1.Controls.Add(this._splitContainer1);
            Panel1.Controls.Add(this._groupBoxPriority);
            Panel1.Controls.Add(this._groupBoxIterator);
            Panel1.Controls.Add(this._groupBoxFilter);
            Panel1.Controls.Add(this._groupBoxName);
            Panel1.Controls.Add(this._groupBoxMergeTime);
            Panel1.Controls.Add(this._groupBoxCategory);
            Panel1.Size = new Size(769, 327);
            Panel1.Controls.SetChildIndex(this._groupBoxCategory, 0);
            Panel1.Controls.SetChildIndex(this._groupBoxMergeTime, 0);
            Panel1.Controls.SetChildIndex(this._groupBoxName, 0);
            Panel1.Controls.SetChildIndex(this._groupBoxFilter, 0);
            Panel1.Controls.SetChildIndex(GroupBoxEvType, 0);
            Panel1.Controls.SetChildIndex(this._groupBoxIterator, 0);
            Panel1.Controls.SetChildIndex(this._groupBoxPriority, 0);
            Panel1.Controls.SetChildIndex(this._splitContainer1, 0);
            // 
            // GroupBoxOutput
            // 
            GroupBoxOutput.Location = new System.Drawing.Point(0, 333);
            GroupBoxOutput.Size = new Size(769, 98);
            // 
            // TextBoxOutput
            // 
            TextBoxOutput.ScrollBars = ScrollBars.Vertical;
            TextBoxOutput.Size = new Size(763, 79);
            // 
            // CheckedListBoxEvType
            // 
            CheckedListBoxEvType.Size = new Size(154, 139);
            // 
            // ButtonCancel
            // 
            ButtonCancel.Location = new System.Drawing.Point(682, 437);
            // 
            // ButtonOk
            // 
            ButtonOk.Location = new System.Drawing.Point(601, 437);
            // 
            // GroupBoxName
            // 
            this._groupBoxName.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right));
            this._groupBoxName.Controls.Add(this._textBoxName);
            this._groupBoxName.Location = new System.Drawing.Point(160, 0);
            this._groupBoxName.Name = "_groupBoxName";
            this._groupBoxName.Size = new Size(289, 40);
            this._groupBoxName.TabIndex = 0;
            this._groupBoxName.TabStop = false;
            this._groupBoxName.Text = "Имя критерия";
            // 
            // TextBoxName
            // 
            this._textBoxName.Dock = DockStyle.Fill;
            this._textBoxName.Location = new System.Drawing.Point(3, 16);
            this._textBoxName.Name = "_textBoxName";
            this._textBoxName.Size = new Size(283, 20);
            this._textBoxName.TabIndex = 0;
            // 
            // GroupBoxFilter
            // 
            this._groupBoxFilter.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right));
            this._groupBoxFilter.Controls.Add(this._textBoxFilter);
            this._groupBoxFilter.Location = new System.Drawing.Point(160, 40);
            this._groupBoxFilter.Name = "_groupBoxFilter";
            this._groupBoxFilter.Size = new Size(609, 161);
            this._groupBoxFilter.TabIndex = 2;
            this._groupBoxFilter.TabStop = false;
            this._groupBoxFilter.Text = "Фильтр";
            // 
            // TextBoxFilter
            // 
            this._textBoxFilter.BackColor = Color.LightGray;
            this._textBoxFilter.Dock = DockStyle.Fill;
            this._textBoxFilter.Font = new Font("Lucida Console", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this._textBoxFilter.Location = new System.Drawing.Point(3, 16);
            this._textBoxFilter.Multiline = true;
            this._textBoxFilter.Name = "_textBoxFilter";
            this._textBoxFilter.ScrollBars = ScrollBars.Both;
            this._textBoxFilter.Size = new Size(603, 142);
            this._textBoxFilter.TabIndex = 0;
            this._textBoxFilter.WordWrap = false;
            this._textBoxFilter.Enter += new EventHandler(this.textBox_Enter);
            // 
            // GroupBoxPriority
            // 
            this._groupBoxPriority.Controls.Add(this._textBoxPriority);
            this._groupBoxPriority.Location = new System.Drawing.Point(3, 161);
            this._groupBoxPriority.Name = "_groupBoxPriority";
            this._groupBoxPriority.Size = new Size(157, 40);
            this._groupBoxPriority.TabIndex = 3;
            this._groupBoxPriority.TabStop = false;
            this._groupBoxPriority.Text = "Приоритет";
            // 
            // TextBoxPriority
            // 
            this._textBoxPriority.Dock = DockStyle.Fill;
            this._textBoxPriority.Location = new System.Drawing.Point(3, 16);
            this._textBoxPriority.Name = "_textBoxPriority";
            this._textBoxPriority.Size = new Size(151, 20);
            this._textBoxPriority.TabIndex = 0;
            // 
            // GroupBoxFormula
            // 
            this._groupBoxFormula.Controls.Add(this._textBoxFormula);
            this._groupBoxFormula.Dock = DockStyle.Fill;
            this._groupBoxFormula.Location = new System.Drawing.Point(0, 0);
            this._groupBoxFormula.Name = "_groupBoxFormula";
            this._groupBoxFormula.Size = new Size(769, 58);
            this._groupBoxFormula.TabIndex = 4;
            this._groupBoxFormula.TabStop = false;
            this._groupBoxFormula.Text = "Формула";
            // 
            // TextBoxFormula
            // 
            this._textBoxFormula.AcceptsReturn = true;
            this._textBoxFormula.AcceptsTab = true;
            this._textBoxFormula.BackColor = Color.LightGray;
            this._textBoxFormula.Dock = DockStyle.Fill;
            this._textBoxFormula.Font = new Font("Lucida Console", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this._textBoxFormula.Location = new System.Drawing.Point(3, 16);
            this._textBoxFormula.Multiline = true;
            this._textBoxFormula.Name = "_textBoxFormula";
            this._textBoxFormula.ScrollBars = ScrollBars.Both;
            this._textBoxFormula.Size = new Size(763, 39);
            this._textBoxFormula.TabIndex = 0;
            this._textBoxFormula.WordWrap = false;
            this._textBoxFormula.Enter += new EventHandler(this.textBox_Enter);
            // 
            // GroupBoxMessage
            // 
            this._groupBoxMessage.Controls.Add(this._textBoxMessage);
            this._groupBoxMessage.Dock = DockStyle.Fill;
            this._groupBoxMessage.Location = new System.Drawing.Point(0, 0);
            this._groupBoxMessage.Name = "_groupBoxMessage";
            this._groupBoxMessage.Size = new Size(769, 72);
            this._groupBoxMessage.TabIndex = 5;
            this._groupBoxMessage.TabStop = false;
            this._groupBoxMessage.Text = "Сообщение";
            // 
            // TextBoxMessage
            // 
            this._textBoxMessage.BackColor = Color.LightGray;
            this._textBoxMessage.Dock = DockStyle.Fill;
            this._textBoxMessage.Location = new System.Drawing.Point(3, 16);
            this._textBoxMessage.Multiline = true;
            this._textBoxMessage.Name = "_textBoxMessage";
            this._textBoxMessage.ScrollBars = ScrollBars.Vertical;
            this._textBoxMessage.Size = new Size(763, 53);
            this._textBoxMessage.TabIndex = 0;
            this._textBoxMessage.Enter += new EventHandler(this.textBox_Enter);
            // 
            // GroupBoxIterator
            // 
            this._groupBoxIterator.Controls.Add(this._textBoxIterator);
            this._groupBoxIterator.Enabled = false;
            this._groupBoxIterator.Location = new System.Drawing.Point(3, 120);
            this._groupBoxIterator.Name = "_groupBoxIterator";
            this._groupBoxIterator.Size = new Size(157, 40);
            this._groupBoxIterator.TabIndex = 5;
            this._groupBoxIterator.TabStop = false;
            this._groupBoxIterator.Text = "Виновник в случае сделки";
            // 
            // TextBoxIterator
            // 
            this._textBoxIterator.Dock = DockStyle.Fill;
            this._textBoxIterator.DropDownStyle = ComboBoxStyle.DropDownList;
            this._textBoxIterator.Enabled = false;
            this._textBoxIterator.Location = new System.Drawing.Point(3, 16);
            this._textBoxIterator.Name = "_textBoxIterator";
            this._textBoxIterator.Size = new Size(151, 21);
            this._textBoxIterator.TabIndex = 0;
            this._textBoxIterator.Enter += new EventHandler(this.textBox_Enter);
            // 
            // GroupBoxMergeTime
            // 
            this._groupBoxMergeTime.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this._groupBoxMergeTime.Controls.Add(this._textBoxMergeTime);
            this._groupBoxMergeTime.Location = new System.Drawing.Point(609, 0);
            this._groupBoxMergeTime.Name = "_groupBoxMergeTime";
            this._groupBoxMergeTime.Size = new Size(160, 40);
            this._groupBoxMergeTime.TabIndex = 5;
            this._groupBoxMergeTime.TabStop = false;
            this._groupBoxMergeTime.Text = "Время слияния";
            // 
            // TextBoxMergeTime
            // 
            this._textBoxMergeTime.Dock = DockStyle.Fill;
            this._textBoxMergeTime.IntegerValue = ((long)(0));
            this._textBoxMergeTime.Location = new System.Drawing.Point(3, 16);
            this._textBoxMergeTime.MinValue = ((long)(0));
            this._textBoxMergeTime.Name = "_textBoxMergeTime";
            this._textBoxMergeTime.NegativeInputPendingOnSelectAll = false;
            this._textBoxMergeTime.NullString = "0";
            this._textBoxMergeTime.OverflowIndicatorToolTipText = null;
            this._textBoxMergeTime.Size = new Size(154, 20);
            this._textBoxMergeTime.TabIndex = 0;
            this._textBoxMergeTime.TextAlign = HorizontalAlignment.Right;
            // 
            // GroupBoxCategory
            // 
            this._groupBoxCategory.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this._groupBoxCategory.Controls.Add(this._textBoxCategory);
            this._groupBoxCategory.Location = new System.Drawing.Point(449, 0);
            this._groupBoxCategory.Name = "_groupBoxCategory";
            this._groupBoxCategory.Size = new Size(160, 40);
            this._groupBoxCategory.TabIndex = 6;
            this._groupBoxCategory.TabStop = false;
            this._groupBoxCategory.Text = "Категория";
            // 
            // TextBoxCategory
            // 
            this._textBoxCategory.Dock = DockStyle.Fill;
            this._textBoxCategory.Location = new System.Drawing.Point(3, 16);
            this._textBoxCategory.Name = "_textBoxCategory";
            this._textBoxCategory.Size = new Size(154, 21);
            this._textBoxCategory.TabIndex = 0;
            // 
            // _splitContainer1
            // 
            this._splitContainer1.Anchor =
                ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this._splitContainer1.Location = new System.Drawing.Point(0, 203);
            this._splitContainer1.Name = "_splitContainer1";
            this._splitContainer1.Orientation = Orientation.Horizontal;
            // 
            // _splitContainer1.Panel1
            // 
            this._splitContainer1.Panel1.Controls.Add(this._groupBoxFormula);
            // 
            // _splitContainer1.Panel2
            // 
            this._splitContainer1.Panel2.Controls.Add(this._groupBoxMessage);
            this._splitContainer1.Size = new Size(769, 134);
            this._splitContainer1.SplitterDistance = 58;
            this._splitContainer1.TabIndex = 1;
            // 
            // _buttonReport
            // 
            this._buttonReport.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this._buttonReport.Location = new System.Drawing.Point(250, 435);
            this._buttonReport.Name = "_buttonReport";
            this._buttonReport.Size = new Size(80, 24);
            this._buttonReport.TabIndex = 12;
            this._buttonReport.Text = "Отчеты";
            this._buttonReport.UseVisualStyleBackColor = true;
            this._buttonReport.Click += new EventHandler(this.buttonReport_Click);
            // 
            // _buttonReportEx
            // 
            this._buttonReportEx.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this._buttonReportEx.Location = new System.Drawing.Point(336, 435);
            this._buttonReportEx.Name = "_buttonReportEx";
            this._buttonReportEx.Size = new Size(94, 24);
            this._buttonReportEx.TabIndex = 13;
            this._buttonReportEx.Text = "Отчеты Excel";
            this._buttonReportEx.UseVisualStyleBackColor = true;
            this._buttonReportEx.Click += new EventHandler(this.buttonReportEx_Click);
            // 
            // CriteriaModify
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(769, 465);
            this.Controls.Add(this._buttonReportEx);
            this.Controls.Add(this._buttonReport);
            this.Name = "CriteriaModify";
            this.Text = "Редактирование критерия";
            this.Load += new EventHandler(this.CriteriaModify_Load);
            this.Controls.SetChildIndex(this._buttonReport, 0);
            this.Controls.SetChildIndex(ButtonCheck, 0);
            this.Controls.SetChildIndex(ButtonSave, 0);
            this.Controls.SetChildIndex(Panel1, 0);
            this.Controls.SetChildIndex(GroupBoxOutput, 0);
            this.Controls.SetChildIndex(ButtonCancel, 0);
            this.Controls.SetChildIndex(ButtonOk, 0);
            this.Controls.SetChildIndex(this._buttonReportEx, 0);
            Panel1.ResumeLayout(false);
            GroupBoxOutput.ResumeLayout(false);
            GroupBoxOutput.PerformLayout();
            GroupBoxEvType.ResumeLayout(false);
            this._groupBoxName.ResumeLayout(false);
            this._groupBoxName.PerformLayout();
            this._groupBoxFilter.ResumeLayout(false);
            this._groupBoxFilter.PerformLayout();
            this._groupBoxPriority.ResumeLayout(false);
            this._groupBoxPriority.PerformLayout();
            this._groupBoxFormula.ResumeLayout(false);
            this._groupBoxFormula.PerformLayout();
            this._groupBoxMessage.ResumeLayout(false);
            this._groupBoxMessage.PerformLayout();
            this._groupBoxIterator.ResumeLayout(false);
            this._groupBoxMergeTime.ResumeLayout(false);
            this._groupBoxMergeTime.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._textBoxMergeTime)).EndInit();
            this._groupBoxCategory.ResumeLayout(false);
            this._splitContainer1.Panel1.ResumeLayout(false);
            this._splitContainer1.Panel2.ResumeLayout(false);
            this._splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
		}
		#endregion

        /// <summary>
        /// Gets object Criteria.
        /// </summary>
        protected CritereaData MCriteria
        {
            // A plain cast of the base object, so an MObject of another type throws
            // InvalidCastException.
            get { return (CritereaData)MObject; }
        }

		/// <summary>
		/// Initializes the form.
		/// </summary>
        private void Init()
		{
            // The Excel reports button is shown only for markets whose DirName is "EQ" or "FO".
            _buttonReportEx.Visible = GlobalSettings.Market.DirName.Equals("EQ") || GlobalSettings.Market.DirName.Equals("FO");

            // The stored text uses "\n" line breaks, while a multiline TextBox needs "\r\n". Save
            // and GetAllMetrics convert them back.
            _textBoxFilter.Text = MCriteria.Filter.Replace("\n", "\r\n");
            _textBoxFormula.Text = MCriteria.Formula.Replace("\n", "\r\n");
            _textBoxName.Text = MCriteria.Name;
            _textBoxPriority.Text = MCriteria.Priority;
            _textBoxMessage.Text = MCriteria.Message;
            // The list is refilled in a fixed order because the index is the code. B→0, S→1, I→2,
            // Q→3, A→4, and Save maps back the same way. An unknown code leaves no item selected.
            _textBoxIterator.Items.Clear();
            _textBoxIterator.Items.Add("Покупатель");
            _textBoxIterator.Items.Add("Продавец");
            _textBoxIterator.Items.Add("Инициатор");
            _textBoxIterator.Items.Add("Контрагент");
            _textBoxIterator.Items.Add("Оба участника");
            switch (MCriteria.Initiator)
            {
                case "B": _textBoxIterator.SelectedIndex = 0; break;
                case "S": _textBoxIterator.SelectedIndex = 1; break;
                case "I": _textBoxIterator.SelectedIndex = 2; break;
                case "Q": _textBoxIterator.SelectedIndex = 3; break;
                case "A": _textBoxIterator.SelectedIndex = 4; break;
            }
            _textBoxMergeTime.IntegerValue = MCriteria.MergeTime;
            _textBoxCategory.Text = MCriteria.Category;
            EvType = MCriteria.Period;

            // Initialize buttons.
            ButtonOk.Enabled = !MCriteria.IsBlocked;
            // A blocked criterion can still be viewed, but both OK and Save stay disabled.
            ButtonSave.Enabled = !MCriteria.IsBlocked;
            // An official criterion opens as a new copy: id 0 and an empty name, so the title
            // becomes the creation title. The name box still shows the official name. Because
            // MCriteria.Name is now "", UniqueName rejects that name if it appears among the
            // listed names.
            if (MCriteria.IsOfficial)
            {
                MCriteria.Id = 0;
                MCriteria.Name = "";
            }

            // Id 0 means a new criterion. Otherwise the current name is added to the designer
            // title.
            if (MCriteria.Id == 0)
                Text = "Создание критерия";
            else
                Text += " - " + _textBoxName.Text;
		}
		
		/// <summary>
		/// Makes it possible to edit the text box.
		/// </summary>
		private void textBox_Enter(object sender, EventArgs e)
		{
            // Also attached to the iterator combo box, for which this cast gives null.
            TextBoxFocusEnter(sender as TextBox);
        }

        /// <summary>
        /// Gets all the metrics included in criterion: "CriteriaName" (criterion formula) and "CriteriaNameMSGMSG" (alert message).
        /// </summary>
        /// <returns>Array of criterion metrics.</returns>
        protected override DataTable GetAllMetrics()
        {
            // Thrown before any control is read, so nothing is added to the table.
            if (!IsMaskSelected)
                throw new Exception("Пожалуйста, выберете хотя бы одно событие (маску).");
            // Adds four rows after the base rows, all with id 0, mask EvType, table 1 and the need
            // flag set. For a name "X" they are "X" (a signal from formula and filter), "XMSGMSG"
            // (the message text), "XPRIORPRIOR" (the priority) and "XREPORTREPORT" (the report
            // parameters).
            DataTable ds = base.GetAllMetrics();
            DataRow row = ds.NewRow();
            row[IdColumn]      = 0;
            row[MetricName]    = _textBoxName.Text;
            row[ResultType]    = (int)MetrType.Signal;
            row[FormulaColumn] = _textBoxFormula.Text.Replace("\r\n", "\n");
            row[FilterColumn]  = _textBoxFilter.Text.Replace("\r\n", "\n");
            row[MaskColumn]    = EvType;
            row[TableId]       = 1;
            row[NeedColumn]    = true;
            ds.Rows.Add(row);

            row = ds.NewRow();
            row[IdColumn]      = 0;
            row[MetricName]    = _textBoxName.Text + "MSGMSG";
            row[ResultType]    = (int)MetrType.String;
            row[FormulaColumn] = _textBoxMessage.Text.Replace("\r\n", "\n");
            row[FilterColumn]  = "";
            row[MaskColumn]    = EvType;
            row[TableId]       = 1;
            row[NeedColumn]    = true;
            ds.Rows.Add(row);

            row = ds.NewRow();
            row[IdColumn] = 0;
            row[MetricName] = _textBoxName.Text + "PRIORPRIOR";
            row[ResultType] = (int)MetrType.Number;
            // The priority text is parsed and formatted again, so " 7" becomes "7". For the novice
            // product it is always "1".
            row[FormulaColumn] = Priority.ToString();
            row[FilterColumn] = "";
            row[MaskColumn] = EvType;
            row[TableId] = 1;
            row[NeedColumn] = true;
            ds.Rows.Add(row);

            row = ds.NewRow();
            row[IdColumn] = 0;
            row[MetricName] = _textBoxName.Text + "REPORTREPORT";
            row[ResultType] = (int)MetrType.String;
            // Prefers the live state of an opened report form over the stored parameters, so
            // unsaved report edits are checked too.
            if (_reportForm != null)
                row[FormulaColumn] = _reportForm.GetReportParams().Replace("\r\n", "\n");
            else
                row[FormulaColumn] = MCriteria.ReportParams;
            // An empty value is replaced by the two-character text of a quoted empty string.
            if ("" == (string)row[FormulaColumn])
                row[FormulaColumn] = "\"\"";
            row[FilterColumn] = "";
            row[MaskColumn] = EvType;
            row[TableId] = 1;
            row[NeedColumn] = true;
            ds.Rows.Add(row);
            return ds;
        }

        /// <summary>
        /// Проверяет, отличается ли критерий по имени от имен остальных критериев из БД
        /// </summary>
        /// <param name="bimNames">Список критериев в разделенных между собой \r\n</param>
        protected override bool UniqueName(string bimNames)
        {
            // Splits the passed list on carriage returns only.
            var delimiter = "\r".ToCharArray();
            String[] namesOfCriterions = new String[300];
            namesOfCriterions = bimNames.Split(delimiter);
            
            string currentName = _textBoxName.Text;

            // Reads the names of the current user's criteria that are not official.
            string sqlReq = string.Format("SELECT CritName FROM FRC_CRITERIA WHERE AuthorId = {0} and not is_official<>0",
                                          GlobalSettings.UserId);

            var sqlBranch = new SqlBranch(sqlReq, new[] { "CritName"}, new[] { typeof(string) });
            XmlRequest request = new XmlRequest(new[] { sqlBranch }, GlobalSettings.UniversalFormId, "0");

            DbResponse response;

            DataTable table = new DataTable();

            int Count = 0;

            // If the request fails, a message is posted and Count stays 0, so only the passed-in
            // names are compared.
            try
            {
                IDbConnector sdbc = ZalsazoDbConnector.GetInstance();
                response = sdbc.SendRequest(request);

                table = response.Table;

                Count = table.Rows.Count;
            }
            catch (Exception)
            {
                Tools.SystemMessage.Post("Не удалось получить ответ от  базы данных");
            }

            var Names = new List<string>();

            for (int count = 0; count < Count; count++)
            {
                Names.Add((string) table.Rows[count][0]);//загоняем в коллекцию
            }

            // A name is rejected only when it is in the combined list and differs from the name
            // the criterion had when loaded. Saving under an unchanged name therefore passes.
            foreach (var arrName in namesOfCriterions) Names.Add(arrName);

            //1-ой проверкой проверяем, существует ли такое имя в нашем списке объектов
            //2-ой проверкой проверяем, не является ли имя критерия данного текущим
            if (Names.Contains(currentName) && currentName != MCriteria.Name)
                return false;
            return true;
        }

  

		/// <summary>
		/// Saves changes to the object.
		/// </summary>
        protected override void Save()
        {
            // Converts line breaks back to "\n" for filter and formula. The message instead has
            // each "\r\n" replaced by a space, so it is stored on one line.
            MCriteria.Filter = _textBoxFilter.Text.Replace("\r\n", "\n");
            MCriteria.Formula = _textBoxFormula.Text.Replace("\r\n", "\n");
            MCriteria.Name = _textBoxName.Text;
            MCriteria.Priority = Priority.ToString();
            MCriteria.Message = _textBoxMessage.Text.Replace("\r\n", " ");
            MCriteria.Period = EvType;
            // With no selection (index -1) the stored Initiator is left unchanged.
            switch (_textBoxIterator.SelectedIndex)
            { 
                case 0: MCriteria.Initiator = "B"; break;
                case 1: MCriteria.Initiator = "S"; break;
                case 2: MCriteria.Initiator = "I"; break;
                case 3: MCriteria.Initiator = "Q"; break;
                case 4: MCriteria.Initiator = "A"; break;
            }
            // The novice product always stores 300 seconds here, whatever the hidden control
            // holds.
            MCriteria.MergeTime = MergeTime;
            MCriteria.Category = _textBoxCategory.Text;

            // Must run before base.Save so the criteria already carry the report settings from any
            // opened report forms.
            CollectReportParams();

            base.Save();
        }

        protected override void checkedListBoxEvType_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // The base handler runs first. ItemCheck fires before the state changes, so NewValue
            // is the state the item is about to take.
            base.checkedListBoxEvType_ItemCheck(sender, e);

            //если событие является доходом - разрешаем энэйблить выбор виновника сделки
            if (TransType[e.Index] == (int)EventType.etIncome)
            {
                // For the income event type, the culprit selector is usable only while that item
                // is checked.
                _groupBoxIterator.Enabled = e.NewValue == CheckState.Checked;
                _textBoxIterator.Enabled = e.NewValue == CheckState.Checked;
            }
        }

        private void buttonReport_Click(object sender, EventArgs e)
        {
            // Отчеты высвечиваются из нескольких разных мест системы
            // Поэтому, как только форма с отчетами открывается - общая структура отчетов
            // сохраняется в класс ReportModify и последующее открытие формы с отчетами из
            // разных точек программы заполняется одинаковой структурой + уточняется при выборе
            // из конкретного места системы
            if (_reportForm == null)
            {
                // The first click fills the form from the criteria and shows it non-modally with
                // this form's owner. Later clicks reuse it through SafeShow with the current name,
                // so edits made in it are kept.
                _reportForm = new ReportModify();
                _reportForm.SetReportName(ReportKind.RepNotify, MCriteria.RepNotify);
                _reportForm.SetReportName(ReportKind.RepRequest, MCriteria.RepRequest);
                _reportForm.SetReportName(ReportKind.RepReport, MCriteria.RepReport);
                _reportForm.SetParamData(MCriteria.ReportParams);
                _reportForm.SetCriteriaName(_textBoxName.Text);
                _reportForm.Show(Owner);
            }
            else
            {
                _reportForm.SafeShow(_textBoxName.Text);
            }
        }

        /// <summary>
        /// Only forms that were opened overwrite criteria fields. Otherwise the loaded report
        /// settings stay as they were.
        /// </summary>
        private void CollectReportParams()
        {
            if (_reportForm != null)
            {
                MCriteria.ReportParams = _reportForm.GetReportParams();
                MCriteria.RepNotify = _reportForm.GetReportName(ReportKind.RepNotify);
                MCriteria.RepRequest = _reportForm.GetReportName(ReportKind.RepRequest);
                MCriteria.RepReport = _reportForm.GetReportName(ReportKind.RepReport);
            }

            if (_reportExcelForm != null)
            {
                MCriteria.ReportParamsEx = _reportExcelForm.GetReportParams();
            }
        }

        /// <summary>
        /// Attached in Load. Disposes only the report forms that were actually created.
        /// </summary>
        private void Form_OnClose(object sender, FormClosedEventArgs e)
        {
            if (_reportForm != null)
            {
                _reportForm.Dispose();
            }

            if (_reportExcelForm != null)
            {
                _reportExcelForm.Dispose();
            }
        }

        private void buttonReportEx_Click(object sender, EventArgs e)
        {
            if (_reportExcelForm == null)
            {
                // Same lazy pattern as the reports button: first created with the current name and
                // the stored Excel parameters, then reused through SafeShow.
                _reportExcelForm = new ReportExcelModify();
                _reportExcelForm.Init(_textBoxName.Text, MCriteria.ReportParamsEx);
                _reportExcelForm.Show(Owner);
            }
            else
            {
                _reportExcelForm.SafeShow(_textBoxName.Text);
            }

        }
    }
}
