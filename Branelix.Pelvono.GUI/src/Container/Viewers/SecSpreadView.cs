/*
 * Shows one security's quotes as ask, bid and trade tables beside a transaction log, and lets a
 * clicked trade, log entry or chart point become the current event. SetNode binds the node's
 * SecSpreadData, recounts it at SecParams.CurEventId and fills all four grids. UpdateTabPage_1
 * then rebuilds dataset variant 1 and moves the yellow highlight rows. Each way of picking a
 * moment ends in SetCurrentTrade or in the trade double-click, which write the current date, time,
 * event and transaction into SecParams, recount SecData and refresh the tables. The handlers read
 * SecParams and SecData, so they rely on SetNode having bound the node first.
 */
using log4net;
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Auxiliary;
using Syncfusion.Grouping;
using Syncfusion.Windows.Forms.Grid.Grouping;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Drawing;
using Branelix.Pelvono.GUI.SystemStateTree.Data;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Pelvono.GUI.SystemStateTree;

namespace Branelix.Pelvono.GUI.Container.Viewers {
	public class SecSpreadView : SpreadView {
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Hard casts, so both throw InvalidCastException if MData or Params hold another type.
		/// </summary>
		private SecSpreadData SecData { get { return (SecSpreadData)MData; } }
		private SecSpreadParams SecParams { get { return (SecSpreadParams)Params; } }
		#region Designer Controls
		private Panel _panel2;
		private Panel _panel3;
		private GroupBox _groupBox4;
		 protected Branelix.Tools.Components.TableControl.TableControl BidsTable;
		private Splitter _splitter3;
		private GroupBox _groupBox3;
		 protected Branelix.Tools.Components.TableControl.TableControl AsksTable;
		private Splitter _splitter2;
		private GroupBox _groupBox2;
		 protected Branelix.Tools.Components.TableControl.TableControl TradesTable;
		 protected Branelix.Tools.Components.TableControl.TableControl LogTable;
		private System.Data.DataTable _asksDataTable;
		private System.Data.DataTable _bidsDataTable;
		private DataTable _tradesDataTable;
		private DataTable _logDataTable;
		/// <summary>
		/// Yellow row highlights: _curEventRow marks the current trade and _curTransRow the current
		/// log entry. Their expressions are set in UpdateTabPage_1, not here.
		/// </summary>
		private GridConditionalFormatDescriptor _curEventRow = new GridConditionalFormatDescriptor();
		private GridConditionalFormatDescriptor _curTransRow = new GridConditionalFormatDescriptor();
		private MenuItem _menuItemDelimiter0 = new MenuItem();
		private MenuItem _menuItemHistorical = new MenuItem();
		private System.ComponentModel.Container _components = null;
		#endregion
		private delegate void DOnUpdate();

		public SecSpreadView() {
			InitializeComponent();
			ContextMenu = null;
			_curEventRow.Appearance.AnyCell.BackColor = Color.Yellow;
			_curTransRow.Appearance.AnyCell.BackColor = Color.Yellow;
			TradesTable.TableDescriptor.ConditionalFormats.Add(_curEventRow);
			// Each format is added to its grid once. Later code only changes the Expression, so
			// the highlight moves without adding more descriptors.
			LogTable.TableDescriptor.ConditionalFormats.Add(_curTransRow);
		}

