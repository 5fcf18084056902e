/*
 * A Windows Forms dialog checks a formula-based metric and saves it, with menus that insert
 * operators, functions and standard metric names into a formula text box. The constructor builds
 * the menus. On Load, the dialog fills the transaction-type list from the database and applies the
 * edited object's mask. Check, Save and OK all run CheckMetric, which loads the visible metrics,
 * packs them into parallel delimited strings and arrays for
 * BaseMetricsDictionary.InnerCheckMetrics, and then applies a name rule and a count limit. A save
 * happens only when that check returns an empty string, and the virtual members let derived
 * dialogs change saving, name checking and the metric set.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Branelix.Auxiliary;
using Branelix.Zalsazo.Client.Objects;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Objects;
using log4net;
using Branelix.Pelvono.GUI.Tools;
using System.Linq;

namespace Branelix.Pelvono.GUI.Dialogs.Editors
{
	/// <summary>
	/// Holds the mask state, the focused formula box and the edited object shared by the menu, list
	/// and button handlers below.
	/// </summary>
	public class CheckFormulaModify : Form
	{
	    /// <summary>
	    /// These names are used both to build the SELECT in GetAllMetrics and to read its rows in
	    /// CheckMetric, so a rename must stay valid as a database column.
	    /// </summary>
	    public const string IdColumn = "Metrics_ID";
        public const string TableId = "TableID";
        public const string MetricName = "MetricName";
        public const string CommentColumn = "cComment";
        public const string MaskColumn = "EvType";
        public const string FilterColumn = "Filter";
        public const string ResultType = "RESULTTYPE";
        public const string FormulaColumn = "Formula";
        public const string FormatColumn = "Format";
        public const string NeedColumn = "Need";

        /// <summary>
        /// Bit mask of the checked transaction types. The ItemCheck handler rebuilds it, and the
        /// EvType property reads and sets it.
        /// </summary>
        private int _mEvType;
        protected Button ButtonCheck;
		protected MainMenu MainMenu1;
		private MenuItem _menuItem1;
		private MenuItem _menuItem2;
		private MenuItem _menuItem3;
		private MenuItem _menuItem4;
		private MenuItem _menuItem5;
		private MenuItem _menuItem6;
		private MenuItem _menuItem7;
		private MenuItem _menuItem8;
		private MenuItem _menuItem9;
		private MenuItem _menuItem10;
		private MenuItem _menuItem11;
		private MenuItem _menuItem12;
		private MenuItem _menuItem13;
		private MenuItem _menuItem14;
		private MenuItem _menuItem15;
		private MenuItem _menuItem16;
		private MenuItem _menuItem17;
		private MenuItem _menuItem18;
		private MenuItem _menuItem19;
		private MenuItem _menuItem20;
		private MenuItem _menuItem21;
		private MenuItem _menuItem22;
		private MenuItem _menuItem23;
		private MenuItem _menuItem24;
		private MenuItem _menuItem25;
		private MenuItem _menuItem26;
		private MenuItem _menuItem27;
		private MenuItem _menuItem28;
		private MenuItem _menuItem29;
		private MenuItem _menuItem30;
		private MenuItem _menuItem31;
		private MenuItem _menuItem32;
		private MenuItem _menuItem33;
		private MenuItem _menuItem34;
		private MenuItem _menuItem35;
		private MenuItem _menuItem36;
		private MenuItem _menuItem41;
		private MenuItem _menuItem42;
        private System.ComponentModel.IContainer components;
        protected Button ButtonSave;
        protected Panel Panel1;
        protected GroupBox GroupBoxOutput;
        protected TextBox TextBoxOutput;
        protected GroupBox GroupBoxEvType;
        protected CheckedListBox CheckedListBoxEvType;
        protected Button ButtonCancel;
        protected Button ButtonOk;
        /// <summary>
        /// Stays null until InitTransactionTypes runs on Load. The ItemCheck handler and the EvType
        /// setter both index it and need it filled first.
        /// </summary>
        protected int[] TransType = null;
        /// <summary>
        /// Starts false and is reset to false on every reload of the type list, so checks normally
        /// update the mask.
        /// </summary>
        protected bool TransactionTypesListItemCheckIgnore = false;
        /// <summary>
        /// Null when the parameterless constructor is used, and then Initialize skips Init.
        /// </summary>
        protected ModifyObject MObject = null;
        /// <summary>
        /// The formula box that menu inserts go into. TextBoxFocusEnter sets it.
        /// </summary>
        protected TextBox InFocus = null;
		public CheckFormulaModify()
		{

			InitializeComponent();

		    var metricnames = BaseMetricsDictionary.GetMetricsByDefaultTable("");
            var metricnameslist = metricnames.ToList();
            // Sorting with the default string comparer makes the menu list names in order,
            // whatever order the dictionary returns them in.
            metricnameslist.Sort();
            for (int i = 0; i < metricnameslist.Count; i++)
            {
                MenuItem mi = new MenuItem();
                // Generated items continue numbering after the designer's indices. Each one
                // inserts its own text through Operation_2_Click.
                mi.Index = i + 43;
                mi.Text = metricnameslist[i];
                mi.Click += new EventHandler(this.Operation_2_Click);
                _menuItem42.MenuItems.Add(mi);
            }
		}
		
		/// <summary>
		/// Chaining to this() builds all menus first. MObject is only stored here, and Init reads
		/// it later, from the Load handler.
		/// </summary>
		public CheckFormulaModify(ModifyObject mObject): this()
		{
		    MObject = mObject;
		}

		private void CheckFormulaModify_Load(object sender, EventArgs e)
		{
		    // Skips the database calls when the form is shown in the designer.
		    if (DesignMode)
                return;

            Initialize();
		}

        /// <summary>
        /// Types must load before Init, because Init sets EvType, which indexes TransType by list
        /// position.
        /// </summary>
        protected void Initialize()
        {
            InitTransactionTypes();
            if (MObject != null)
                Init();
        }

        private void InitTransactionTypes()
        {
            SqlBranch branch = new SqlBranch(@"SELECT TRANSTYPE,TRANSNAME FROM FRC_TRANSACTIONTYPES order by TRANSTYPE",
                                             new string[] { "TRANSTYPE", "TRANSNAME" },
                                             new Type[] { typeof(int), typeof(string) });
            DbResponse response = Tools.GlobalSettings.Sdbc.SendRequest(new XmlRequest(branch, Tools.GlobalSettings.UniversalFormId));
            DataTable result = response.Table;
            CheckedListBoxEvType.Items.Clear();  
            // TransType is indexed in parallel with the list items, so position i in the list maps
            // to TransType[i]. The rows are ordered by TRANSTYPE, and reloading replaces the
            // designer's placeholder items.
            TransType = new int[result.Rows.Count];
            TransactionTypesListItemCheckIgnore = false;
            for (int i = 0; i < result.Rows.Count; i++)
            {
                CheckedListBoxEvType.Items.Add(result.Rows[i]["TRANSNAME"]);
                TransType[i] = (int)result.Rows[i]["TRANSTYPE"];
            }
        }

        /// <summary>
        /// The components container owns MainMenu1, because the menu was created with it, so
        /// disposing the container also releases the menu.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The order in each AddRange sets the menu order, and each leaf item is
        /// wired either to Operation_2_Click, which inserts its text, or to Functions_Click, which
        /// inserts it as a call.
        /// </summary>
        private void InitializeComponent()
        {            
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CheckFormulaModify));
            this.ButtonCheck = new System.Windows.Forms.Button();
            this.MainMenu1 = new System.Windows.Forms.MainMenu(this.components);
            this._menuItem42 = new System.Windows.Forms.MenuItem();
            this._menuItem1 = new System.Windows.Forms.MenuItem();
            this._menuItem3 = new System.Windows.Forms.MenuItem();
            this._menuItem4 = new System.Windows.Forms.MenuItem();
            this._menuItem5 = new System.Windows.Forms.MenuItem();
            this._menuItem6 = new System.Windows.Forms.MenuItem();
            this._menuItem41 = new System.Windows.Forms.MenuItem();
            this._menuItem2 = new System.Windows.Forms.MenuItem();
            this._menuItem18 = new System.Windows.Forms.MenuItem();
            this._menuItem19 = new System.Windows.Forms.MenuItem();
            this._menuItem20 = new System.Windows.Forms.MenuItem();
            this._menuItem21 = new System.Windows.Forms.MenuItem();
            this._menuItem22 = new System.Windows.Forms.MenuItem();
            this._menuItem7 = new System.Windows.Forms.MenuItem();
            this._menuItem8 = new System.Windows.Forms.MenuItem();
            this._menuItem9 = new System.Windows.Forms.MenuItem();
            this._menuItem10 = new System.Windows.Forms.MenuItem();
            this._menuItem11 = new System.Windows.Forms.MenuItem();
            this._menuItem12 = new System.Windows.Forms.MenuItem();
            this._menuItem13 = new System.Windows.Forms.MenuItem();
            this._menuItem14 = new System.Windows.Forms.MenuItem();
            this._menuItem15 = new System.Windows.Forms.MenuItem();
            this._menuItem16 = new System.Windows.Forms.MenuItem();
            this._menuItem17 = new System.Windows.Forms.MenuItem();
            this._menuItem23 = new System.Windows.Forms.MenuItem();
            this._menuItem24 = new System.Windows.Forms.MenuItem();
            this._menuItem25 = new System.Windows.Forms.MenuItem();
            this._menuItem26 = new System.Windows.Forms.MenuItem();
            this._menuItem27 = new System.Windows.Forms.MenuItem();
            this._menuItem28 = new System.Windows.Forms.MenuItem();
            this._menuItem29 = new System.Windows.Forms.MenuItem();
            this._menuItem30 = new System.Windows.Forms.MenuItem();
            this._menuItem31 = new System.Windows.Forms.MenuItem();
            this._menuItem32 = new System.Windows.Forms.MenuItem();
            this._menuItem33 = new System.Windows.Forms.MenuItem();
            this._menuItem34 = new System.Windows.Forms.MenuItem();
            this._menuItem35 = new System.Windows.Forms.MenuItem();
            this._menuItem36 = new System.Windows.Forms.MenuItem();
            this.ButtonSave = new System.Windows.Forms.Button();
            this.Panel1 = new System.Windows.Forms.Panel();
            this.GroupBoxEvType = new System.Windows.Forms.GroupBox();
            this.CheckedListBoxEvType = new System.Windows.Forms.CheckedListBox();
            this.GroupBoxOutput = new System.Windows.Forms.GroupBox();
            this.TextBoxOutput = new System.Windows.Forms.TextBox();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.ButtonOk = new System.Windows.Forms.Button();
            this.Panel1.SuspendLayout();
            this.GroupBoxEvType.SuspendLayout();
            this.GroupBoxOutput.SuspendLayout();
            this.SuspendLayout();
            // 
            // ButtonCheck
            // 
            this.ButtonCheck.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ButtonCheck.Location = new System.Drawing.Point(8, 124);
            this.ButtonCheck.Name = "ButtonCheck";
            this.ButtonCheck.Size = new System.Drawing.Size(152, 24);
            this.ButtonCheck.TabIndex = 4;
            this.ButtonCheck.Text = "Проверить правильность";
            this.ButtonCheck.Click += new System.EventHandler(this.buttonCheck_Click);
            // 
            // MainMenu1
            // 
            this.MainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._menuItem42,
            this._menuItem1,
            this._menuItem2,
            this._menuItem7,
            this._menuItem11,
            this._menuItem23,
            this._menuItem31});
            // 
            // _menuItem42
            // 
            this._menuItem42.Index = 0;
            this._menuItem42.Text = "Стандартные метрики";
            // 
            // _menuItem1
            // 
            this._menuItem1.Index = 1;
            this._menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._menuItem3,
            this._menuItem4,
            this._menuItem5,
            this._menuItem6,
            this._menuItem41});
            this._menuItem1.Text = "Операции";
            // 
            // _menuItem3
            // 
            this._menuItem3.Index = 0;
            this._menuItem3.Text = "+";
            this._menuItem3.Click += new System.EventHandler(this.Operation_2_Click);
            // 
            // _menuItem4
            // 
            this._menuItem4.Index = 1;
            this._menuItem4.Text = "--";
            this._menuItem4.Click += new System.EventHandler(this.Operation_2_Click);
            // 
            // _menuItem5
            // 
            this._menuItem5.Index = 2;
            this._menuItem5.Text = "*";
            this._menuItem5.Click += new System.EventHandler(this.Operation_2_Click);
            // 
            // _menuItem6
            // 
            this._menuItem6.Index = 3;
            this._menuItem6.Text = "/";
            this._menuItem6.Click += new System.EventHandler(this.Operation_2_Click);
            // 
            // _menuItem41
            // 
            this._menuItem41.Index = 4;
            this._menuItem41.Text = ":=";
            this._menuItem41.Click += new System.EventHandler(this.Operation_2_Click);
            // 
            // _menuItem2
            // 
            this._menuItem2.Index = 2;
            this._menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._menuItem18,
            this._menuItem19,
            this._menuItem20,
            this._menuItem21,
            this._menuItem22});
            this._menuItem2.Text = "Функции";
            // 
            // _menuItem18
            // 
            this._menuItem18.Index = 0;
            this._menuItem18.Text = "КОРЕНЬ";
            this._menuItem18.Click += new System.EventHandler(this.Functions_Click);
            // 
            // _menuItem19
            // 
            this._menuItem19.Index = 1;
            this._menuItem19.Text = "КВАДРАТ";
            this._menuItem19.Click += new System.EventHandler(this.Functions_Click);
            // 
            // _menuItem20
            // 
            this._menuItem20.Index = 2;
            this._menuItem20.Text = "МОДУЛЬ";
            this._menuItem20.Click += new System.EventHandler(this.Functions_Click);
            // 
            // _menuItem21
            // 
            this._menuItem21.Index = 3;
            this._menuItem21.Text = "МИНИМУМ";
            this._menuItem21.Click += new System.EventHandler(this.Functions_Click);
            // 
            // _menuItem22
            // 
            this._menuItem22.Index = 4;
            this._menuItem22.Text = "МАКСИМУМ";
            this._menuItem22.Click += new System.EventHandler(this.Functions_Click);
            // 
            // _menuItem7
            // 
            this._menuItem7.Index = 3;
            this._menuItem7.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._menuItem8,
            this._menuItem9,
            this._menuItem10});
            this._menuItem7.Text = "Булевы операции";
            // 
            // _menuItem8
            // 
            this._menuItem8.Index = 0;
            this._menuItem8.Text = "И";
            this._menuItem8.Click += new System.EventHandler(this.Operation_2_Click);
            // 
            // _menuItem9
            // 
            this._menuItem9.Index = 1;
            this._menuItem9.Text = "ИЛИ";
            this._menuItem9.Click += new System.EventHandler(this.Operation_2_Click);
            // 
            // _menuItem10
            // 
            this._menuItem10.Index = 2;
            this._menuItem10.Text = "НЕ";
            this._menuItem10.Click += new System.EventHandler(this.Operation_2_Click);
            // 
            // _menuItem11
            // 
            this._menuItem11.Index = 4;
            this._menuItem11.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._menuItem12,
            this._menuItem13,
            this._menuItem14,
            this._menuItem15,
            this._menuItem16,
            this._menuItem17});
            this._menuItem11.Text = "Операции сравнения";
            // 
            // _menuItem12
            // 
            this._menuItem12.Index = 0;
            this._menuItem12.Text = "=";
            this._menuItem12.Click += new System.EventHandler(this.Operation_2_Click);
            // 
            // _menuItem13
            // 
            this._menuItem13.Index = 1;
            this._menuItem13.Text = "<>";
            this._menuItem13.Click += new System.EventHandler(this.Operation_2_Click);
            // 
            // _menuItem14
            // 
            this._menuItem14.Index = 2;
            this._menuItem14.Text = "<";
            this._menuItem14.Click += new System.EventHandler(this.Operation_2_Click);
            // 
            // _menuItem15
            // 
            this._menuItem15.Index = 3;
            this._menuItem15.Text = ">";
            this._menuItem15.Click += new System.EventHandler(this.Operation_2_Click);
            // 
            // _menuItem16
            // 
            this._menuItem16.Index = 4;
            this._menuItem16.Text = "<=";
            this._menuItem16.Click += new System.EventHandler(this.Operation_2_Click);
            // 
            // _menuItem17
            // 
            this._menuItem17.Index = 5;
            this._menuItem17.Text = ">=";
            this._menuItem17.Click += new System.EventHandler(this.Operation_2_Click);
            // 
            // _menuItem23
            // 
            this._menuItem23.Index = 5;
            this._menuItem23.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._menuItem24,
            this._menuItem25,
            this._menuItem26,
            this._menuItem27,
            this._menuItem28,
            this._menuItem29,
            this._menuItem30});
            this._menuItem23.Text = "Приведение типов";
            // 
            // _menuItem24
            // 
            this._menuItem24.Index = 0;
            this._menuItem24.Text = "СТРОКА";
            this._menuItem24.Click += new System.EventHandler(this.Functions_Click);
            // 
            // _menuItem25
            // 
            this._menuItem25.Index = 1;
            this._menuItem25.Text = "ЧИСЛО";
            this._menuItem25.Click += new System.EventHandler(this.Functions_Click);
            // 
            // _menuItem26
            // 
            this._menuItem26.Index = 2;
            this._menuItem26.Text = "ЦЕЛОЕ";
            this._menuItem26.Click += new System.EventHandler(this.Functions_Click);
            // 
            // _menuItem27
            // 
            this._menuItem27.Index = 3;
            this._menuItem27.Text = "ЦЕНА";
            this._menuItem27.Click += new System.EventHandler(this.Functions_Click);
            // 
            // _menuItem28
            // 
            this._menuItem28.Index = 4;
            this._menuItem28.Text = "КОЛИЧЕСТВО";
            this._menuItem28.Click += new System.EventHandler(this.Functions_Click);
            // 
            // _menuItem29
            // 
            this._menuItem29.Index = 5;
            this._menuItem29.Text = "ДРОБКОЛИЧЕСТВО";
            this._menuItem29.Click += new System.EventHandler(this.Functions_Click);
            // 
            // _menuItem30
            // 
            this._menuItem30.Index = 6;
            this._menuItem30.Text = "ДЕНЬГИ";
            this._menuItem30.Click += new System.EventHandler(this.Functions_Click);
            // 
            // _menuItem31
            // 
            this._menuItem31.Index = 6;
            this._menuItem31.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._menuItem32,
            this._menuItem33,
            this._menuItem34,
            this._menuItem35,
            this._menuItem36});
            this._menuItem31.Text = "Функции от времени";
            // 
            // _menuItem32
            // 
            this._menuItem32.Index = 0;
            this._menuItem32.Text = "СКОЛЬКО";
            this._menuItem32.Click += new System.EventHandler(this.Operation_2_Click);
            // 
            // _menuItem33
            // 
            this._menuItem33.Index = 1;
            this._menuItem33.Text = "МИНПОВСЕМ";
            this._menuItem33.Click += new System.EventHandler(this.Functions_Click);
            // 
            // _menuItem34
            // 
            this._menuItem34.Index = 2;
            this._menuItem34.Text = "МАКСПОВСЕМ";
            this._menuItem34.Click += new System.EventHandler(this.Functions_Click);
            // 
            // _menuItem35
            // 
            this._menuItem35.Index = 3;
            this._menuItem35.Text = "СУММА";
            this._menuItem35.Click += new System.EventHandler(this.Functions_Click);
            // 
            // _menuItem36
            // 
            this._menuItem36.Index = 4;
            this._menuItem36.Text = "СРЕДНЕЕ";
            this._menuItem36.Click += new System.EventHandler(this.Functions_Click);
            // 
            // ButtonSave
            // 
            this.ButtonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ButtonSave.Location = new System.Drawing.Point(164, 124);
            this.ButtonSave.Name = "ButtonSave";
            this.ButtonSave.Size = new System.Drawing.Size(80, 24);
            this.ButtonSave.TabIndex = 7;
            this.ButtonSave.Text = "Сохранить";
            this.ButtonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // Panel1
            // 
            this.Panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.Panel1.Controls.Add(this.GroupBoxEvType);
            this.Panel1.Location = new System.Drawing.Point(0, 0);
            this.Panel1.Name = "Panel1";
            this.Panel1.Size = new System.Drawing.Size(784, 16);
            this.Panel1.TabIndex = 8;
            // 
            // GroupBoxEvType
            // 
            this.GroupBoxEvType.Controls.Add(this.CheckedListBoxEvType);
            this.GroupBoxEvType.Location = new System.Drawing.Point(0, 0);
            this.GroupBoxEvType.Name = "GroupBoxEvType";
            this.GroupBoxEvType.Size = new System.Drawing.Size(160, 160);
            this.GroupBoxEvType.TabIndex = 0;
            this.GroupBoxEvType.TabStop = false;
            this.GroupBoxEvType.Text = "Маска";
            // 
            // CheckedListBoxEvType
            // 
            this.CheckedListBoxEvType.CheckOnClick = true;
            this.CheckedListBoxEvType.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CheckedListBoxEvType.Items.AddRange(new object[] {
            "Заявка",
            "Cнятие",
            "Сделка",
            "Сигнал",
            "Управляющее событие",
            "Открытие цены"});
            this.CheckedListBoxEvType.Location = new System.Drawing.Point(3, 16);
            this.CheckedListBoxEvType.Name = "CheckedListBoxEvType";
            this.CheckedListBoxEvType.Size = new System.Drawing.Size(154, 141);
            this.CheckedListBoxEvType.TabIndex = 0;
            this.CheckedListBoxEvType.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxEvType_ItemCheck);
            // 
            // GroupBoxOutput
            // 
            this.GroupBoxOutput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.GroupBoxOutput.Controls.Add(this.TextBoxOutput);
            this.GroupBoxOutput.Location = new System.Drawing.Point(0, 16);
            this.GroupBoxOutput.Name = "GroupBoxOutput";
            this.GroupBoxOutput.Size = new System.Drawing.Size(784, 104);
            this.GroupBoxOutput.TabIndex = 9;
            this.GroupBoxOutput.TabStop = false;
            this.GroupBoxOutput.Text = "Сообщения о проверке";
            // 
            // TextBoxOutput
            // 
            this.TextBoxOutput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TextBoxOutput.Location = new System.Drawing.Point(3, 16);
            this.TextBoxOutput.Multiline = true;
            this.TextBoxOutput.Name = "TextBoxOutput";
            this.TextBoxOutput.ReadOnly = true;
            this.TextBoxOutput.Size = new System.Drawing.Size(778, 85);
            this.TextBoxOutput.TabIndex = 0;
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Location = new System.Drawing.Point(704, 124);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(75, 23);
            this.ButtonCancel.TabIndex = 10;
            this.ButtonCancel.Text = "Отмена";
            this.ButtonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // ButtonOk
            // 
            this.ButtonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonOk.Location = new System.Drawing.Point(624, 124);
            this.ButtonOk.Name = "ButtonOk";
            this.ButtonOk.Size = new System.Drawing.Size(75, 23);
            this.ButtonOk.TabIndex = 11;
            this.ButtonOk.Text = "OK";
            this.ButtonOk.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // CheckFormulaModify
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.ButtonCancel;
            this.ClientSize = new System.Drawing.Size(784, 153);
            this.Controls.Add(this.ButtonOk);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.GroupBoxOutput);
            this.Controls.Add(this.Panel1);
            this.Controls.Add(this.ButtonSave);
            this.Controls.Add(this.ButtonCheck);
            this.Icon = FormUtils.DefaultFormIcon;
            this.Menu = this.MainMenu1;
            this.Name = "CheckFormulaModify";
            this.Text = "Проверка формул";
            this.Load += new System.EventHandler(this.CheckFormulaModify_Load);
            this.Panel1.ResumeLayout(false);
            this.GroupBoxEvType.ResumeLayout(false);
            this.GroupBoxOutput.ResumeLayout(false);
            this.GroupBoxOutput.PerformLayout();
            this.ResumeLayout(false);
        }

        private void Init()
        {
            // Only a MetricData carries a mask. For any other object, the mask stays at its
            // current value.
            if (MObject is MetricData)
            {
                // An empty EvType string on the metric means no types are checked. Any other value
                // must parse as an integer, or Convert.ToInt32 throws.
                if (((MetricData)MObject).EvType=="") 
                    EvType = 0;
                else
                    EvType = Convert.ToInt32(((MetricData)MObject).EvType);
            }
        }

        /// <summary>
        /// Runs only after CheckMetric has returned an empty string. If MObject.Save throws, the
        /// exception leaves this method before the success message is written.
        /// </summary>
        protected virtual void Save()
        {
            MObject.Save(false);
            TextBoxOutput.Text = "Объект успешно сохранен.";
        }

		/// <summary>
		/// Reports the check result without saving, and an empty result is shown as a success
		/// message.
		/// </summary>
		protected virtual void buttonCheck_Click(object sender, EventArgs e)
		{
            String result = CheckMetric();
		    
            if (result == "")
                result = "Проверка прошла успешно.";
            
            // The output box is multiline and needs "\r\n" to break lines.
            TextBoxOutput.Text = result.Replace("\n","\r\n");
		}

        /// <summary>
        /// Highlights the active formula box white and greys the previous one. Operation and
        /// function menus insert only into this box, and do nothing while it is null.
        /// </summary>
        protected void TextBoxFocusEnter(TextBox newTb)
        {
            if (InFocus != null)
            {
                InFocus.BackColor = Color.LightGray;
            }
            InFocus = newTb;
            if (InFocus != null)
            {
                InFocus.BackColor = Color.White;
            }
        }

        /// <summary>
        /// Shared by the arithmetic, boolean, comparison and СКОЛЬКО items and by every generated
        /// metric-name item. Any selected text is kept, because the insert happens at
        /// SelectionStart and ignores the selection length.
        /// </summary>
        private void Operation_2_Click(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                if (InFocus != null)
                {
                    String text = InFocus.Text;
                    // The "--" menu entry inserts a single minus sign. Every other operator is
                    // inserted exactly as its menu text.
                    int pos = InFocus.SelectionStart;
                    if (menuItem.Text == "--")
                    {
                        // Inserts at the caret and moves the caret past the inserted text, so
                        // repeated inserts chain after each other.
                        InFocus.Text = text.Insert(pos, "-");
                        InFocus.SelectionStart = pos + 1;
                    }
                    else
                    {
                        // Setting Text resets the caret, which is why SelectionStart is set again
                        // afterwards. For example, text "AB" with the caret at 1 and "+" becomes
                        // "A+B" with the caret at 2.
                        InFocus.Text = text.Insert(pos, menuItem.Text);
                        InFocus.SelectionStart = pos + menuItem.Text.Length;
                    }
                }
            }
        }

        /// <summary>
        /// Hides the price, quantity and money casts in the type-conversion menu. The items are
        /// matched by their exact text.
        /// </summary>
        protected void HideSomeMenuItems()
        {
            String[] ToHide = new string[] {"КОЛИЧЕСТВО", "ЦЕНА", "ДЕНЬГИ"};
            foreach (MenuItem mi in _menuItem23.MenuItems)
            {
                foreach (String hide in ToHide)
                {
                    if (mi.Text.CompareTo(hide) == 0)
                    {
                        mi.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Used by the function, type-conversion and time-function items, except СКОЛЬКО, which
        /// inserts bare text.
        /// </summary>
        private void Functions_Click(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;         
            if (menuItem != null)
            {
                if (InFocus != null)
                {
                    String text = InFocus.Text;
                    // Spaces around the inserted function and its empty parentheses keep it apart
                    // from neighbouring tokens.
                    int pos = InFocus.SelectionStart;
                    InFocus.Text = text.Insert(pos, " "+menuItem.Text + "() ");
                    // The +4 covers the leading space, both parentheses and the trailing space, so
                    // the caret lands after the trailing space, not inside the parentheses. For
                    // example, text "X" with the caret at 1 and МОДУЛЬ becomes "X МОДУЛЬ() " with
                    // the caret at 11, its end.
                    InFocus.SelectionStart = pos + menuItem.Text.Length + 4;
                }
            }
        }
       
        /// <summary>
        /// Leaves the dialog open whether or not the save happened.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            CheckAndSave();   
        }

        /// <summary>
        /// The dialog closes with OK only after a successful save. On failure it stays open,
        /// showing the messages.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (CheckAndSave())
            {
                DialogResult = DialogResult.OK;
                Close();
            }    
        }

        /// <summary>
        /// The designer also makes this the form's CancelButton, so pressing Esc follows the same
        /// path.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();   
        }

        /// <summary>
        /// Saves only when the check returns an empty string. Otherwise the messages are shown in a
        /// dialog and in the output box. Returns whether the save happened.
        /// </summary>
        private bool CheckAndSave()
        {
            String result = CheckMetric();
            if (result == "")
            {
                Save();
                return true;
            }

            MessageBox.Show(result, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            TextBoxOutput.Text = result.Replace("\n", "\r\n");
            return false;
        }
        
        /// <summary>
        /// Every name passes by default; derived dialogs override this to enforce unique names.
        /// </summary>
        protected virtual bool UniqueName(String bimNames)
        {
            return true;
        }

        /// <summary>
        /// For example, with TransType {1, 2, 4}, item 1 already checked and the user checking item
        /// 2, the mask becomes 2 | 4 = 6.
        /// </summary>
        protected virtual void checkedListBoxEvType_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Setting this flag makes the handler leave the stored mask untouched.
            if (!TransactionTypesListItemCheckIgnore)
            {
                _mEvType = 0;
                // ItemCheck fires before the item's state changes. The clicked row's new state is
                // taken from e.NewValue, and the other rows are read from the list. Checked types
                // are ORed together, so TransType values act as bit flags.
                for (int i = 0; i < TransType.Length; i++)
                {
                    if (i == e.Index)
                    {
                        if (e.NewValue == CheckState.Checked) _mEvType |= TransType[i];
                    }
                    else
                    {
                        if (CheckedListBoxEvType.GetItemChecked(i)) _mEvType |= TransType[i];
                    }
                }
            }
        }

        /// <summary>
        /// CheckMetric needs the returned table to have all nine selected columns plus a bool Need
        /// column, so an override must keep that shape.
        /// </summary>
        protected virtual DataTable GetAllMetrics()
        {
            // Loads the user's own metrics plus all official ones. The column list and the type
            // array below must stay in the same order as this SELECT.
            string sql = string.Format(@"SELECT {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {9} FROM FRC_METRICS WHERE AuthorID = {8} OR is_official>0 ORDER BY is_official",
                                                       IdColumn, TableId, MetricName, CommentColumn, MaskColumn, FilterColumn, FormulaColumn, FormatColumn, GlobalSettings.UserId, ResultType);

            string[] columns = new string[]
                                   {
                                       IdColumn,
                                       TableId,
                                       MetricName,
                                       CommentColumn,
                                       MaskColumn,
                                       FilterColumn,
                                       FormulaColumn,
                                       FormatColumn,
                                        ResultType
                                   };

            Type[] types = new Type[]
                                {
                                    typeof (int),
                                    typeof(int),
                                    typeof (string),
                                    typeof(string),
                                    typeof (int),
                                    typeof (String),
                                    typeof (String),
                                    typeof (String),
                                    typeof (int)
                                };


            SqlBranch allMetrics = new SqlBranch(sql, columns, types);
            XmlRequest req1 = new XmlRequest(new[] { allMetrics }, GlobalSettings.UniversalFormId, "0");
            DataTable tableMetrics = GlobalSettings.Sdbc.SendRequest(req1).Table;
            // Adds a Need column set to false for every row. CheckMetric reads it as 0 or 1 for
            // the checker.
            tableMetrics.Columns.Add(NeedColumn, typeof(bool));
            foreach (DataRow row in tableMetrics.Rows)
            {
                row[NeedColumn] = false;
            }

            return tableMetrics;
        }

        /// <summary>
        /// Returns an empty string when the metric set passes. Otherwise it returns the message to
        /// show, and a load failure returns the exception message.
        /// </summary>
        private String CheckMetric()
        {
            DataTable tableMetrics;
            // A failure while loading metrics is reported as the check result, so the save does
            // not happen.
            try
            {
                tableMetrics = GetAllMetrics();
            }
            catch (Exception e)
            {
                return e.Message; 
            }
            string inputNames = "";
            int[] ResultType = new int[tableMetrics.Rows.Count];
            string input = "";
            string filter = "";
            int[] evType = new int[tableMetrics.Rows.Count];
            int[] Tables = new int[tableMetrics.Rows.Count];
            int[] Need = new int[tableMetrics.Rows.Count];
            for (int i = 0; i < tableMetrics.Rows.Count; i++)
            {
                // Each value is followed by "\r", so the strings end with a trailing delimiter.
                // Metrics "A" and "B" give "A\rB\r".
                inputNames += (string) tableMetrics.Rows[i][MetricName] + "\r";
                ResultType[i] = (int) tableMetrics.Rows[i][CheckFormulaModify.ResultType];
                input += (string) tableMetrics.Rows[i][FormulaColumn] + "\r";
                filter += (string) tableMetrics.Rows[i][FilterColumn] + "\r";
                // An empty mask column counts as 0, which means no event types.
                evType[i] = (tableMetrics.Rows[i][MaskColumn].ToString()=="")?0:Convert.ToInt32(tableMetrics.Rows[i][MaskColumn].ToString());
                Tables[i] = (int)tableMetrics.Rows[i][TableId];
                // Every row loaded by GetAllMetrics has Need set to false, so this passes 0 unless
                // an override sets it otherwise.
                Need[i] = (bool)tableMetrics.Rows[i][NeedColumn] ? 1 : 0;
            }

            bool OutOfRange = true;
            String status = "";
            String bimNames = "";
            // Pre-fills both ref strings with 10000 characters before the call. Any output the
            // check writes into them therefore has that much room to work with.
            for (int i = 0; i < 10000; i++)
                status += "a";
            for (int i = 0; i < 10000; i++)
                bimNames += "a";
          
            // The metric count and each delimited string or array must describe the same rows in
            // the same order. Names, formulas and filters are joined with "\r" in row order, and
            // the arrays are indexed by that row.
            BaseMetricsDictionary.InnerCheckMetrics(tableMetrics.Rows.Count, inputNames, ResultType, input,
                                                    filter, evType,  Tables, Need, ref bimNames, ref status, ref OutOfRange);

            // UniqueName receives the string that InnerCheckMetrics filled through bimNames. A
            // failed name check replaces any earlier status, and the limit check below can replace
            // it again.
            if (!UniqueName(bimNames))
                status = "Метрика с таким именем уже существует";

            // Criteria count toward the same limit as metrics, so they are loaded even when the
            // metric check passed.
            DataTable tableCriteria = DatabaseObjects.GetAllCriteria();
            // Each criterion counts as four metrics against the limit of 2000. For example, 1900
            // metrics and 30 criteria give 1900 + 120 = 2020, which is over the limit.
            if (tableMetrics.Rows.Count + 4 * tableCriteria.Rows.Count > 2000)
                status = "На данный момент создано (или в процессе создания) " +
                        (tableMetrics.Rows.Count + 4*tableCriteria.Rows.Count) + ", что превышает максимальное число метрик: " +
                        2000;

            // Because status starts as 10000 characters, an empty result here means
            // InnerCheckMetrics wrote an empty status and neither later rule replaced it.
            return status;
        }

        /// <summary>
        /// The getter returns the mask built by the last ItemCheck or set by the setter.
        /// </summary>
        protected int EvType
        {
            get { return _mEvType; }
            set
            {
                // Clears the mask before the loop because each SetItemChecked raises ItemCheck,
                // which rebuilds _mEvType from the checkboxes. The final value is stored only
                // after all boxes are set. Requires TransType to hold at least as many entries as
                // the list has items.
                _mEvType = 0;
                for (int i = 0; i < CheckedListBoxEvType.Items.Count; i++)
                    CheckedListBoxEvType.SetItemChecked(i, (value & TransType[i]) != 0);
                _mEvType = value;
            }
        }
    }
}
