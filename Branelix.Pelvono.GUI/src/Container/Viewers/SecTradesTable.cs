/*
 * Shows asks, bids and trades for one time slice of a data object in three read-only grids, with a
 * transaction log above them and a status bar below. SetNode binds the data and params, and
 * UpdateTabPage_1 pushes fresh tables, log lines, the highlighted trade and the slice time into
 * the controls. The mode check box, the date-time dialog and trade double-clicks each change
 * CurData, CurTime or CurEventId in the shared params, then call CountData before refreshing.
 * Splitter and resize handlers keep the params' percentage sizes in step with the layout, using
 * one flag so the two do not feed each other.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Branelix.Auxiliary;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using System.Data;
using log4net;
using System.Reflection;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Data;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Syncfusion.Grouping;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Grid.Grouping;

namespace Branelix.Pelvono.GUI.Container.Viewers
{
    /// <summary>
    /// A view over a SecTableData object and its SecTradeTableParams; both are reached through
    /// casts of the base view's data and params, so SetNode must have run before any handler
    /// touches them.
    /// </summary>
    public class SecTradesTable : UpdatableView
    {
        #region Properties

        // ReSharper disable once InconsistentNaming
        private SecTableData SecData { get { return ao as SecTableData; } }
        // ReSharper disable once InconsistentNaming
        private SecTradeTableParams SecParams { get { return Params as SecTradeTableParams; } }

        #endregion

        #region Private Fields

        // ReSharper disable once InconsistentNaming
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        // ReSharper disable once InconsistentNaming
        private Panel _panel1;
        // ReSharper disable once InconsistentNaming
        private DataTable _asksDataTable;
        // ReSharper disable once InconsistentNaming
        private DataTable _bidsDataTable;
        // ReSharper disable once InconsistentNaming
        private DataTable _tradesDataTable;
        private System.ComponentModel.Container _components = null;
        /// <summary>
        /// Checked means online mode; changing it, from the user or from TurnOnMode, runs
        /// modeCheckBox_CheckedChanged.
        /// </summary>
        private CheckBox _modeCheckBox;
        // ReSharper disable once InconsistentNaming
        private Label _lastEventTime;
        /// <summary>
        /// One descriptor for the whole life of the view, attached to the trades grid in the
        /// constructor and re-pointed at a new ID on every refresh.
        /// </summary>
        private readonly GridConditionalFormatDescriptor _curEventRow = new GridConditionalFormatDescriptor();
        private Panel _panel6;
        private TextBox _tranLogText;
        private Panel _panel2;
        private Splitter _splitter1;
        private GroupBox _groupBox2;
        private Panel _panel3;
        private Splitter _splitter2;
        private GroupBox _groupBox3;
        private GroupBox _groupBox4;
        private Splitter _splitter3;
        protected Branelix.Tools.Components.TableControl.TableControl TradesTable;
        protected Branelix.Tools.Components.TableControl.TableControl BidsTable;
        protected Branelix.Tools.Components.TableControl.TableControl AsksTable;
        private CheckBox _checkBox1;
        private Button _butDateTime;

        private readonly MenuItem _menuItemDelimiter0 = new MenuItem();
        private readonly MenuItem _menuItemHistorical = new MenuItem();
        private readonly MenuItem _menuItemOnline = new MenuItem();

        /// <summary>
        /// Shared by the resize handler and the three splitter handlers: false only while SetSizes
        /// runs from a resize.
        /// </summary>
        private bool _raiseResize = true;

        #endregion

        #region Constructor

        public SecTradesTable()
        {
            InitializeComponent();
            ContextMenu = null;
            // The yellow format is registered once here; each refresh only changes its expression.
            _curEventRow.Appearance.AnyCell.BackColor = System.Drawing.Color.Yellow;     
            TradesTable.TableDescriptor.ConditionalFormats.Add(_curEventRow);
        }

        #endregion

        #region IOutputWindow methods

        /// <summary>
        /// The base call comes first; TreeNode and Params read below are the ones it was given.
        /// </summary>
        public override void SetNode(SystemStateNode node, BaseParams @params)
        {
            base.SetNode(node, @params);

            // Получение данных для данного вида
            var baseData = TreeNode.Data;
            // Missing node data returns quietly with nothing bound, unlike the exception below.
            if(baseData == null) return;
            // Data of any other type leaves ao unchanged, so the null check below only fires if no
            // SecTableData has been assigned.
            if(baseData is SecTableData) ao = baseData as SecTableData;
            if (ao == null)
            {
                ArgumentException ex =
                    new ArgumentException("Данные пусты (null), или не возможно их приведение к типу SecTableData");
                // Logged before throwing, so the failure is recorded even if the caller catches
                // it.
                log.Error(ex);
                throw ex;
            }

            SuspendLayout();
            _tranLogText.Visible = SecParams.VisualProperties.ShowTranLog;
            // If this changes the check state, checkBox1_CheckedChanged fires and writes the same
            // visibility and flag back, with no further effect.
            _checkBox1.Checked = SecParams.VisualProperties.ShowTranLog;

            // Sizes are applied before the grids are bound, inside the suspended layout, so that
            // the first layout pass uses the saved proportions.
            SetSizes();

            // CountData runs before CreateDs1 here and in every handler, and DataSetVariant1 must
            // exist before its tables are copied below.
            SecData.CountData();
            SecData.CreateDs1();

            // The grids are bound to copies so that later refreshes go through UpdateDataSource
            // rather than rebinding the source data set tables.
            _asksDataTable = ((DataTable) SecData.DataSetVariant1["Asks"]).Copy();
            _bidsDataTable = ((DataTable) SecData.DataSetVariant1["Bids"]).Copy();
            _tradesDataTable = ((DataTable) SecData.DataSetVariant1["Trades"]).Copy();

            AsksTable.DataSource = _asksDataTable;
            // Each grid gets its data before its saved description, so the description is applied
            // to real columns.
            AsksTable.ApplyDescription(SecParams.AsksTableDescription);

            BidsTable.DataSource = _bidsDataTable;
            BidsTable.ApplyDescription(SecParams.BidsTableDescription);

            TradesTable.DataSource = _tradesDataTable;
            TradesTable.ApplyDescription(SecParams.TradesTableDescription);

            // Rebuilds DataSetVariant1 a second time and pushes it through UpdateDataSource, the
            // same path later refreshes use.
            UpdateTabPage_1();
            ResumeLayout();
        }

        // ReSharper disable once InconsistentNaming
        private void UpdateTabPage_1()
        {
            SecData.CreateDs1();
            AsksTable.UpdateDataSource((DataTable) SecData.DataSetVariant1["Asks"]);
            BidsTable.UpdateDataSource((DataTable) SecData.DataSetVariant1["Bids"]);
            TradesTable.UpdateDataSource((DataTable) SecData.DataSetVariant1["Trades"]);

            _tranLogText.SuspendLayout();
            _tranLogText.Clear();
            // The TLog entry is a string array rather than a table, so it fills the text box line
            // by line.
            _tranLogText.Lines = (string[]) SecData.DataSetVariant1["TLog"];
            _tranLogText.ResumeLayout();

            // The highlight is a conditional format matched by the ID column, so changing
            // CurEventId only takes effect after this expression is rebuilt.
            _curEventRow.Expression = string.Format("[ID]={0}", SecParams.CurEventId);

            UpdateTime();
        }

        public override void RefreshAll()
        {
        }

        public override void RefreshNew()
        {
        }

        // ReSharper disable once InconsistentNaming
        protected override void OnUpdateData()
        {
            // Reads the same params as SecParams; CurVariant is set to 1 by secVariant1_Layout.
            int variant = (Params as SecTradeTableParams).CurVariant;

            // Only variant 1 has a refresh path; any other value leaves the view unchanged.
            if(variant == 1)
            {
                UpdateTabPage_1();
            }
        }

        /// <summary>
        /// The designer components container is released only on an explicit dispose, before the
        /// base class disposes the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(_components != null)
                {
                    _components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Designer Stuff

        /// <summary>
        /// Builds a bottom panel 48 px high with the date button, slice label and two check boxes,
        /// and a filling panel with the 64 px log docked at the top. Below the log, trades are
        /// docked right at 296 px, asks left at 128 px and bids fill the remainder, each pair
        /// separated by a splitter. Each grid sets ShowGroupDropArea and ShowFilterBar twice; the
        /// later assignment wins, so both are off. Only the trades grid gets click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this._panel1 = new System.Windows.Forms.Panel();
            this._butDateTime = new System.Windows.Forms.Button();
            this._checkBox1 = new System.Windows.Forms.CheckBox();
            this._modeCheckBox = new System.Windows.Forms.CheckBox();
            this._lastEventTime = new System.Windows.Forms.Label();
            this._panel6 = new System.Windows.Forms.Panel();
            this._splitter1 = new System.Windows.Forms.Splitter();
            this._panel2 = new System.Windows.Forms.Panel();
            this._panel3 = new System.Windows.Forms.Panel();
            this._groupBox4 = new System.Windows.Forms.GroupBox();
            this.BidsTable = new Branelix.Tools.Components.TableControl.TableControl();
            this._splitter3 = new System.Windows.Forms.Splitter();
            this._groupBox3 = new System.Windows.Forms.GroupBox();
            this.AsksTable = new Branelix.Tools.Components.TableControl.TableControl();
            this._splitter2 = new System.Windows.Forms.Splitter();
            this._groupBox2 = new System.Windows.Forms.GroupBox();
            this.TradesTable = new Branelix.Tools.Components.TableControl.TableControl();
            this._tranLogText = new System.Windows.Forms.TextBox();
            this._panel1.SuspendLayout();
            this._panel6.SuspendLayout();
            this._panel2.SuspendLayout();
            this._panel3.SuspendLayout();
            this._groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.BidsTable)).BeginInit();
            this._groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AsksTable)).BeginInit();
            this._groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TradesTable)).BeginInit();
            this.SuspendLayout();
            // 
            // _panel1
            // 
            this._panel1.Controls.Add(this._butDateTime);
            this._panel1.Controls.Add(this._checkBox1);
            this._panel1.Controls.Add(this._modeCheckBox);
            this._panel1.Controls.Add(this._lastEventTime);
            this._panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._panel1.Location = new System.Drawing.Point(0, 392);
            this._panel1.Name = "_panel1";
            this._panel1.Size = new System.Drawing.Size(840, 48);
            this._panel1.TabIndex = 3;
            // 
            // _butDateTime
            // 
            this._butDateTime.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this._butDateTime.Location = new System.Drawing.Point(12, 12);
            this._butDateTime.Name = "_butDateTime";
            this._butDateTime.Size = new System.Drawing.Size(116, 23);
            this._butDateTime.TabIndex = 13;
            this._butDateTime.Text = "Дата и время";
            this._butDateTime.Click += new System.EventHandler(this.butDateTime_Click);
            // 
            // _checkBox1
            // 
            this._checkBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._checkBox1.Location = new System.Drawing.Point(724, 8);
            this._checkBox1.Name = "_checkBox1";
            this._checkBox1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this._checkBox1.Size = new System.Drawing.Size(108, 16);
            this._checkBox1.TabIndex = 12;
            this._checkBox1.Text = "Лог транзакций";
            this._checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // _modeCheckBox
            // 
            this._modeCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._modeCheckBox.Location = new System.Drawing.Point(768, 28);
            this._modeCheckBox.Name = "_modeCheckBox";
            this._modeCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this._modeCheckBox.Size = new System.Drawing.Size(64, 16);
            this._modeCheckBox.TabIndex = 10;
            this._modeCheckBox.Text = "Онлайн";
            this._modeCheckBox.CheckedChanged += new System.EventHandler(this.modeCheckBox_CheckedChanged);
            // 
            // _lastEventTime
            // 
            this._lastEventTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._lastEventTime.Location = new System.Drawing.Point(136, 12);
            this._lastEventTime.Name = "_lastEventTime";
            this._lastEventTime.Size = new System.Drawing.Size(220, 24);
            this._lastEventTime.TabIndex = 9;
            this._lastEventTime.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // _panel6
            // 
            this._panel6.Controls.Add(this._splitter1);
            this._panel6.Controls.Add(this._panel2);
            this._panel6.Controls.Add(this._tranLogText);
            this._panel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this._panel6.Location = new System.Drawing.Point(0, 0);
            this._panel6.Name = "_panel6";
            this._panel6.Size = new System.Drawing.Size(840, 392);
            this._panel6.TabIndex = 4;
            // 
            // _splitter1
            // 
            this._splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this._splitter1.Location = new System.Drawing.Point(0, 64);
            this._splitter1.Name = "_splitter1";
            this._splitter1.Size = new System.Drawing.Size(840, 2);
            this._splitter1.TabIndex = 9;
            this._splitter1.TabStop = false;
            this._splitter1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitter1_SplitterMoved);
            // 
            // _panel2
            // 
            this._panel2.Controls.Add(this._panel3);
            this._panel2.Controls.Add(this._splitter2);
            this._panel2.Controls.Add(this._groupBox2);
            this._panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this._panel2.Location = new System.Drawing.Point(0, 64);
            this._panel2.Name = "_panel2";
            this._panel2.Size = new System.Drawing.Size(840, 328);
            this._panel2.TabIndex = 0;
            // 
            // _panel3
            // 
            this._panel3.Controls.Add(this._groupBox4);
            this._panel3.Controls.Add(this._splitter3);
            this._panel3.Controls.Add(this._groupBox3);
            this._panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this._panel3.Location = new System.Drawing.Point(0, 0);
            this._panel3.Name = "_panel3";
            this._panel3.Size = new System.Drawing.Size(541, 328);
            this._panel3.TabIndex = 1;
            // 
            // _groupBox4
            // 
            this._groupBox4.Controls.Add(this.BidsTable);
            this._groupBox4.Dock = System.Windows.Forms.DockStyle.Fill;
            this._groupBox4.Location = new System.Drawing.Point(131, 0);
            this._groupBox4.Name = "_groupBox4";
            this._groupBox4.Size = new System.Drawing.Size(410, 328);
            this._groupBox4.TabIndex = 1;
            this._groupBox4.TabStop = false;
            this._groupBox4.Text = "Бид";
            // 
            // BidsTable
            // 
            this.BidsTable.Appearance.AnyRecordFieldCell.CellType = "Static";
            this.BidsTable.Appearance.AnyRecordFieldCell.ReadOnly = true;
            this.BidsTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BidsTable.Location = new System.Drawing.Point(3, 16);
            this.BidsTable.Name = "BidsTable";
            this.BidsTable.ShowGroupDropArea = true;
            this.BidsTable.Size = new System.Drawing.Size(404, 309);
            this.BidsTable.TabIndex = 2;
            this.BidsTable.TableDescriptor.AllowEdit = false;
            this.BidsTable.TableDescriptor.AllowNew = false;
            this.BidsTable.TableDescriptor.AllowRemove = false;
            this.BidsTable.TopLevelGroupOptions.ShowCaption = false;
            this.BidsTable.TopLevelGroupOptions.ShowFilterBar = true;
            this.BidsTable.TopLevelGroupOptions.ShowSummaries = false;
            this.BidsTable.ShowGroupDropArea = false;
            this.BidsTable.TopLevelGroupOptions.ShowFilterBar = false;
            // 
            // _splitter3
            // 
            this._splitter3.Location = new System.Drawing.Point(128, 0);
            this._splitter3.Name = "_splitter3";
            this._splitter3.Size = new System.Drawing.Size(3, 328);
            this._splitter3.TabIndex = 0;
            this._splitter3.TabStop = false;
            this._splitter3.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitter3_SplitterMoved);
            // 
            // _groupBox3
            // 
            this._groupBox3.Controls.Add(this.AsksTable);
            this._groupBox3.Dock = System.Windows.Forms.DockStyle.Left;
            this._groupBox3.Location = new System.Drawing.Point(0, 0);
            this._groupBox3.Name = "_groupBox3";
            this._groupBox3.Size = new System.Drawing.Size(128, 328);
            this._groupBox3.TabIndex = 0;
            this._groupBox3.TabStop = false;
            this._groupBox3.Text = "Аск";
            // 
            // AsksTable
            // 
            this.AsksTable.Appearance.AnyRecordFieldCell.CellType = "Static";
            this.AsksTable.Appearance.AnyRecordFieldCell.ReadOnly = true;
            this.AsksTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AsksTable.Location = new System.Drawing.Point(3, 16);
            this.AsksTable.Name = "AsksTable";
            this.AsksTable.ShowGroupDropArea = true;
            this.AsksTable.Size = new System.Drawing.Size(122, 309);
            this.AsksTable.TabIndex = 2;
            this.AsksTable.TableDescriptor.AllowEdit = false;
            this.AsksTable.TableDescriptor.AllowNew = false;
            this.AsksTable.TableDescriptor.AllowRemove = false;
            this.AsksTable.TopLevelGroupOptions.ShowCaption = false;
            this.AsksTable.TopLevelGroupOptions.ShowFilterBar = true;
            this.AsksTable.TopLevelGroupOptions.ShowSummaries = false;
            this.AsksTable.ShowGroupDropArea = false;
            this.AsksTable.TopLevelGroupOptions.ShowFilterBar = false;
            // 
            // _splitter2
            // 
            this._splitter2.Dock = System.Windows.Forms.DockStyle.Right;
            this._splitter2.Location = new System.Drawing.Point(541, 0);
            this._splitter2.Name = "_splitter2";
            this._splitter2.Size = new System.Drawing.Size(3, 328);
            this._splitter2.TabIndex = 0;
            this._splitter2.TabStop = false;
            this._splitter2.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitter2_SplitterMoved);
            // 
            // _groupBox2
            // 
            this._groupBox2.Controls.Add(this.TradesTable);
            this._groupBox2.Dock = System.Windows.Forms.DockStyle.Right;
            this._groupBox2.Location = new System.Drawing.Point(544, 0);
            this._groupBox2.Name = "_groupBox2";
            this._groupBox2.Size = new System.Drawing.Size(296, 328);
            this._groupBox2.TabIndex = 0;
            this._groupBox2.TabStop = false;
            this._groupBox2.Text = "Сделки";
            // 
            // TradesTable
            // 
            this.TradesTable.Appearance.AnyRecordFieldCell.CellType = "Static";
            this.TradesTable.Appearance.AnyRecordFieldCell.ReadOnly = true;
            this.TradesTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TradesTable.Location = new System.Drawing.Point(3, 16);
            this.TradesTable.Name = "TradesTable";
            this.TradesTable.ShowGroupDropArea = true;
            this.TradesTable.Size = new System.Drawing.Size(290, 309);
            this.TradesTable.TabIndex = 1;
            this.TradesTable.TableDescriptor.AllowEdit = false;
            this.TradesTable.TableDescriptor.AllowNew = false;
            this.TradesTable.TableDescriptor.AllowRemove = false;
            this.TradesTable.TopLevelGroupOptions.ShowCaption = false;
            this.TradesTable.TopLevelGroupOptions.ShowFilterBar = true;
            this.TradesTable.TopLevelGroupOptions.ShowSummaries = false;
            this.TradesTable.TableControlCellClick += new Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlCellClickEventHandler(this.TradesTable_TableControlCellClick);
            this.TradesTable.TableControlCellDoubleClick += new Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlCellClickEventHandler(this.TradesTable_TableControlCellDoubleClick);
            this.TradesTable.TableControlCurrentCellActivated += new Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlEventHandler(this.TradesTable_TableControlCurrentCellActivated);
            this.TradesTable.ShowGroupDropArea = false;
            this.TradesTable.TopLevelGroupOptions.ShowFilterBar = false;
            // 
            // _tranLogText
            // 
            this._tranLogText.Dock = System.Windows.Forms.DockStyle.Top;
            this._tranLogText.Location = new System.Drawing.Point(0, 0);
            this._tranLogText.Multiline = true;
            this._tranLogText.Name = "_tranLogText";
            this._tranLogText.ReadOnly = true;
            this._tranLogText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this._tranLogText.Size = new System.Drawing.Size(840, 64);
            this._tranLogText.TabIndex = 8;
            this._tranLogText.Text = "";
            this._tranLogText.WordWrap = false;
            // 
            // SecTradesTable
            // 
            this.Controls.Add(this._panel6);
            this.Controls.Add(this._panel1);
            this.Name = "SecTradesTable";
            this.Size = new System.Drawing.Size(840, 440);
            this.Resize += new System.EventHandler(this.SecTradesTable_Resize);
            this._panel1.ResumeLayout(false);
            this._panel6.ResumeLayout(false);
            this._panel2.ResumeLayout(false);
            this._panel3.ResumeLayout(false);
            this._groupBox4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.BidsTable)).EndInit();
            this._groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.AsksTable)).EndInit();
            this._groupBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.TradesTable)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Called after any user splitter move, so the params always hold the proportions of the
        /// last layout the user chose.
        /// </summary>
        public override void SaveParams()
        {
            if (SecParams != null)
            {
                // Widths are stored as integer percentages of the container, e.g. a 296 px trades
                // box in an 840 px view gives 100*296/840 = 35. A zero width would divide by zero,
                // so the defaults 40/50/50 are used instead.
                SecParams.VisualProperties.TradesProc = Width > 0 ? 100 * _groupBox2.Width / Width : 40;
                // Asks and bids are percentages of the inner panel, not the view: 128 of 541 px
                // gives 100*128/541 = 23, and bids 410 of 541 gives 75, so the pair need not sum
                // to 100.
                SecParams.VisualProperties.AsksProc = _panel3.Width > 0 ? 100 * _groupBox3.Width / _panel3.Width : 50;
                SecParams.VisualProperties.BidsProc = _panel3.Width > 0 ? 100 * _groupBox4.Width / _panel3.Width : 50;
                SecParams.VisualProperties.ShowTranLog = _tranLogText.Visible;
                // The log height is kept only while the log is visible, so hiding it preserves the
                // last saved proportion for when it is shown again.
                if (SecParams.VisualProperties.ShowTranLog && Height > 0)
                    SecParams.VisualProperties.LogProc = 100 * _tranLogText.Height / Height;
                // Column layouts are saved last; SetNode applies the trades, asks and bids
                // descriptions from these same params.
                TradesTable.SaveDescription();
                AsksTable.SaveDescription();
                BidsTable.SaveDescription();
            }
        }

        /// <summary>
        /// CurData and CurTime are integer-encoded and go through DateTimeFormat, then print as
        /// short date plus long time in the current culture.
        /// </summary>
        private void UpdateTime()
        {
            if (SecParams != null)
                _lastEventTime.Text = "Срез на " + DateTimeFormat.IntToDate(SecParams.CurData).ToShortDateString()
                                      + " " + DateTimeFormat.IntToTime(SecParams.CurTime).ToLongTimeString();
        }

        private void SetSizes()
        {
            if (SecParams != null)
            {
                // The stored percentages are applied back to the current size, e.g. TradesProc 35
                // on an 840 px view gives 294 px. Integer division truncates, so repeated
                // save/restore cycles can drift by a pixel.
                _groupBox2.Width = SecParams.VisualProperties.TradesProc*Width/100;
                // Only the asks box width is set; the bids box fills the rest of the panel because
                // it is docked Fill, so BidsProc is saved but not applied here.
                _groupBox3.Width = SecParams.VisualProperties.AsksProc*_panel3.Width/100;
                // Matches SaveParams: the log height is restored only when shown, e.g. LogProc 14
                // on a 440 px view gives 14*440/100 = 61 px.
                if (SecParams.VisualProperties.ShowTranLog)
                    _tranLogText.Height = SecParams.VisualProperties.LogProc*Height/100;
            }
        }

        /// <summary>
        /// The date button works only in historical mode. Setting Checked here raises
        /// modeCheckBox_CheckedChanged only when the state actually changes, so calling this from
        /// that handler does not recurse.
        /// </summary>
        private void TurnOnMode(WorkMode mode)
        {
            _butDateTime.Enabled = mode == WorkMode.HistoricalMonitoring;
            _modeCheckBox.Checked = mode == WorkMode.OnlineMonitoring;
        }

        #endregion

        #region Event Handlers

        private void secVariant1_Layout(object sender, LayoutEventArgs e)
        {
            // Variant 1 is the only value OnUpdateData refreshes.
            SecParams.CurVariant = 1;
        }

        private void modeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SuspendLayout();
            WorkMode mode = _modeCheckBox.Checked ? WorkMode.OnlineMonitoring : WorkMode.HistoricalMonitoring;
            TurnOnMode(mode);
            if(mode == WorkMode.OnlineMonitoring)
            {
                int curData = DateTimeFormat.DateToInt(DateTime.Now);
                int curTime = DateTimeFormat.TimeToInt(DateTime.Now);
                // Switching to online reloads the data only when the day has changed; within the
                // same day only the slice time and the current event, the latest trade before now,
                // move.
                if(SecParams.CurData != curData)
                {
                    SecParams.CurData = curData;
                    SecData.ReInitialise();
                }
                SecParams.CurTime = curTime;
                SecParams.CurEventId = SecData.GetMaxTradeIdBefore(curTime);
                // Counting follows the new CurEventId and precedes OnUpdateData, the same order
                // the date dialog and double-click handlers use.
                SecData.CountData();
                OnUpdateData();
            }
            // The mode is stored after the refresh; ContextMenu_Popup and the double-click handler
            // read it.
            SecParams.Mode = mode;
            // Historical mode pauses the data source so live updates do not move the displayed
            // slice.
            SecData.Paused = mode == WorkMode.HistoricalMonitoring;
            ResumeLayout();
        }

        private void butDateTime_Click(object sender, EventArgs e)
        {
            DateTime tempDate = DateTimeFormat.IntToDate(SecParams.CurData);
            DateTime tempTime = DateTimeFormat.IntToTime(SecParams.CurTime);
            // Params keep date and time as separate integers, so they are merged into one DateTime
            // to seed the dialog.
            DateTime dt = new DateTime(tempDate.Year, tempDate.Month, tempDate.Day,
                                       tempTime.Hour, tempTime.Minute, tempTime.Second);
            Dialogs.DateTimeDialog dlg = new Dialogs.DateTimeDialog(dt);
            dlg.ShowDialog(this);
            // A new date requires ReInitialise before looking up the event, because the loaded
            // data belong to the old day; a change of time alone reuses the loaded data. If
            // neither changed, nothing is refreshed.
            if (SecParams.CurData != dlg.Date)
            {
                SecParams.CurData = dlg.Date;
                SecParams.CurTime = dlg.Time;
                SecData.ReInitialise();
                SecParams.CurEventId = SecData.GetMaxTradeIdBefore(SecParams.CurTime);
                SecData.CountData();
                UpdateTabPage_1();
            }
            else if (SecParams.CurTime != dlg.Time)
            {
                SecParams.CurTime = dlg.Time;
                SecParams.CurEventId = SecData.GetMaxTradeIdBefore(SecParams.CurTime);
                SecData.CountData();
                UpdateTabPage_1();
            }
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            _tranLogText.Visible = _checkBox1.Checked;
            // Only the flag is written; the log height is reapplied on the next SetSizes.
            SecParams.VisualProperties.ShowTranLog = _checkBox1.Checked;
        }

        /// <summary>
        /// Enables just the menu item for the mode that is not current.
        /// </summary>
        private void ContextMenu_Popup(object sender, EventArgs e)
        {
            if (SecParams.Mode == WorkMode.HistoricalMonitoring)
            {
                _menuItemHistorical.Enabled = false;
                _menuItemOnline.Enabled = true;
            }
            else
            {
                _menuItemOnline.Enabled = false;
                _menuItemHistorical.Enabled = true;
            }
        }

        /// <summary>
        /// Goes through TurnOnMode, so the check box change runs the full mode switch in
        /// modeCheckBox_CheckedChanged.
        /// </summary>
        private void OnHistoricalClick(object sender, EventArgs e)
        {
            SuspendLayout();
            TurnOnMode(WorkMode.HistoricalMonitoring);
            ResumeLayout();
        }

        /// <summary>
        /// As with the historical item, the switch, including data reload and unpausing, happens in
        /// modeCheckBox_CheckedChanged.
        /// </summary>
        private void OnOnlineClick(object sender, EventArgs e)
        {
            SuspendLayout();
            TurnOnMode(WorkMode.OnlineMonitoring);
            ResumeLayout();
        }
        
        private void SecTradesTable_Resize(object sender, EventArgs e)
        {
            if (_raiseResize)
            {
                // The flag is cleared while SetSizes runs so that splitter moves caused by
                // resizing don't trigger SaveParams and overwrite the stored percentages with
                // intermediate widths.
                _raiseResize = false;
                SetSizes();
                _raiseResize = true;
            }
        }

        private void splitter2_SplitterMoved(object sender, SplitterEventArgs e)
        {
            // SaveParams stores widths as percentages only when the move comes from the user;
            // during SetSizes the flag is false and this is skipped.
            if (_raiseResize)
                SaveParams();
        }
        /// <summary>
        /// Same guard as splitter2: only a user move of the log splitter saves.
        /// </summary>
        private void splitter1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (_raiseResize)
                SaveParams();
        }
        /// <summary>
        /// Same guard for the splitter between asks and bids.
        /// </summary>
        private void splitter3_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (_raiseResize)
                SaveParams();
        }

        private void TradesTable_TableControlCurrentCellActivated(object sender, GridTableControlEventArgs e)
        {
            // Activating a cell beyond the first rows is undone at once, so the trades grid acts
            // as a row selector rather than an editor.
            if (TradesTable.TableControl.CurrentCell.RowIndex > 2)
                TradesTable.TableControl.CurrentCell.Deactivate(true);
        }

        private void TradesTable_TableControlCellClick(object sender, GridTableControlCellClickEventArgs e)
        {
            // Clicks on row index 0 are ignored.
            if (e.Inner.RowIndex > 0)
            {
                // Cancelling the left click keeps the grid from moving its current cell; the whole
                // row is selected instead.
                if (e.Inner.MouseEventArgs.Button == MouseButtons.Left)
                    e.Inner.Cancel = true; 
                TradesTable.TableControl.Selections.Clear();
                // Selection is rebuilt as the clicked row alone, so at most one trade row is
                // selected.
                TradesTable.TableControl.Selections.Add(GridRangeInfo.Row(e.Inner.RowIndex));
            }
        }

        private void TradesTable_TableControlCellDoubleClick(object sender, GridTableControlCellClickEventArgs e)
        {
            // Double-clicking a trade moves the current event only in historical mode; online, the
            // event follows live data. The trade is the clicked row's, because the cancelled left
            // click leaves the current record where it was.
            Record trade = TradesTable.Table.DisplayElements[e.Inner.RowIndex]?.GetRecord();
            // A null element or one without a record gives a null trade, and the click does
            // nothing.
            if (SecParams.Mode == WorkMode.HistoricalMonitoring && trade != null)
            {
                // The ID column is the one the highlight expression matches, so the clicked row is
                // painted yellow once OnUpdateData runs.
                SecParams.CurEventId = (int)trade.GetValue("ID");
                SecData.CountData();
                // Clearing the row selection leaves the yellow format as the only mark on the
                // chosen trade.
                TradesTable.TableControl.Selections.Clear();
                OnUpdateData();
            }
        }

        #endregion
    }
}