		/// <summary>
		/// Освободить все используемые ресурсы.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Owned components are released only on an explicit Dispose, following the standard
			// dispose pattern.
			if (disposing) {
				if (_components != null) {
					_components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Код, автоматически созданный конструктором компонентов

		/// <summary>
		/// Lays out the view: LogTable is docked at the bottom by the DockingManager, and _panel2
		/// is docked to its right. _panel2 holds the trades on the right and _panel3, which has
		/// asks docked left and bids filling the rest.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SecSpreadView));
			this._panel2 = new System.Windows.Forms.Panel();
			this._panel3 = new System.Windows.Forms.Panel();
			this._groupBox4 = new System.Windows.Forms.GroupBox();
			this.BidsTable = new Branelix.Tools.Components.TableControl.TableControl();
			this._splitter3 = new System.Windows.Forms.Splitter();
			this._groupBox3 = new System.Windows.Forms.GroupBox();
			this.AsksTable = new Branelix.Tools.Components.TableControl.TableControl();
			this.LogTable = new Branelix.Tools.Components.TableControl.TableControl();
			this._splitter2 = new System.Windows.Forms.Splitter();
			this._groupBox2 = new System.Windows.Forms.GroupBox();
			this.TradesTable = new Branelix.Tools.Components.TableControl.TableControl();
			((System.ComponentModel.ISupportInitialize)(this.DockingManager)).BeginInit();
			this._panel2.SuspendLayout();
			this._panel3.SuspendLayout();
			this._groupBox4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.BidsTable)).BeginInit();
			this._groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.AsksTable)).BeginInit();
			this._groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.TradesTable)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.LogTable)).BeginInit();
			this.SuspendLayout();
			// 
			// Chart
			// 
			this.Chart.Name = "Chart";
			this.Chart.Size = new System.Drawing.Size(87, 222);
			this.Chart.OnPointActivate += new SliChart.NET.TSliChart.TChartEvent(this.chart_OnPointActivate);
			// 
			// _panel2
			// 
			this._panel2.Controls.Add(this._panel3);
			this._panel2.Controls.Add(this._splitter2);
			this._panel2.Controls.Add(this._groupBox2);
			this._panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this._panel2.Location = new System.Drawing.Point(0, 0);
			this._panel2.Name = "_panel2";
			this._panel2.Size = new System.Drawing.Size(271, 222);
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
			this._panel3.Size = new System.Drawing.Size(68, 222);
			this._panel3.TabIndex = 1;
			// 
			// _groupBox4
			// 
			this._groupBox4.Controls.Add(this.BidsTable);
			this._groupBox4.Dock = System.Windows.Forms.DockStyle.Fill;
			this._groupBox4.Location = new System.Drawing.Point(131, 0);
			this._groupBox4.Name = "_groupBox4";
			this._groupBox4.Size = new System.Drawing.Size(0, 222);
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
			this.BidsTable.ShowGroupDropArea = false;
			this.BidsTable.Size = new System.Drawing.Size(0, 203);
			this.BidsTable.TabIndex = 2;
			this.BidsTable.TableDescriptor.AllowEdit = false;
			this.BidsTable.TableDescriptor.AllowNew = false;
			this.BidsTable.TableDescriptor.AllowRemove = false;
			this.BidsTable.TopLevelGroupOptions.ShowCaption = false;
			this.BidsTable.TopLevelGroupOptions.ShowFilterBar = false;
			this.BidsTable.TopLevelGroupOptions.ShowSummaries = false;
			// 
			// _splitter3
			// 
			this._splitter3.Location = new System.Drawing.Point(128, 0);
			this._splitter3.Name = "_splitter3";
			this._splitter3.Size = new System.Drawing.Size(3, 222);
			this._splitter3.TabIndex = 0;
			this._splitter3.TabStop = false;
			// 
			// _groupBox3
			// 
			this._groupBox3.Controls.Add(this.AsksTable);
			this._groupBox3.Dock = System.Windows.Forms.DockStyle.Left;
			this._groupBox3.Location = new System.Drawing.Point(0, 0);
			this._groupBox3.Name = "_groupBox3";
			this._groupBox3.Size = new System.Drawing.Size(128, 222);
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
			this.AsksTable.ShowGroupDropArea = false;
			this.AsksTable.Size = new System.Drawing.Size(122, 203);
			this.AsksTable.TabIndex = 2;
			this.AsksTable.TableDescriptor.AllowEdit = false;
			this.AsksTable.TableDescriptor.AllowNew = false;
			this.AsksTable.TableDescriptor.AllowRemove = false;
			this.AsksTable.TopLevelGroupOptions.ShowCaption = false;
			this.AsksTable.TopLevelGroupOptions.ShowFilterBar = false;
			this.AsksTable.TopLevelGroupOptions.ShowSummaries = false;
			// 
			// LogTable
			// 
			this.LogTable.Appearance.AnyRecordFieldCell.CellType = "Static";
			this.LogTable.Appearance.AnyRecordFieldCell.ReadOnly = true;
			this.LogTable.ShowGroupDropArea = false;
			this.LogTable.TableDescriptor.AllowEdit = false;
			this.LogTable.TableDescriptor.AllowNew = false;
			this.LogTable.TableDescriptor.AllowRemove = false;
			this.LogTable.TopLevelGroupOptions.ShowCaption = false;
			this.LogTable.TopLevelGroupOptions.ShowFilterBar = false;
			this.LogTable.TopLevelGroupOptions.ShowSummaries = false;
			this.LogTable.TableControlCellClick += new Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlCellClickEventHandler(this.LogTable_TableControlCellClick);
			this.LogTable.TableControlCellDoubleClick += new Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlCellClickEventHandler(this.LogTable_TableControlCellDoubleClick);
			this.LogTable.TableControlCurrentCellActivated += new Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlEventHandler(this.LogTable_TableControlCurrentCellActivated);
			// 
			// _splitter2
			// 
			this._splitter2.Dock = System.Windows.Forms.DockStyle.Right;
			this._splitter2.Location = new System.Drawing.Point(68, 0);
			this._splitter2.Name = "_splitter2";
			this._splitter2.Size = new System.Drawing.Size(3, 222);
			this._splitter2.TabIndex = 0;
			this._splitter2.TabStop = false;
			// 
			// _groupBox2
			// 
			this._groupBox2.Controls.Add(this.TradesTable);
			this._groupBox2.Dock = System.Windows.Forms.DockStyle.Right;
			this._groupBox2.Location = new System.Drawing.Point(71, 0);
			this._groupBox2.Name = "_groupBox2";
			this._groupBox2.Size = new System.Drawing.Size(200, 222);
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
			this.TradesTable.ShowGroupDropArea = false;
			this.TradesTable.Size = new System.Drawing.Size(194, 203);
			this.TradesTable.TabIndex = 2;
			this.TradesTable.TableDescriptor.AllowEdit = false;
			this.TradesTable.TableDescriptor.AllowNew = false;
			this.TradesTable.TableDescriptor.AllowRemove = false;
			this.TradesTable.TopLevelGroupOptions.ShowCaption = false;
			this.TradesTable.TopLevelGroupOptions.ShowFilterBar = false;
			this.TradesTable.TopLevelGroupOptions.ShowSummaries = false;
			this.TradesTable.TableControlCellClick += new Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlCellClickEventHandler(this.TradesTable_TableControlCellClick);
			this.TradesTable.TableControlCellDoubleClick += new Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlCellClickEventHandler(this.TradesTable_TableControlCellDoubleClick);
			this.TradesTable.TableControlCurrentCellActivated += new Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlEventHandler(this.TradesTable_TableControlCurrentCellActivated);
			// 
			// DockingManager
			// 
			this.DockingManager.DockControl(this.LogTable, this, Syncfusion.Windows.Forms.Tools.DockingStyle.Bottom, 100);
			this.DockingManager.SetCloseButtonVisibility(this.LogTable, false);
			this.DockingManager.SetDockLabel(this.LogTable, "Лог транзакций");
			this.DockingManager.DockControl(this._panel2, this.LogTable, Syncfusion.Windows.Forms.Tools.DockingStyle.Right, 100);
			this.DockingManager.SetCloseButtonVisibility(this._panel2, false);
			this.DockingManager.SetDockLabel(this._panel2, "Котировки");
			// 
			// SecSpreadView
			// 
			this.Name = "SecSpreadView";
			this.Size = new System.Drawing.Size(300, 300);
			this.Resize += new System.EventHandler(this.SecTradesTable_Resize);
			((System.ComponentModel.ISupportInitialize)(this.DockingManager)).EndInit();
			this._panel2.ResumeLayout(false);
			this._panel3.ResumeLayout(false);
			this._groupBox4.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.BidsTable)).EndInit();
			this._groupBox3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.AsksTable)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.LogTable)).EndInit();
			this._groupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.TradesTable)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		public override void SetNode(SystemStateNode node, BaseParams @params) {
			base.SetNode(node, @params);
			BaseData data = TreeNode.Data;
			if (data == null) return;
			// If the data is another type, MData is left as it was, and the null check below
			// throws only when nothing was ever assigned.
			if (data is SecSpreadData)
				MData = (SecSpreadData)data;
			if (MData == null) {
				ArgumentException ex = new ArgumentException("Данные пусты (null), или не возможно их приведение к типу SecTableData");
				log.Error(ex);
				throw ex;
			}

			SuspendLayout();
			SetSizes();
			// CountData must run before CreateDs1 so the dataset is built from counts at the
			// current event id.
			SecData.CountData(SecParams.CurEventId);
			SecData.CreateDs1(SecParams.CurEventId);
			_asksDataTable = (DataTable)SecData.DataSetVariant1["Asks"];
			// Each grid is bound to a Copy, so the grids do not share the DataTable instances held
			// in SecData's dataset or log.
			_asksDataTable = _asksDataTable.Copy();
			_bidsDataTable = (DataTable)SecData.DataSetVariant1["Bids"];
			_bidsDataTable = _bidsDataTable.Copy();
			_tradesDataTable = (DataTable)SecData.DataSetVariant1["Trades"];
			_tradesDataTable = _tradesDataTable.Copy();
			_logDataTable = SecData.LogTable;
			_logDataTable = _logDataTable.Copy();
			this.AsksTable.DataSource = _asksDataTable;
			this.AsksTable.ApplyDescription(SecParams.AsksTableDescription);
			this.BidsTable.DataSource = _bidsDataTable;
			this.BidsTable.ApplyDescription(SecParams.BidsTableDescription);
			this.TradesTable.DataSource = _tradesDataTable;
			this.TradesTable.ApplyDescription(SecParams.TradesTableDescription);
			this.LogTable.DataSource = _logDataTable;
			this.LogTable.ApplyDescription(SecParams.LogTableDescription);
			// Refreshes the grids a second time and sets the highlight expressions, which are
			// still empty at this point.
			UpdateTabPage_1();
			ResumeLayout();
		}
		private void UpdateTabPage_1() {
			SecData.CreateDs1(SecParams.CurEventId);
			this.AsksTable.UpdateDataSource((DataTable)SecData.DataSetVariant1["Asks"]);
			this.BidsTable.UpdateDataSource((DataTable)SecData.DataSetVariant1["Bids"]);
			this.TradesTable.UpdateDataSource((DataTable)SecData.DataSetVariant1["Trades"]);
			this.LogTable.UpdateDataSource(SecData.LogTable);
			// Example: with CurEventId 1500 the trades row whose ID is 1500 turns yellow. The log
			// row must match both the transaction id and the event type cast to int.
			_curEventRow.Expression = string.Format("[ID]={0}", SecParams.CurEventId);
			_curTransRow.Expression = string.Format("[ID]={0} and [Type]={1}", SecParams.CurTransId, (int)SecParams.CurEventType);
		}

		#region Rules
		public override void RefreshAll() {
			base.RefreshAll();
		}

		public override void RefreshNew() {
			base.RefreshNew();
		}
		#endregion

		protected override void OnUpdateData() {
			// Data updates can arrive off the UI thread, so base processing and the table refresh
			// are marshalled with Invoke when needed.
			if (InvokeRequired) {
				Invoke(new DOnUpdate(base.OnUpdateData));
			}
			else
				base.OnUpdateData();
			// Tables are refreshed only while variant 1 is current, which secVariant1_Layout sets.
			if ((Params as SecSpreadParams).CurVariant == 1) {
				if (InvokeRequired)
					Invoke(new DOnUpdate(UpdateTabPage_1));
				else
					UpdateTabPage_1();
			}
		}

		private void SetSizes() {
			if (SecParams != null) {
				// Widths are stored as percentages, and multiplying before dividing keeps integer
				// precision. Example: TradesProc 40 on a 300-pixel view gives 40*300/100 = 120.
				_groupBox2.Width = SecParams.VisualProperties.TradesProc * Width / 100;
				_groupBox3.Width = SecParams.VisualProperties.AsksProc * _panel3.Width / 100;
			}
		}

		private void secVariant1_Layout(object sender, LayoutEventArgs e) {
			SecParams.CurVariant = 1;
		}

		private void butDateTime_Click(object sender, EventArgs e) {
		}

		private void checkBox1_CheckedChanged(object sender, EventArgs e) {
		}

		private void ContextMenu_Popup(object sender, EventArgs e) {
			// The historical item is disabled only in MODELL mode and enabled in every other mode.
			if (SecParams.Mode == WorkMode.MODELL) {
				_menuItemHistorical.Enabled = false;
			} else {
				_menuItemHistorical.Enabled = true;
			}
		}

		/// <summary>
		/// Cleared while SetSizes runs from a resize, so splitter moves caused by that resizing do
		/// not save parameters.
		/// </summary>
		private bool _raiseResize = true;
		private void SecTradesTable_Resize(object sender, EventArgs e) {
			if (_raiseResize) {
				_raiseResize = false;
				SetSizes();
				_raiseResize = true;
			}
		}

		private void splitter2_SplitterMoved(object sender, SplitterEventArgs e) {
			if (_raiseResize) SaveParams();
		}

		private void splitter1_SplitterMoved(object sender, SplitterEventArgs e) {
			if (_raiseResize) SaveParams();
		}

		private void splitter3_SplitterMoved(object sender, SplitterEventArgs e) {
			if (_raiseResize) SaveParams();
		}

		private void TradesTable_TableControlCurrentCellActivated(object sender, Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlEventArgs e) {
			// Activating a cell on any row above index 2 is undone at once, so those rows keep no
			// current cell.
			if (TradesTable.TableControl.CurrentCell.RowIndex > 2)
				TradesTable.TableControl.CurrentCell.Deactivate(true);
		}

		private void TradesTable_TableControlCellClick(object sender, Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlCellClickEventArgs e) {
			// For row 0 nothing happens. For other rows a left click is cancelled so the grid does
			// not move the current record, and the whole clicked row is selected instead (right
			// clicks select too).
			if (e.Inner.RowIndex > 0) {
				if (e.Inner.MouseEventArgs.Button == MouseButtons.Left) e.Inner.Cancel = true;
				TradesTable.TableControl.Selections.Clear();
				TradesTable.TableControl.Selections.Add(GridRangeInfo.Row(e.Inner.RowIndex));
			}
		}

		private void TradesTable_TableControlCellDoubleClick(object sender, Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlCellClickEventArgs e) {
			// A double-click on a trade makes it both the current event and the current
			// transaction. The data is recounted at that trade before the tables are refreshed.
			// The trade is the clicked row's, because the cancelled left click leaves the current
			// record where it was.
			Record trade = TradesTable.Table.DisplayElements[e.Inner.RowIndex]?.GetRecord();
			if (trade == null) return;
			SecParams.CurEventId = (long)trade.GetValue("ID");
			SecParams.CurEventType = EventType.Trade;
			SecParams.CurTransId = SecParams.CurEventId;
			// Recounting before UpdateTabPage_1 is required, because CreateDs1 rebuilds the tables
			// from these counts.
			SecData.CountData(SecParams.CurEventId);
			TradesTable.TableControl.Selections.Clear();
			SetActiveTrade(SecParams.CurEventId);
			UpdateTabPage_1();
		}

		private void LogTable_TableControlCurrentCellActivated(object sender, Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlEventArgs e) {
			if (LogTable.TableControl.CurrentCell.RowIndex > 2)
				LogTable.TableControl.CurrentCell.Deactivate(true);
		}

		private void LogTable_TableControlCellClick(object sender, Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlCellClickEventArgs e) {
			if (e.Inner.RowIndex > 0) {
				if (e.Inner.MouseEventArgs.Button == MouseButtons.Left) e.Inner.Cancel = true;
				LogTable.TableControl.Selections.Clear();
				LogTable.TableControl.Selections.Add(GridRangeInfo.Row(e.Inner.RowIndex));
			}
		}

		private void LogTable_TableControlCellDoubleClick(object sender, Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlCellClickEventArgs e) {
			// Time and Type are read from the clicked log record as int, the ID as long like the
			// trade ids.
			Record logRecord = LogTable.Table.DisplayElements[e.Inner.RowIndex]?.GetRecord();
			if (logRecord == null) return;
			int cTime = (int)logRecord.GetValue("Time");
			EventType cType = (EventType)(int)logRecord.GetValue("Type");
			long cId = (long)logRecord.GetValue("ID");
			// Only Trade, Order and WithDraw get an active marker. Any other type skips the switch
			// but still becomes the current moment below.
			switch (cType) {
			case EventType.Trade:
				SetActiveTrade(cId);
				break;
			case EventType.Order:
				SetActiveOrder(cId);
				break;
			case EventType.WithDraw:
				SetActiveWithDraw(cId);
				break;
			}
			LogTable.TableControl.Selections.Clear();
			// The date comes from SecParams.CurData and only the time from the record, so the log
			// entry is placed on the currently shown day.
			SetCurrentTrade(DateTimeFormat.IntToDateTime(SecParams.CurData, cTime), cId, cType);
		}

		protected override void OnQuotationClick(object sender, EventArgs e) {
			SetCurrentTrade(QuotationTime);
		}

		private void SetCurrentTrade(DateTime iTime) {
			// An id of -1 means no specific event. SetCurrentTrade then derives the event id from
			// the time.
			SetCurrentTrade(iTime, -1);
		}
		private void SetCurrentTrade(DateTime iTime, long id) {
			SetCurrentTrade(iTime, id, EventType.Trade);
		}
		private void SetCurrentTrade(DateTime iTime, long id, EventType eType) {
			bool changed = false;
			// A new day reinitialises SecData before recounting. On the same day, a change is
			// recognised if the time, the event type, or a non-negative id that differs from
			// CurTransId is new. If none of these changed, nothing is recounted.
			if (SecParams.CurData != DateTimeFormat.DateToInt(iTime)) {
				SecParams.CurData = DateTimeFormat.DateToInt(iTime);
				SecParams.CurTime = DateTimeFormat.TimeToInt(iTime);
				SecData.ReInitialise();
				changed = true;
			} else if (SecParams.CurTime != DateTimeFormat.TimeToInt(iTime)
				|| (SecParams.CurTransId != id && id >= 0)
				|| SecParams.CurEventType != eType) {
				SecParams.CurTime = DateTimeFormat.TimeToInt(iTime);
				changed = true;
			}

			if (changed) {
				// Example: an Order with id 42 sets CurEventId to the last trade before CurTime,
				// so the trades highlight shows the preceding trade, and sets CurTransId to 42 so
				// the log highlights that order.
				if (id >= 0 && eType == EventType.Trade)
					SecParams.CurEventId = id;
				else
					SecParams.CurEventId = SecData.GetMaxTradeIdBefore(SecParams.CurTime, SecParams.CurData);
				if (eType == EventType.Trade)
					SecParams.CurTransId = SecParams.CurEventId;
				else {
					if (id >= 0) {
						SecParams.CurTransId = id;
					} else {
						// With no id, Order and WithDraw replace CurEventId with the latest order
						// or withdraw before CurTime. CurTransId keeps its earlier value.
						if (eType == EventType.Order)
							SecParams.CurEventId = SecData.GetMaxOrderIdBefore(SecParams.CurTime, SecParams.CurData);
						if (eType == EventType.WithDraw)
							SecParams.CurEventId = SecData.GetMaxWithdrawIdBefore(SecParams.CurTime, SecParams.CurData);
					}
				}
				SecParams.CurEventType = eType;
				// SecData keeps its own Params, which are synced here so CountData and the later
				// CreateDs1 see the same position.
				SecData.Params.CurData = SecParams.CurData;
				SecData.Params.CurEventId = SecParams.CurEventId;
				SecData.Params.CurEventType = SecParams.CurEventType;
				SecData.CountData(SecParams.CurEventId);
				UpdateTabPage_1();
			}
		}

		void chart_OnPointActivate(object sender, ref SliChart.NET.TSliChart.TChartBackInfo info) {
			if (IgnorePointActivate)
				return;

			// Only event code 3 on the area named "SpreadPanel" is handled, and the area name is
			// read only when its pointer is not null.
			if (info.Event == 3) {
				if (info.area != IntPtr.Zero) {
					if (Marshal.PtrToStringAnsi(info.area).Equals("SpreadPanel")) {
						// Series 0 and 1 are read from table 0 of MData.Data, series 5 and 6 from
						// table 2, and series 7 and 8 from table 3. Tables 2 and 3 are used only
						// when the array is long enough.
						if (info.series == 0 || info.series == 1) {
							DataTable tradesDataTable = ((DataTable[])this.MData.Data)[0];
							// Point 0 is never used. Example: a table with 10 rows accepts points
							// 1 to 9, and the row's DATETIME string and ID become the current
							// moment.
							if (info.point < tradesDataTable.Rows.Count && info.point > 0) {
								this.SetCurrentTrade(
									this.StrToDateTime((string)tradesDataTable.Rows[info.point]["DATETIME"]),
									(long)tradesDataTable.Rows[info.point]["ID"]);
							}
						}
						if (info.series == 5 || info.series == 6) {
							if (((DataTable[])this.MData.Data).Length > 2) {
								DataTable ordersDataTable = ((DataTable[])this.MData.Data)[2];
								if (info.point < ordersDataTable.Rows.Count && info.point > 0) {
									this.SetCurrentTrade(
										this.StrToDateTime((string)ordersDataTable.Rows[info.point]["DATETIME"]),
										(long)ordersDataTable.Rows[info.point]["ID"],
										EventType.Order);
								}
							}
						}
						if (info.series == 7 || info.series == 8) {
							if (((DataTable[])this.MData.Data).Length > 3) {
								DataTable withdrawsDataTable = ((DataTable[])this.MData.Data)[3];
								if (info.point < withdrawsDataTable.Rows.Count && info.point > 0) {
									this.SetCurrentTrade(
										this.StrToDateTime((string)withdrawsDataTable.Rows[info.point]["DATETIME"]),
										(long)withdrawsDataTable.Rows[info.point]["ID"],
										EventType.WithDraw);
								}
							}
						}
					}
				}
			}
		}
	}
}
