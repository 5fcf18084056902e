/*
 * Shows the tabular data of a system-state tree node in a Syncfusion grouping grid and drives a
 * context menu whose items depend on which node is shown and on the current record. SetNode takes
 * the node's BaseTableData into MData, binds a copy of its DataTable to the grid and applies a
 * stored layout; RefreshAll later gives MData's table to the grid again. Each menu opening runs
 * contextMenu_Popup, which resets item visibility and records the row kind in _groupType;
 * PrepareMenu then hides items by page name. The click handlers read _groupType and the current
 * record to send SQL, open dialogs, build charts or produce signal reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Branelix.Auxiliary;
using Branelix.Zalsazo.Client.Objects;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Pelvono.GUI.Container.Viewers;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Dialogs;
using Branelix.Pelvono.GUI.Dialogs.Editors;
using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.Reports;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Data;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Pelvono.GUI.Tools;
using Syncfusion.Grouping;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Grid.Grouping;
using log4net;

namespace Branelix.Pelvono.GUI.Container.Viewers
{
    /// <summary>
    /// Grid view for one tree node; ChoiceTableView instances skip the node-specific menu logic in
    /// contextMenu_Popup. The indexers and lookups address columns by SysName. The menu handlers
    /// read record fields such as "SecCode", "UserID" and "ID", so they assume the shown table has
    /// them.
    /// </summary>
    public class TableView : UpdatableView
    {
        /// <summary>
        /// Grid filled by SetNode and RefreshAll; the constructor hooks its events and InitMenu
        /// appends every menu item to its ContextMenu.
        /// </summary>
        protected Branelix.Tools.Components.TableControl.TableControl GridGroupingControl;

        /// <summary>
        /// Row kinds stored in _groupType. OnGroupClick and OnDeleteFromGroupClick pick their SQL
        /// tables by them and MenuItemChange_Click picks the editor; firm and trading-account rows
        /// share one branch in both group handlers.
        /// </summary>
        private const int ConstSec = 0;
        private const int ConstCriteria = 1;
        private const int ConstMetric = 2;
        private const int ConstPartFirm = 3;
        private const int ConstPartTracc = 4;
        private const int ConstClientgroups = 5;

        /// <summary>
        /// Set by contextMenu_Popup and read by the click handlers afterwards, so the menu must
        /// have been opened, or the double-click path used, before a handler runs. Its default 0
        /// equals ConstSec, and a node not matched in the popup leaves the previous value in place.
        /// </summary>
        private int _groupType;

        /// <summary>
        /// Tree node data set in SetNode. The indexers and lookup methods read rows from it in its
        /// own order, not in the grid's sorted or filtered display order.
        /// </summary>
        protected Branelix.Pelvono.GUI.SystemStateTree.Data.BaseTableData MData;
        /// <summary>
        /// Copy of MData's table made in SetNode and bound as the first DataSource, so the grid and
        /// MData hold separate tables until RefreshAll hands MData's table to the grid.
        /// </summary>
        protected DataTable MyTData;

        private readonly System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Separator placed right after the first inherited menu item in InitMenu.
        /// </summary>
        private readonly MenuItem _menuItemDelimiter0 = new MenuItem();

        /// <summary>
        /// Separator before the node-specific items; contextMenu_Popup shows it only when one of
        /// those items applies to the current node or record.
        /// </summary>
        private readonly MenuItem _menuItemDelimerGraph = new MenuItem();
        private readonly MenuItem _menuItemSpreadGraph = new MenuItem();
        private readonly MenuItem _menuItemCustomSpreadGraph = new MenuItem();

        private readonly MenuItem _menuItemDistributionGraph = new MenuItem();
        private readonly MenuItem _menuItemTradeTable = new MenuItem();
        private readonly MenuItem _menuItemAddToGroup = new MenuItem();
        private readonly MenuItem _menuItemChange = new MenuItem();
        private readonly MenuItem _menuItemReportParams = new MenuItem();
        private readonly MenuItem _menuItemDeleteFromGroup = new MenuItem();
        private readonly MenuItem _menuItemDelete = new MenuItem();
        private readonly MenuItem _menuItemStartTask = new MenuItem();
        private readonly MenuItem _menuItemStopTask = new MenuItem();
        private readonly MenuItem _menuItemSignalInfo = new MenuItem();
        private readonly MenuItem _menuItemGenerateNotificationDeal = new MenuItem();
        private readonly MenuItem _menuItemGenerateRequestDeal = new MenuItem();
        private readonly MenuItem _menuItemGenerateReportDeal = new MenuItem();

        private readonly MenuItem _menuItemGenerateReportInsider1 = new MenuItem();
        private readonly MenuItem _menuItemGenerateReportInsider2 = new MenuItem();
        private readonly MenuItem _menuItemGenerateReportInsider3 = new MenuItem();
        private readonly MenuItem _menuItemGenerateFsfrReportExcel = new MenuItem();
        private readonly MenuItem _menuItemGenerateInsiderReportWord = new MenuItem();
        private readonly MenuItem _menuItemGenerateHftReportWord = new MenuItem();
        private readonly MenuItem _menuItemGenerateHftReportExcel = new MenuItem();
        /// <summary>
        /// Parent item of the insider report submenu, taken from the menu in InitMenu rather than
        /// created here, so contextMenu_Popup can show or hide the whole submenu at once.
        /// </summary>
        private MenuItem _menuItemGenerateReportInsider;
        readonly MenuItem _menuItemShowUserIDs = new MenuItem();

        /// <summary>
        /// Joins several filter conditions on one column in ApplyFilter; And maps to the Syncfusion
        /// And operator and any other value to Or.
        /// </summary>
        public enum LogicalOpertion
        {
            And = 0,
            Or = 1
        }

        /// <summary>
        /// Raised on cell activation with the row's index among the table's unsorted records, which
        /// does not change when the grid is sorted or grouped.
        /// </summary>
        public event OnRowSelectHandler OnRowSelect;

        /// <summary>
        /// InitializeComponent has to run first because InitMenu and the event hooks below use
        /// GridGroupingControl. When DoubleClickWant holds, the start-editing handler cancels
        /// editing, so a double click opens an editor dialog through the MouseDoubleClick handler
        /// instead of entering the cell.
        /// </summary>
        public TableView()
        {
            InitializeComponent();
            InitMenu();

            GridGroupingControl.TableControlCurrentCellActivated += gridGroupingControl_TableControlCurrentCellActivated;

            // отображение номеров строк
            GridGroupingControl.TableModel.Options.NumberedRowHeaders = true;

            GridGroupingControl.TableControlCellMouseDown += GridGroupingControl_TableControlCellMouseDown;

            GridGroupingControl.TableControlMouseDown += gridGroupingControl_TableControlMouseDown;

            GridGroupingControl.QueryCellStyleInfo += gridGroupingControl1_QueryCellStyleInfo;

            GridGroupingControl.TableControlCurrentCellStartEditing += gridGroupingControl1_TableControlCurrentCellStartEditing;

            // двойное срабатывание создает проблемы при работе с таблицей,
            // поэтому использую TableControlCurrentCellActivated не переходя к редактированию
            GridGroupingControl.TableControl.MouseDoubleClick += TableControl_MouseDoubleClick;
        }

        /// <summary>
        /// Calls the grid's SaveDescription for its layout; SetNode applies a layout back from
        /// TableParams.TableDescription.
        /// </summary>
        public override void SaveParams()
        {
            GridGroupingControl.SaveDescription();
        }

        /// <summary>
        /// Moves the current cell to the clicked cell on any mouse button, so a right click makes
        /// the row under the cursor current before the context menu reads CurrentRecord.
        /// KeepSelection preserves a multi-row selection for the report handlers; the move is
        /// skipped only when both row and column come back as -1.
        /// </summary>
        void gridGroupingControl_TableControlMouseDown(object sender, GridTableControlMouseEventArgs e)
        {
            int row, col;
            e.TableControl.PointToRowCol(new Point(e.Inner.X, e.Inner.Y), out row, out col);
            if (row != -1 || col != -1)
            {
                e.TableControl.CurrentCell.MoveTo(row, col, GridSetCurrentCellOptions.KeepSelection);
            }
        }

        void GridGroupingControl_TableControlCellMouseDown(object sender, GridTableControlCellMouseEventArgs e)
        {
        }

        /// <summary>
        /// Runs contextMenu_Popup first so _groupType and the item states match the current record,
        /// then opens the editor exactly as the Change item would. Any exception from either call
        /// is ignored, so a double click on a row lacking the expected fields does nothing.
        /// </summary>
        void TableControl_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (DoubleClickWant)
                {
                    contextMenu_Popup(null, null);
                    MenuItemChange_Click(null, null);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// CurrentCell.RowIndex indexes the display elements, which also hold non-record rows;
        /// ParentRecord maps the element back to its record and UnsortedRecords gives that record's
        /// position in data order. Example: with the grid sorted so the record at data position 4
        /// shows first, activating that row raises OnRowSelect(4).
        /// </summary>
        void gridGroupingControl_TableControlCurrentCellActivated(object sender, GridTableControlEventArgs e)
        {
            //сообщаем об номере выделенном элементе
            if (OnRowSelect != null)
            {
                int rowIndex = e.TableControl.CurrentCell.RowIndex;
                Element rtElement = e.TableControl.Table.DisplayElements[rowIndex];
                int recNum = e.TableControl.Table.UnsortedRecords.IndexOf(rtElement.ParentRecord);
                OnRowSelect.Invoke(recNum);
            }

            if (Iam(GlobalSettings.TasksGuid))
            {
                // Task rows keep their id in "ID"; int.Parse on its text throws when the value is
                // not a plain integer, and the exception leaves this handler.
                int taskId = int.Parse(e.TableControl.Table.CurrentRecord.GetValue("ID").ToString());
                GlobalSettings.StateTree.TasksOnSelect(taskId);
            }
        }

        /// <summary>
        /// Makes every cell read-only whenever DoubleClickWant holds; only in that mode do the
        /// cells of the current record get the GradientActiveCaption background, marking the row a
        /// double click or the Change item will act on. Rows without a record, such as captions,
        /// keep their style.
        /// </summary>
        void gridGroupingControl1_QueryCellStyleInfo(object sender, GridTableCellStyleInfoEventArgs e)
        {
            Element disp = e.TableCellIdentity.DisplayElement;
            e.Style.ReadOnly = DoubleClickWant;
            if (!e.Style.ReadOnly)
                return;
            Record rec = disp.GetRecord();
            if (rec == null)
                return;
            if (rec.IsCurrent)
            {
                e.Style.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            }
        }

        /// <summary>
        /// Cancels the start of cell editing under the same condition that makes cells read-only,
        /// so the double click reaches TableControl_MouseDoubleClick rather than a cell editor.
        /// </summary>
        void gridGroupingControl1_TableControlCurrentCellStartEditing(object sender, GridTableControlCancelEventArgs e)
        {
            e.Inner.Cancel = DoubleClickWant;
        }

        /// <summary>
        /// Name of the shown tree node. Any exception from GetNode becomes an error text, so
        /// comparisons against page names simply fail to match instead of throwing.
        /// </summary>
        public string CurrentPage
        {
            get
            {
                try
                {
                    return GetNode().Name;

                }
                catch (Exception ex)
                {
                    return "TableView.CurrentPage error: " + ex.Message;
                }
            }
        }

        /// <summary>
        /// When set, DoubleClickWant is false regardless of product and page.
        /// </summary>
        public bool DoubleClickIgnore { get; set; }

        /// <summary>
        /// Можно ли изменять, удалить из панели свойств (double-click).
        /// </summary>
        public bool DoubleClickWant
        {
            get
            {

                if (DoubleClickIgnore)
                    return false;

                // Needs the Check4Trick product type and an exact page name for tasks, criteria or
                // metrics; PrepareMenu, by contrast, matches page names by substring.
                return GlobalSettings.Product == ProductType.Check4Trick && 
                    (CurrentPage == "Задания"|| CurrentPage == "Критерии" ||
                    CurrentPage == "Метрики");
            }
        }

        /// <summary>
        /// Reads an MData cell by row and column position; both indexes are range-checked first,
        /// and one out of range raises ArgumentException rather than IndexOutOfRangeException.
        /// </summary>
        public object this[int i1, int i2]
        {
            get
            {
                if ((i1 >= MData.RowCount) || (i1 < 0))
                {
                    throw new ArgumentException("Индекс строки вне допустимого диапазона!");
                }
                if ((i2 >= MData.ColCount) || (i2 < 0))
                {
                    throw new ArgumentException("Индекс колонки вне допустимого диапазона!");
                }
                return MData[i1, i2];
            }
        }

        /// <summary>
        /// Finds the first column whose SysName equals s2 exactly and reads through the positional
        /// indexer; an unknown name raises the same column-range ArgumentException.
        /// </summary>
        public object this[int i1, string s2]
        {
            get
            {
                for (int i = 0; i < MData.ColCount; i++)
                {
                    if (MData.Columns[i].SysName == s2)
                    {
                        return this[i1, i];
                    }
                }

                throw new ArgumentException("Индекс колонки вне допустимого диапазона!");
            }
        }

        /// <summary>
        /// Resolves colName to the first column with that SysName, returns null when none exists,
        /// then collects the rows whose integer value is in rowValues.
        /// </summary>
        public int[] GetIndexes(string colName, ArrayList rowValues)
        {
            var nc = MData.ColCount;
            var cur = -1;
            for (var i = 0; i < nc; i++)
            {
                if (MData.Columns[i].SysName != colName) continue;
                cur = i;
                break;
            }
            if (cur < 0)
                return null;
            return GetIndexes(cur, rowValues);
        }

        /// <summary>
        /// Unlike the one-column overload, the loop does not stop, so the last column with each
        /// name wins. found counts name matches, not distinct columns: with colName at column 2 and
        /// colName2 at column 5 it reaches 2 and the search runs on columns 2 and 5; when only one
        /// name matches a single column it stays at 1 and null is returned.
        /// </summary>
        public int[] GetIndexes(string colName, ArrayList rowValues, string colName2, int rowValues2)
        {
            var nc = MData.ColCount;
            var cur = -1;
            var cur2 = -1;
            var found = 0;
            for (var i = 0; i < nc; i++)
            {
                if (MData.Columns[i].SysName == colName2)
                {
                    cur2 = i;
                    ++found;
                }
                if (MData.Columns[i].SysName != colName) continue;
                cur = i;
                ++found;
            }
            
            return found < 2 ? null : GetIndexes(cur, rowValues, cur2, rowValues2);
        }

        /// <summary>
        /// Returns the first row whose cell in column colName is the int value, or -1 when the
        /// column is unknown or no row matches.
        /// </summary>
        public int GetIndex(string colName, int value)
        {
            var nc = MData.ColCount;
            var cur = -1;
            for (var i = 0; i < nc; i++)
            {
                if (MData.Columns[i].SysName != colName) continue;
                cur = i;
                break;
            }
            if (cur < 0)
                return -1;
            return GetIndex(cur, value);
        }


        /// <summary>
        /// Scans every MData row in data order. Cells that are not boxed ints, such as DBNull or
        /// long values, are skipped. rowValues is searched with Equals, so it must hold ints too: a
        /// boxed long 5 in it never matches a cell holding int 5. An empty int array comes back
        /// when nothing matches.
        /// </summary>
        public int[] GetIndexes(int colIndex, ArrayList rowValues)
        {
            // выбираем строки из MyTData
            var arrs = new ArrayList();

            for (var i = 0; i < MData.RowCount; i++)
            {
                var cur = MData[i, colIndex];
                if (!(cur is int))
                {
                    continue;
                }
                if (rowValues.Contains((int)cur))
                {
                    arrs.Add(i);
                }
            }
            return (int[])(arrs.ToArray(typeof(int)));
        }

        /// <summary>
        /// Same scan as the one-column overload, but a row is taken only when both cells are ints,
        /// the first is in rowValues and the second equals rowValues2. Example: rowValues {3, 4}
        /// with rowValues2 1 keeps rows holding (3, 1) or (4, 1) and skips (3, 2).
        /// </summary>
        public int[] GetIndexes(int colIndex, ArrayList rowValues, int colIndex2, int rowValues2)
        {
            // выбираем строки из MyTData
            var arrs = new ArrayList();

            for (var i = 0; i < MData.RowCount; i++)
            {
                var cur = MData[i, colIndex];
                var cur2 = MData[i, colIndex2];
                if (!(cur is int) || !(cur2 is int))
                {
                    continue;
                }
                if (rowValues.Contains((int)cur) && ((int)cur2 == rowValues2))
                {
                    arrs.Add(i);
                }
            }
            return (int[])(arrs.ToArray(typeof(int)));
        }


        public int GetIndex(int colIndex, int value)
        {
            for (var i = 0; i < MData.RowCount; i++)
            {
                var cur = MData[i, colIndex];
                // as int? yields null for a non-int cell, and the lifted comparison with value is
                // then false, so such cells never match.
                if (cur as int? == value)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// String counterpart of GetIndex: finds the column by SysName, then returns the first row
        /// whose cell is a string equal to value by case-sensitive ordinal comparison. value has to
        /// be non-null once any string cell is reached, because Equals is called on it.
        /// </summary>
        public int GetIndex(string colName, string value)
        {
            var nc = MData.ColCount;
            var cur = -1;

            int i;
            for (i = 0; i < nc; i++)
            {
                if (MData.Columns[i].SysName != colName) continue;
                cur = i;
                break;
            }

            if (cur < 0)
                return -1;

            for (i = 0; i < MData.RowCount; i++)
            {
                var curobj = MData[i, cur];
                var cur2 = curobj as string;
                if (cur2 == null)
                    continue;
                if (value.Equals(cur2))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Освобождает все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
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

        #region Код, автоматически созданный конструктором компонентов

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.GridGroupingControl = new Branelix.Tools.Components.TableControl.TableControl();
            ((System.ComponentModel.ISupportInitialize)(this.GridGroupingControl)).BeginInit();
            this.SuspendLayout();

            this.GridGroupingControl.Appearance.AnyCell.AutoSize = false;
            this.GridGroupingControl.Appearance.AnyRecordFieldCell.CellType = "Static";
            this.GridGroupingControl.Appearance.AnyRecordFieldCell.ReadOnly = true;

            this.GridGroupingControl.ChildGroupOptions.IsExpandedInitialValue = true; // then all the groups are created as expanded.
            this.GridGroupingControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GridGroupingControl.Location = new System.Drawing.Point(0, 0);
            this.GridGroupingControl.Name = "GridGroupingControl";
            this.GridGroupingControl.ShowGroupDropArea = true;
            this.GridGroupingControl.Size = new System.Drawing.Size(632, 552);
            this.GridGroupingControl.TabIndex = 0;

            this.GridGroupingControl.TableDescriptor.AllowEdit = false;
            this.GridGroupingControl.TableDescriptor.AllowNew = false;
            this.GridGroupingControl.TableDescriptor.AllowRemove = false;

            this.GridGroupingControl.TableOptions.AllowSelection = GridSelectionFlags.Any;

            this.GridGroupingControl.TopLevelGroupOptions.ShowAddNewRecordBeforeDetails = false;
            this.GridGroupingControl.TopLevelGroupOptions.ShowCaption = false;
            this.GridGroupingControl.TopLevelGroupOptions.ShowFilterBar = true;
            this.GridGroupingControl.TopLevelGroupOptions.ShowSummaries = false;
            // 
            // TableView
            // 
            this.Controls.Add(this.GridGroupingControl);
            this.Name = "TableView";
            this.Size = new System.Drawing.Size(632, 552);
            ((System.ComponentModel.ISupportInitialize)(this.GridGroupingControl)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        #region Дополнительные методы.

        /// <summary>
        /// A null column name clears every record filter; otherwise only the filter registered
        /// under that column name is removed.
        /// </summary>
        public void ClearFilter(string colName)
        {
            if (colName == null)
            {
                ClearAllFilters();
            }
            else
                GridGroupingControl.TableDescriptor.RecordFilters.Remove(colName);
        }

        public void ClearAllFilters()
        {
            GridGroupingControl.TableDescriptor.RecordFilters.Clear();
        }

        /// <summary>
        /// Turns each TableFilterDesc into a Syncfusion FilterCondition and joins them all with one
        /// logical operator in a single RecordFilterDescriptor for the column. The descriptor is
        /// added to the filters already present, so filters on other columns stay until ClearFilter
        /// or ClearAllFilters removes them.
        /// </summary>
        public void ApplyFilter(string colName, LogicalOpertion lop, TableFilterDesc[] arrOfOp)
        {
            var fc = new Syncfusion.Grouping.FilterCondition[arrOfOp.Length];
            for (var i = 0; i < arrOfOp.Length; i++)
                fc[i] = arrOfOp[i].GetFilterCond();

            Syncfusion.Grouping.FilterLogicalOperator fil = lop == LogicalOpertion.And ? Syncfusion.Grouping.FilterLogicalOperator.And : Syncfusion.Grouping.FilterLogicalOperator.Or;

            var rf = new Syncfusion.Grouping.RecordFilterDescriptor(colName, fil, fc);

            GridGroupingControl.TableDescriptor.RecordFilters.Add(rf);
        }

        /// <summary>
        /// Single-condition form of ApplyFilter; the descriptor is added without removing existing
        /// filters.
        /// </summary>
        public void ApplyFilter(string colName, TableFilterDesc filtdesc)
        {
            Syncfusion.Grouping.FilterCondition fc = filtdesc.GetFilterCond();
            var rf = new Syncfusion.Grouping.RecordFilterDescriptor(colName, fc);

            GridGroupingControl.TableDescriptor.RecordFilters.Add(rf);
        }

        #endregion

        /// <summary>
        /// Polls every 300 ms until the window handle exists, because Invoke needs a handle, and
        /// switches the cursor through Invoke so the change runs on the UI thread. The grid gets
        /// MData's current table, not the MyTData copy; any exception is logged and not rethrown,
        /// and the finally block restores the default cursor even after a failure.
        /// </summary>
        public override void RefreshAll()
        {
            while (!this.IsHandleCreated)
                System.Threading.Thread.Sleep(300);

            // wait cursor
            this.Invoke(new MethodInvoker(() => { GridGroupingControl.Cursor = Cursors.WaitCursor; }));
            try
            {
                GridGroupingControl.UpdateDataSource(MData.Data as DataTable);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            finally
            {
                this.Invoke(new MethodInvoker(() => { GridGroupingControl.Cursor = Cursors.Default; }));
            }
        }


        protected void EndUpdate()
        {
            GridGroupingControl.EndUpdate(true);
        }

        protected void TableRefresh()
        {
            GridGroupingControl.Refresh();
        }


        /// <summary>
        /// Base SetNode runs first because it assigns TreeNode and Params, which are read below. A
        /// node without data leaves the grid as it was and does not enable it.
        /// </summary>
        public override void SetNode(SystemStateNode node, Zalsazo.LogicalRepresentation.Parameters.BaseParams @params)
        {
            base.SetNode(node, @params);

            BaseData data = TreeNode.Data;
            if (data == null)
                return;

            // MData is assigned only when the node data is a BaseTableData; other data leaves
            // MData as it was, so the exception below fires only when no table data has ever been
            // set.
            if (data is Branelix.Pelvono.GUI.SystemStateTree.Data.BaseTableData)
                MData = (Branelix.Pelvono.GUI.SystemStateTree.Data.BaseTableData)TreeNode.Data;

            if (MData == null)
            {
                var e = new ArgumentException("Данные пусты (null), или невозможно их приведение к типу BaseTableData");
                Log.Error(e);
                throw e;
            }

            // The grid is bound to a copy (DataTable.Copy duplicates schema and rows); if Data is
            // not a DataTable, MyTData keeps its earlier value, which is null on the first call.
            var tData = MData.Data as DataTable;
            if (tData != null)
                MyTData = tData.Copy();
            GridGroupingControl.DataSource = MyTData;

            // Applies a stored grid layout when the node params are TableParams; other params
            // leave the grid's current layout.
            var p = Params as TableParams;
            if (p != null)
                GridGroupingControl.ApplyDescription(p.TableDescription);

            GridGroupingControl.Enabled = true;
        }

        /// <summary>
        /// Shows Change and Delete and enables them only when the current record's UserID equals
        /// the logged-in user id. A missing record, a missing column or a non-int value is logged
        /// and treated as -1, which leaves both items disabled unless the user id itself is -1.
        /// </summary>
        private void SetViewAccordingPrivilleges()
        {
            int whatUserDataHave;
            try
            {
                whatUserDataHave =
                    (int)GridGroupingControl.Table.CurrentRecord.GetValue("UserID");
            }
            catch (Exception e)
            {
                Log.Error(e);
                whatUserDataHave = -1;
            }

            // Both ids are written to the log at error level on every call.
            Log.Error(string.Format("В таблице - {0}, наш пользователь имеет {1}",
                whatUserDataHave, GlobalSettings.UserId));


            _menuItemChange.Visible = true;
            _menuItemDelete.Visible = true;

            if (whatUserDataHave == GlobalSettings.UserId)
            {
                Log.Debug("setting menuItem[Change|Delete]=true");
                _menuItemChange.Enabled = true;
                _menuItemDelete.Enabled = true;
            }
            else
            {
                Log.Debug("setting menuItem[Change|Delete]=false");
                _menuItemChange.Enabled = false;
                _menuItemDelete.Enabled = false;
            }
        }

        /// <summary>
        /// The first item of the inherited contextMenu goes to position 0 with a separator after
        /// it, and all other items follow in the order added here. Items are created once and
        /// reused, so contextMenu_Popup must reset their visibility on each opening.
        /// </summary>
        protected void InitMenu()
        {
            GridGroupingControl.ContextMenu.MenuItems.Add(0, contextMenu.MenuItems[0]);
            GridGroupingControl.ContextMenu.MenuItems.Add(1, _menuItemDelimiter0);
            GridGroupingControl.ContextMenu.MenuItems.AddRange(new[] {
                                                                      _menuItemDelimerGraph,
                                                                      
                                                                      _menuItemSpreadGraph,_menuItemCustomSpreadGraph,
                                                                      _menuItemDistributionGraph,
                                                                      _menuItemTradeTable,
                                                                      _menuItemAddToGroup,
                                                                      _menuItemChange,
                                                                      _menuItemDelete,
                                                                      _menuItemDeleteFromGroup,
                                                                      _menuItemStartTask,
                                                                      _menuItemStopTask,
                                                                      _menuItemReportParams,
                                                                      _menuItemSignalInfo,
                                                                      _menuItemGenerateNotificationDeal,
                                                                      _menuItemGenerateRequestDeal,
                                                                      _menuItemGenerateReportDeal
                                                                  });
            // Add with a caption and an item array creates a new parent item; it is the last item
            // at this point, which is why the next line takes it by Count - 1, so that line must
            // stay directly after this one.
            GridGroupingControl.ContextMenu.MenuItems.Add("Отчёты по сделкам с участием открытых инсайдеров", new[] {
                                                                      _menuItemGenerateReportInsider1,
                                                                      _menuItemGenerateReportInsider2,
                                                                      _menuItemGenerateReportInsider3
                                                                  });
            _menuItemGenerateReportInsider = GridGroupingControl.ContextMenu.MenuItems[GridGroupingControl.ContextMenu.MenuItems.Count - 1];
            GridGroupingControl.ContextMenu.MenuItems.Add(_menuItemGenerateFsfrReportExcel);
            GridGroupingControl.ContextMenu.MenuItems.Add(_menuItemGenerateInsiderReportWord);
            GridGroupingControl.ContextMenu.MenuItems.Add(_menuItemGenerateHftReportWord);
            GridGroupingControl.ContextMenu.MenuItems.Add(_menuItemGenerateHftReportExcel);
            GridGroupingControl.ContextMenu.MenuItems.Add(_menuItemShowUserIDs);
            // Every opening recomputes the item states through contextMenu_Popup.
            GridGroupingControl.ContextMenu.Popup += contextMenu_Popup;

            // The captions set below double as keys for PrepareMenu, which hides items whose text
            // contains listed fragments, so changing a caption can change the pages on which it is
            // hidden.
            _menuItemDelimiter0.Text = "-";

            _menuItemDelimerGraph.Text = "-";
            _menuItemSpreadGraph.Text = "Построить график спреда";
            _menuItemSpreadGraph.Click += OnSpreadGraphClick;
            _menuItemCustomSpreadGraph.Text = "Построить график спреда ...";
            _menuItemCustomSpreadGraph.Click += OnCustomSpreadGraphClick;

            _menuItemDistributionGraph.Text = "Построить распределение";
            _menuItemDistributionGraph.Click += OnDistributionGraphClick;

            _menuItemTradeTable.Text = "Построить таблицу котировок";
            _menuItemTradeTable.Click += OnTradeTableClick;
            // Add to group has no Click handler; its subitems are rebuilt on each opening from the
            // group nodes and share OnGroupClick.
            _menuItemAddToGroup.Text = "Добавить в группу";
            _menuItemChange.Text = "Изменить";
            _menuItemChange.Click += MenuItemChange_Click;

            _menuItemReportParams.Text = "Параметры отчета";
            _menuItemReportParams.Click += MenuItemReportParams_Click;


            _menuItemDelete.Text = "Удалить";
            _menuItemDelete.Click += MenuItemDelete_Click;

            _menuItemDeleteFromGroup.Text = "Удалить из группы";
            _menuItemDeleteFromGroup.Click += OnDeleteFromGroupClick;
            _menuItemStartTask.Text = "Запустить задание";
            _menuItemStartTask.Click += OnStartTaskClick;

            _menuItemStopTask.Text = "Остановить задание";
            _menuItemStopTask.Click += OnStopTaskClick;

            _menuItemSignalInfo.Text = "Информация о сигнале";
            _menuItemSignalInfo.Click += OnSignalInfoClick;

            _menuItemGenerateNotificationDeal.Text = "Уведомление о нестандартной сделке";
            _menuItemGenerateNotificationDeal.Click += OnGenerateNotificationDealClick;

            _menuItemGenerateRequestDeal.Text = "Запрос о предоставлении сведений по нестандартной сделке";
            _menuItemGenerateRequestDeal.Click += OnGenerateRequestDealClick;

            _menuItemGenerateReportDeal.Text = "Отчет о проверке нестандартной сделки";
            _menuItemGenerateReportDeal.Click += OnGenerateReportDealClick;

            _menuItemGenerateReportInsider1.Text = "Отчёт по сделкам с участием открытых инсайдеров до события";
            _menuItemGenerateReportInsider1.Click += OnGenerateReportInsider1Click;

            _menuItemGenerateReportInsider2.Text = "Отчёт по сделкам с участием открытых инсайдеров после события";
            _menuItemGenerateReportInsider2.Click += OnGenerateReportInsider2Click;

            _menuItemGenerateReportInsider3.Text = "Отчёт по разнонаправленным сделкам с участием открытых инсайдеров";
            _menuItemGenerateReportInsider3.Click += OnGenerateReportInsider3Click;

            _menuItemGenerateFsfrReportExcel.Text = "Отчёты о нестандартных сделках (в MS Excel)";
            _menuItemGenerateFsfrReportExcel.Click += OnGenerateFsfrReportExcelClick;

            _menuItemGenerateInsiderReportWord.Text = "Отчет об аномальном объеме сделок (Word)";
            _menuItemGenerateInsiderReportWord.Click += OnGenerateInsiderReportWordClick;

            _menuItemGenerateHftReportWord.Text = "Отчет по HFT (Word)";
            _menuItemGenerateHftReportWord.Click += OnGenerateHftReportWordClick;
            
            _menuItemGenerateHftReportExcel.Text = "Отчет по HFT (Excel)";
            _menuItemGenerateHftReportExcel.Click += OnGenerateHftReportExcelClick;

            _menuItemShowUserIDs.Text = "Идентификаторы пользователей...";
             _menuItemShowUserIDs.Click += MenuItemShowUserIDs_Click;
        }

        /// <summary>
        /// Runs after contextMenu_Popup and only hides items, never shows them. For each rule whose
        /// key occurs in the page name, compared case-insensitively, every top-level item whose
        /// caption contains a listed fragment is hidden; several keys can match one page and their
        /// lists add up. Subitems are not visited, so the insider submenu is hidden through its
        /// parent caption. Any exception stops the hiding silently.
        /// </summary>
        protected void PrepareMenu(object sender, EventArgs e)
        {
            try {
                // Products other than Check4Trick keep the menu exactly as contextMenu_Popup left
                // it.
                if (GlobalSettings.Product != ProductType.Check4Trick)
                    return;
                var menuRules = new Dictionary<string, List<string>>();
                // Same text as the caption of _menuItemShowUserIDs, so this fragment hides that
                // item.
                const string showgroup = "Идентификаторы пользователей...";
                menuRules.Add("Фирмы", new List<string>() { "Параметры отчета", showgroup });
                menuRules.Add("Торговые счета", new List<string>() { "Параметры отчета", showgroup });
                menuRules.Add("Режимы торгов", new List<string>() { "Параметры отчета", showgroup });
                menuRules.Add("Сигналы", new List<string>() { "Параметры отчета", showgroup, "Отчет по HFT (Word)", "Отчет по HFT (Excel)", "Отчет об аномальном объеме сделок (Word)", "Информация о сигнале" });
                menuRules.Add("Метрики", new List<string>() { "Параметры отчета", showgroup });
                // Fragments are substrings, not whole captions: "по нестандартной сделке" hides
                // the request item "Запрос о предоставлении сведений по нестандартной сделке", and
                // "График спреда" hides both spread items, whose captions contextMenu_Popup sets
                // to "График спреда для ...".
                menuRules.Add("Критерии", new List<string>() { "Параметры отчета", "Уведомление о нестандартной сделке", "Отчет о проверке нестандартной сделки", "Отчёты по сделкам с участием открытых инсайдеров", "Отчёты о нестандартных сделках (в MS Excel)", "Отчет об аномальном объеме сделок (Word)", "Отчет по HFT (Word)", "Отчет по HFT (Excel)", "Добавить в группу", "Удалить из группы", "График спреда", "по нестандартной сделке", "открытых инсайдеров", "Построить таблицу котировок", "Информация о сигнале", "Построить распределение", showgroup });
                menuRules.Add("Инструменты", new List<string>() { "Параметры отчета", "График спреда", showgroup });
                menuRules.Add("Таблица заявок", new List<string>() { showgroup });
                menuRules.Add("Таблица сделок", new List<string>() { showgroup });
                menuRules.Add("Задания", new List<string> { showgroup, "Параметры отчета" });
                // A partial word as key matches any page whose name contains it.
                menuRules.Add("портфелей", new List<string> { showgroup, "Параметры отчета" });

                foreach (var pair in menuRules)
                {
                    if (!CurrentPage.ToLower().Contains(pair.Key.ToLower()))
                        continue;
                    foreach (MenuItem item in GridGroupingControl.ContextMenu.MenuItems)
                        foreach (var restrict in pair.Value)
                            if (item.Text.ToLower().Contains(restrict.ToLower()))
                            {
                                item.Visible = false;
                            }
                }
            } catch(Exception) {}
        }



        /// <summary>
        /// The export item is looked up by its Name across the whole menu tree before the try
        /// block; if no item has that name, indexing [0] throws out of the handler. It is enabled
        /// only while the grid has at least one selected range.
        /// </summary>
        void contextMenu_Popup(object sender, EventArgs e)
        {
            GridGroupingControl.ContextMenu.MenuItems.Find("Экспортировать выделенные ячейки в файл...", true)[0].Enabled = (GridGroupingControl.TableControl.Selections.Ranges.Info.Length != 0);

            try
            {
                // Всплывающее меню является только в окнах главной таблице. 
                if (this is ChoiceTableView)
                    return;


                // Resets items that only some nodes show, since the same item objects persist from
                // the previous opening.
                _menuItemDelimerGraph.Visible = false;
                _menuItemChange.Visible = false;
                _menuItemDelete.Visible = false;

                // On the instruments node with a current record, both spread items are captioned
                // with the record's SecCode, e.g. "График спреда для ABC"; the trade table item
                // stays hidden on both branches.
                if (TreeNode.Id.Equals(GlobalSettings.InsrumentsGuid)
                    && (GridGroupingControl.Table.CurrentRecord != null))
                {
                    _menuItemSpreadGraph.Text = "График спреда для " + GridGroupingControl.Table.CurrentRecord.GetValue("SecCode");
                    _menuItemSpreadGraph.Visible = true;

                    _menuItemCustomSpreadGraph.Text = "График спреда для " + GridGroupingControl.Table.CurrentRecord.GetValue("SecCode") + " с ... по ...";
                    _menuItemCustomSpreadGraph.Visible = true;

                    _menuItemTradeTable.Visible = false;

                    _menuItemDelimerGraph.Visible = true;
                }
                else
                {
                    _menuItemSpreadGraph.Visible = false;
                    _menuItemCustomSpreadGraph.Visible = false;
                    _menuItemTradeTable.Visible = false;
                }

                _menuItemDistributionGraph.Visible = false;

                // One handler serves every group subitem; OnGroupClick reads the target group from
                // the clicked MenuItemWid.
                var handler = new EventHandler(OnGroupClick);

                // The submenu is emptied and rebuilt from the current children of the matching
                // groups node at every opening, so newly added groups appear at once.
                _menuItemAddToGroup.MenuItems.Clear();
                _menuItemAddToGroup.Visible = false;

                if (GridGroupingControl.Table.CurrentRecord != null)
                {
                    // Only the first matching node id in this chain applies. Instruments,
                    // criteria, firms and trading accounts set _groupType and fill the group
                    // submenu; metrics and tasks only check ownership.
                    if (TreeNode.Id.Equals(GlobalSettings.InsrumentsGuid))
                    {
                        _groupType = ConstSec;

                        _menuItemDelimerGraph.Visible = true;
                        _menuItemAddToGroup.Visible = true;

                        SystemStateNode group = GlobalSettings.StateTree.FindByGuid(GlobalSettings.InsrumentsGroupsGuid);
                        if (group != null)
                        {
                            // The submenu item is disabled, not hidden, when the groups node has
                            // no children.
                            _menuItemAddToGroup.Enabled = group.Nodes.Count > 0;
                            for (var i = 0; i < group.Nodes.Count; i++)
                            {
                                var group2 = new MenuItemWid(((SystemStateNode)group.Nodes[i]).Name, ((SystemStateNode)group.Nodes[i]).Params.Tag);
                                group2.Click += handler;
                                _menuItemAddToGroup.MenuItems.Add(group2);
                            }
                        }
                    }
                    else
                        if (TreeNode.Id.Equals(GlobalSettings.CritereaGuid))
                        {
                            _groupType = ConstCriteria;

                            _menuItemDelimerGraph.Visible = true;
                            _menuItemAddToGroup.Visible = true;

                            // Criteria also get Change and Delete, enabled only for the user's own
                            // rows.
                            SetViewAccordingPrivilleges();

                            SystemStateNode group = GlobalSettings.StateTree.FindByGuid(GlobalSettings.CritereaGroupsGuid);
                            if (group != null && _menuItemAddToGroup != null && group.Nodes != null)
                            {

                                _menuItemAddToGroup.Enabled = group.Nodes.Count > 0;
                                for (var i = 0; i < group.Nodes.Count; i++)
                                {
                                    var group2 = new MenuItemWid(((SystemStateNode)group.Nodes[i]).Name, ((SystemStateNode)group.Nodes[i]).Params.Tag);
                                    group2.Click += handler;
                                    _menuItemAddToGroup.MenuItems.Add(group2);
                                }
                            }
                        }
                        else
                            if (TreeNode.Id.Equals(GlobalSettings.ParticipantsFirmGuid))
                            {
                                _groupType = ConstPartFirm;

                                _menuItemDelimerGraph.Visible = true;
                                _menuItemAddToGroup.Visible = true;

                                SystemStateNode group = GlobalSettings.StateTree.FindByGuid(GlobalSettings.ParticipantsFirmGroupsGuid);
                                if (group != null)
                                {
                                    _menuItemAddToGroup.Enabled = group.Nodes.Count > 0;
                                    for (var i = 0; i < group.Nodes.Count; i++)
                                    {
                                        var group2 = new MenuItemWid(((SystemStateNode)group.Nodes[i]).Name, ((SystemStateNode)group.Nodes[i]).Params.Tag);
                                        group2.Click += handler;
                                        _menuItemAddToGroup.MenuItems.Add(group2);
                                    }
                                }
                            }
                            else
                                if (TreeNode.Id.Equals(GlobalSettings.ParticipantsTrdAcctGuid))
                                {
                                    _groupType = ConstPartTracc;

                                    _menuItemDelimerGraph.Visible = true;
                                    _menuItemAddToGroup.Visible = true;

                                    SystemStateNode group = GlobalSettings.StateTree.FindByGuid(GlobalSettings.ParticipantsTrdAcctGroupsGuid);
                                    if (group != null)
                                    {
                                        _menuItemAddToGroup.Enabled = group.Nodes.Count > 0;
                                        for (var i = 0; i < group.Nodes.Count; i++)
                                        {
                                            var group2 = new MenuItemWid(((SystemStateNode)group.Nodes[i]).Name, ((SystemStateNode)group.Nodes[i]).Params.Tag);
                                            group2.Click += handler;
                                            _menuItemAddToGroup.MenuItems.Add(group2);
                                        }
                                    }
                                }
                                else
                                    if (TreeNode.Id.Equals(GlobalSettings.MetricsGuid))
                                    {
                                        SetViewAccordingPrivilleges();
                                    }
                                    else
                                        if (TreeNode.Id.Equals(GlobalSettings.TasksGuid))
                                        {
                                            SetViewAccordingPrivilleges();
                                        }
                }

                // When the view lists a group's members, its parent is one of the groups nodes.
                // These checks are independent, set _groupType for OnDeleteFromGroupClick and show
                // Delete from group even without a current record; client groups get no separator.
                _menuItemDeleteFromGroup.Visible = false;
                if (TreeNode.ParentNode != null)
                {
                    if (TreeNode.ParentNode.Id.Equals(GlobalSettings.InsrumentsGroupsGuid))
                    {
                        _groupType = ConstSec;
                        _menuItemDelimerGraph.Visible = true;
                        _menuItemDeleteFromGroup.Visible = true;
                    }

                    if (TreeNode.ParentNode.Id.Equals(GlobalSettings.CritereaGroupsGuid))
                    {
                        _groupType = ConstCriteria;
                        _menuItemDelimerGraph.Visible = true;
                        _menuItemDeleteFromGroup.Visible = true;
                    }

                    if (TreeNode.ParentNode.Id.Equals(GlobalSettings.ParticipantsFirmGroupsGuid))
                    {
                        _groupType = ConstPartFirm;
                        _menuItemDelimerGraph.Visible = true;
                        _menuItemDeleteFromGroup.Visible = true;
                    }

                    if (TreeNode.ParentNode.Id.Equals(GlobalSettings.ParticipantsTrdAcctGroupsGuid))
                    {
                        _groupType = ConstPartTracc;
                        _menuItemDelimerGraph.Visible = true;
                        _menuItemDeleteFromGroup.Visible = true;
                    }

                    if (TreeNode.ParentNode.Id.Equals(GlobalSettings.ClientGroupsGuid))
                    {
                        _groupType = ConstClientgroups;
                        _menuItemDeleteFromGroup.Visible = true;
                    }
                }
                // Metrics set ConstMetric after the checks above, so MenuItemChange_Click takes
                // its metric branch on this page.
                if (TreeNode.Id.Equals(GlobalSettings.MetricsGuid))
                {
                    _groupType = ConstMetric;
                    _menuItemDelimerGraph.Visible = true;
                }

                // Start and stop items appear only on the tasks node with a current record.
                _menuItemStartTask.Visible = false;
                _menuItemStopTask.Visible = false;

                if (GridGroupingControl.Table.CurrentRecord != null)
                {
                    if (TreeNode.Id.Equals(GlobalSettings.TasksGuid))
                    {
                        _menuItemDelimerGraph.Visible = true;
                        _menuItemStartTask.Visible = true;
                        _menuItemStopTask.Visible = true;

                        // StateName must be a string and UserID a boxed int here; a DBNull value
                        // makes the cast throw, and the exception leaves the handler after
                        // PrepareMenu runs.
                        var tstateName = (string)GridGroupingControl.Table.CurrentRecord.GetValue("StateName");
                        var tauthorId = (int)GridGroupingControl.Table.CurrentRecord.GetValue("UserID");

                        // Example: a task in state "Запущено" owned by the current user gets Stop
                        // enabled and Start disabled; the same task owned by another user gets
                        // both disabled by the check below.
                        if (tstateName.Equals("Запускается") || tstateName.Equals("Запущено"))
                        {
                            _menuItemStartTask.Enabled = false;
                            _menuItemStopTask.Enabled = true;
                        }
                        else
                        {
                            _menuItemStartTask.Enabled = true;
                            _menuItemStopTask.Enabled = false;
                        }

                        if (tauthorId != GlobalSettings.UserId)
                        {
                            _menuItemStartTask.Enabled = false;
                            _menuItemStopTask.Enabled = false;
                        }
                    }
                }

                // The report parameters item ends up visible for every node; PrepareMenu is what
                // hides it on listed pages.
                _menuItemReportParams.Visible = false;
                _menuItemReportParams.Visible = true;

                // Signal report items apply to the page named "Сигналы" or to nodes under the
                // signals tables node, and only with a current record. Items tied to DirName "EQ"
                // show only for that market; the Excel item also shows for "FO".
                if ((GridGroupingControl.Table.CurrentRecord != null)
                    && (GetNode().Name.Equals("Сигналы") || GetNode().ParentNode.Id.Equals(GlobalSettings.SignalsTablesGuid)))
                {
                    _menuItemSignalInfo.Visible = true;
                    _menuItemGenerateNotificationDeal.Visible = GlobalSettings.Market.DirName.Equals("EQ");
                    _menuItemGenerateRequestDeal.Visible = GlobalSettings.Market.DirName.Equals("EQ");
                    _menuItemGenerateReportDeal.Visible = GlobalSettings.Market.DirName.Equals("EQ");

                    _menuItemGenerateInsiderReportWord.Visible = true;
                    _menuItemGenerateHftReportWord.Visible = true;
                    _menuItemGenerateHftReportExcel.Visible = true;
                    _menuItemGenerateReportInsider.Visible = GlobalSettings.Market.DirName.Equals("EQ");
                    _menuItemGenerateFsfrReportExcel.Visible = GlobalSettings.Market.DirName.Equals("EQ") ||
                           GlobalSettings.Market.DirName.Equals("FO");
                }
                else
                {
                    // Outside signal pages every signal report item is hidden, the insider submenu
                    // included.
                    _menuItemSignalInfo.Visible = false;
                    _menuItemGenerateNotificationDeal.Visible = false;
                    _menuItemGenerateRequestDeal.Visible = false;
                    _menuItemGenerateReportDeal.Visible = false;
                    _menuItemGenerateReportInsider.Visible = false;
                    _menuItemGenerateFsfrReportExcel.Visible = false;
                    _menuItemGenerateHftReportWord.Visible = false;
                    _menuItemGenerateHftReportExcel.Visible = false;
                    _menuItemGenerateInsiderReportWord.Visible = false;
                }
            }
            finally {
                // PrepareMenu runs even when the try block returns early or throws, so the page
                // rules have the last word on visibility.
                PrepareMenu(sender, e);
            }
        }

        /// <summary>
        /// Opens or creates a spread chart for the current record's SecCode and SecBoard. The view
        /// name identifies the chart: an interval gives "code с start" when online or "code start -
        /// stop" otherwise, the day type gives "code сегодня", and any other type leaves the name
        /// empty. A node with the same name under the spread root is reused with its original
        /// params; otherwise a new node is added there and opened.
        /// </summary>
        private void SpreadGraph(DateTime start, DateTime stop, bool online, int type, bool agr, bool showOrders)
        {
            string secCode = (string)GridGroupingControl.Table.CurrentRecord.GetValue("SecCode");
            string secBoard = (string)GridGroupingControl.Table.CurrentRecord.GetValue("SecBoard");

            SystemStateNode instr = GlobalSettings.StateTree.FindByGuid(GlobalSettings.InsrumentsSpreadGuid);
            string viewName = "";
            if (type == (int)OptionsSpread.Interval)
            {
                if (online)
                    viewName = secCode + " с " + start;
                else
                    viewName = secCode + " " + start + " - " + stop;
            }
            // Example: code ABC with the day type is named "ABC сегодня" whatever the dates, so a
            // second click reopens the first chart.
            if (type == (int)OptionsSpread.Day)
                viewName = secCode + " сегодня";
            foreach (SystemStateNode sp in instr.Nodes)
            {
                if (!sp.Name.Equals(viewName))
                    continue;
                //Если данный спред уже строился, то открывается созданный ранее вид
                // (its open view is closed first: a second view would empty the shared data)
                GlobalSettings.MUserInterface.MainContainer.DelControl(sp.Id);
                GlobalSettings.MUserInterface.MainContainer.AddView(Type.GetType(sp.ViewerTypeFullName), sp.Name, sp);
                return;
            }

            // создаем узел, добавляем в дерево, и открываем окно, если его нет
            var sec = new SystemStateNode(viewName, typeof(SecSpreadData).FullName, typeof(SecSpreadView).FullName);
            sec.ImageIndex = 0;
            // Online charts refresh at the default graph period; historical ones get 0.
            sec.RefreshTime = online ? GlobalSettings.DefaultGraphRefreshTime : 0;
            sec.EtalonParams = SpreadView.MakeParams(secCode, secBoard, start, stop, online, type, agr, showOrders);
            instr.AddNode(sec);

            GlobalSettings.MUserInterface.MainContainer.AddView(Type.GetType(sec.ViewerTypeFullName), sec.Name, sec);
        }

        /// <summary>
        /// Day chart over the current time interval settings, not online, without aggregation or
        /// orders.
        /// </summary>
        private void OnSpreadGraphClick(object sender, EventArgs e)
        {
            SpreadGraph(GlobalSettings.CurrentSettings.CurrentTimeIntervalFrom, GlobalSettings.CurrentSettings.CurrentTimeIntervalTo, false, (int)OptionsSpread.Day, false, false);
        }

        /// <summary>
        /// Acts only on OK. type starts at 0 and is set from the radio buttons, with the today
        /// check made last; the dialog's dates and its online, aggregation and orders flags pass
        /// straight to SpreadGraph.
        /// </summary>
        private void OnCustomSpreadGraphClick(object sender, EventArgs e)
        {
            var cd = new TimeIntervalDialog();
            if (cd.ShowDialog() == DialogResult.OK)
            {

                int type = 0;
                if (cd.HistoryRadioButton.Checked)
                    type = (int)OptionsSpread.Interval;
                if (cd.TodayRadioButton.Checked)
                    type = (int)OptionsSpread.Day;

                SpreadGraph(cd.BeginDateTime.Value, cd.EndDateTime.Value, cd.OnlineCheckBox.Checked, type, cd.AgrCheckBox.Checked, cd.OrdersCheckBox.Checked);
            }
        }

        // вернет список выделенных сигналов в таблице
        // список содержит количество сигналов, равное числу выбранных строк
        // если сигнал один, таблица - одна, но строк выбрано 5, то в списке 5 сигналов
        private IList<SignalId> GetSelectedSignals()
        {
            var result = new List<SignalId>();

            // все выделенные строки
            var rows = GridGroupingControl.TableControl.Selections.GetSelectedRows(true, true);
            // Each selected range is walked from Top to Bottom inclusive in display-row numbers;
            // display rows without a parent record are skipped. A SignalType that is not a string,
            // such as DBNull, gives type 'C'; otherwise its first character is the type.
            foreach (GridRangeInfo area in rows)
            {
                for (var i = area.Top; i <= area.Bottom; i++)
                {
                    var rec = GridGroupingControl.TableControl.Table.DisplayElements[i].ParentRecord;
                    if (rec == null)
                        continue;
                    var sig = new SignalId();
                    sig.Id = (int)rec.GetValue("CUSTOMSIGNALS_ID");
                    var type = rec.GetValue("SignalType") as string;
                    sig.Type = type == null ? 'C' : type[0];
                    result.Add(sig);
                }
            }
            return result;
        }

        /// <summary>
        /// Chooses between showing one report and saving a batch. No selection shows the current
        /// signal, more than one selected row saves them all, and exactly one shows only when it
        /// has the current signal's Id and Type. Example: selection {7, 'C'} with current {7, 'C'}
        /// gives true; with current {8, 'C'} it gives false and the one selected signal is saved.
        /// </summary>
        private bool ShowReport(IList<SignalId> signalList, SignalId signal)
        {
            if (signalList.Count > 1)
                return false;
            if (signalList.Count == 0)
                return true;

            // теперь, если в списке выделенных один сигнал, то проверим - это же он или нет?
            if ((signal.Id == signalList[0].Id) &&
                (signal.Type == signalList[0].Type))
                return true;
            return false;
        }

        /// <summary>
        /// Without a current record the SignalId is returned as freshly created, with no field set
        /// here. Otherwise Id comes from CUSTOMSIGNALS_ID, which must be a boxed int, and Type
        /// follows the same 'C' default as GetSelectedSignals.
        /// </summary>
        private SignalId GetCurrentSignal()
        {
            var signal = new SignalId();
            if (GridGroupingControl.Table.CurrentRecord == null)
                return signal;
            signal.Id = (int)GridGroupingControl.Table.CurrentRecord.GetValue("CUSTOMSIGNALS_ID");
            var type = GridGroupingControl.Table.CurrentRecord.GetValue("SignalType") as string;
            signal.Type = type == null ? 'C' : type[0];
            return signal;
        }

        /// <summary>
        /// Opens the signal dialog for the current record's signal only, ignoring any wider
        /// selection.
        /// </summary>
        private void OnSignalInfoClick(object sender, EventArgs e)
        {
            SignalId signal = GetCurrentSignal();
            TaskDialogFactory.RunSignalDialog(signal.Id, signal.Type);
        }

        /// <summary>
        /// Shows the notification for one signal or saves notifications for the whole selection, as
        /// ShowReport decides.
        /// </summary>
        private void OnGenerateNotificationDealClick(object sender, EventArgs e)
        {
            IList<SignalId> signallist = GetSelectedSignals();
            SignalId signal = GetCurrentSignal();

            if (ShowReport(signallist, signal))
                ReportAssist.Instance.ShowReport(signal, ReportKind.RepNotify);
            else
            {
                ReportAssist.Instance.SaveReports(signallist, ReportKind.RepNotify);
            }
        }

        /// <summary>
        /// Same show-or-save choice as the notification, with the request report kind.
        /// </summary>
        private void OnGenerateRequestDealClick(object sender, EventArgs e)
        {
            IList<SignalId> signallist = GetSelectedSignals();
            SignalId signal = GetCurrentSignal();

            if (ShowReport(signallist, signal))
                ReportAssist.Instance.ShowReport(signal, ReportKind.RepRequest);
            else
            {
                ReportAssist.Instance.SaveReports(signallist, ReportKind.RepRequest);
            }
        }

        /// <summary>
        /// Same show-or-save choice with the check report kind; unlike its two siblings this
        /// handler is public.
        /// </summary>
        public void OnGenerateReportDealClick(object sender, EventArgs e)
        {
            IList<SignalId> signallist = GetSelectedSignals();
            SignalId signal = GetCurrentSignal();
            if (ShowReport(signallist, signal))
                ReportAssist.Instance.ShowReport(signal, ReportKind.RepReport);
            else
            {
                ReportAssist.Instance.SaveReports(signallist, ReportKind.RepReport);
            }
        }

        /// <summary>
        /// Insider reports take only the current signal; 1, 2 and 3 follow the submenu captions for
        /// deals before the event, after the event and in opposite directions.
        /// </summary>
        private void OnGenerateReportInsider1Click(object sender, EventArgs e)
        {
            ReportInsiders.Instance.GenerateReport(GetCurrentSignal(), 1);
        }

        private void OnGenerateReportInsider2Click(object sender, EventArgs e)
        {
            ReportInsiders.Instance.GenerateReport(GetCurrentSignal(), 2);
        }

        private void OnGenerateReportInsider3Click(object sender, EventArgs e)
        {
            ReportInsiders.Instance.GenerateReport(GetCurrentSignal(), 3);
        }

        /// <summary>
        /// Builds the Excel reports for every selected row, not only the current one.
        /// </summary>
        private void OnGenerateFsfrReportExcelClick(object sender, EventArgs e)
        {
            ReportSignalsExcel.Instance.MakeReports(GetSelectedSignals());
        }

        #region Report HFT Client
        /// <summary>
        /// Errors from the HFT Excel report are logged and not shown; the Word report handlers
        /// below do not catch.
        /// </summary>
        private void OnGenerateHftReportExcelClick(object sender, EventArgs e)
        {
            try
            {
                ReportCommon.Instance.GenerateHftExcelReport(GetCurrentSignal());
            }
            catch (Exception error)
            {
                Log.Error(error);
            }
        }
        #endregion
        #region Report insider
        /// <summary>
        /// Needs a table and a current record, otherwise nothing happens. The CLGROUPID value is
        /// passed as text to a modal dialog owned by this view.
        /// </summary>
        void MenuItemShowUserIDs_Click(object sender, EventArgs e) {
            if(object.Equals(null, GridGroupingControl.Table))
                return;
            if (object.Equals(null, GridGroupingControl.Table.CurrentRecord))
                return;
            string cur = GridGroupingControl.Table.CurrentRecord.GetValue("CLGROUPID").ToString();
            var d = new UserIDsViewDialog(cur);
            d.ShowDialog(this);
        }

        private void OnGenerateInsiderReportWordClick(object sender, EventArgs e)
        {
            ReportCommon.Instance.GenerateMetricWordReport(GetCurrentSignal());
        }

        private void OnGenerateHftReportWordClick(object sender, EventArgs e)
        {
            ReportCommon.Instance.GenerateHftWordReport(GetCurrentSignal());
        }
        #endregion
        
        /// <summary>
        /// Builds a distribution chart for the column under the current cell. The grid column index
        /// is mapped to its DataColumn, whose Ordinal goes to the data object; only TableData
        /// supports this and other data ends silently. The grid's current layout is copied into the
        /// chart's table description, the chart node goes under a "Графики" child created on first
        /// use, and every click adds a new chart node even when the title repeats.
        /// </summary>
        void OnDistributionGraphClick(object sender, EventArgs e)
        {
            if (GridGroupingControl.TableControl.CurrentCell == null)
            {
                SystemMessage.Post("Не выбрана текущая ячейка.");
                return;
            }

            // индекс в используемом DataTable
            var cInd = GridGroupingControl.ColIndexToDataColumn(GridGroupingControl.TableControl.CurrentCell.ColIndex);
            if (cInd == null)
            {
                SystemMessage.ShowError("Ошибка при вычислении текущей колонки.");
                return;
            }

            int dataColumn = cInd.Ordinal;
            var data = MData as TableData;

            if (data == null)
                return;

            var p = data.MakeDistributionGraphParams(DistributionMode.Single, dataColumn);
            if (p == null)
            {
                SystemMessage.ShowError("Не удалось построить распределение.");
                return;
            }

            GridGroupingControl.SaveDescription().CopyTo(p.Tables[0].TableDescription);

            var node = GetNode();

            // Example: node "Сигналы" and column "Price" give the title "Распределение [Сигналы]
            // по [Price]".
            p.Panels[0].Title = "Распределение [" + node.Name + "] по [" + cInd.ColumnName + "]";

            var chartNode = new SystemStateNode(p.Panels[0].Title, typeof(UpdatableChartData).FullName, typeof(ChartView).FullName);
            chartNode.ImageIndex = 0;
            chartNode.RefreshTime = 0;
            chartNode.EtalonParams = p;

            var chartRoot = node.Nodes.Cast<SystemStateNode>().FirstOrDefault(node2 => node2.Name == "Графики");

            if (chartRoot == null)
            {
                chartRoot = new SystemStateNode("Графики");
                chartRoot.ImageIndex = 1;
                chartRoot.RefreshTime = 0;
                node.AddNode(chartRoot);
            }
            chartRoot.AddNode(chartNode);

            GlobalSettings.MUserInterface.MainContainer.AddView(Type.GetType(chartNode.ViewerTypeFullName), chartNode.Name, chartNode);
        }

        /// <summary>
        /// Reopens the trade table node named after the current SecCode, or creates one under the
        /// trades root. Matching uses the code alone, so rows with the same code on different
        /// boards share one node. The viewer type is a bare type name, which Type.GetType resolves
        /// only in the calling assembly or the core library.
        /// </summary>
        private void OnTradeTableClick(object sender, EventArgs e)
        {
            string secCode = (string)GridGroupingControl.Table.CurrentRecord.GetValue("SecCode");
            string secBoard = (string)GridGroupingControl.Table.CurrentRecord.GetValue("SecBoard");

            //----- Получение TradeNode для созданного, ранне TradeTable -----
            SystemStateNode tNode = GlobalSettings.StateTree.FindByGuid(GlobalSettings.InsrumentsTradesGuid);
            for (var i = 0; i < tNode.Nodes.Count; i++)
            {
                var t = (SystemStateNode)tNode.Nodes[i];
                if (!t.Name.Equals(secCode))
                    continue;
                GlobalSettings.MUserInterface.MainContainer.AddView(Type.GetType(t.ViewerTypeFullName), t.Name, t);
                return;
            }

            // создаем узел, добавляем в дерево, и открываем окно, если его нет
            var trade = new SystemStateNode(secCode, "Branelix.Pelvono.GUI.SystemStateTree.SecTableData", "Branelix.Pelvono.GUI.Container.SecTradesTable");
            trade.ImageIndex = 13;
            trade.EtalonParams = new SecTradeTableParams(secCode, secBoard);
            ((SecTradeTableParams)trade.EtalonParams).Mode = WorkMode.Normal;

            tNode.AddNode(trade);
            GlobalSettings.MUserInterface.MainContainer.AddView(Type.GetType(trade.ViewerTypeFullName), trade.Name, trade);
        }

        /// <summary>
        /// Doubles single quotes so a value fits inside a SQL string literal, e.g. A'B becomes
        /// A''B; null becomes an empty string through Convert.ToString.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Adds the current row to the group whose item was clicked. For instruments, criteria and
        /// participants it prepares an INSERT with a sequence-generated key plus a count query for
        /// the same pair; other row kinds do nothing. Firms and trading accounts both use PartCode
        /// and FRC_PART_PARTGROUP.
        /// </summary>
        void OnGroupClick(object sender, EventArgs e)
        {
            var d = (MenuItemWid)sender;

            int id;
            string command;
            SqlBranch b;

            switch (_groupType)
            {
                case ConstSec:
                    string secCode = (string)GridGroupingControl.Table.CurrentRecord.GetValue("SecCode");

                    command = string.Format("INSERT INTO FRC_SEC_SECGROUP ( SEC_SECGROUP_ID, SECGROUPID, SecCode)" +
                                            " VALUES ( FRC_SEC_SECGROUP_SEC.NextVal, {0},'{1}' )", d.Id, SqlText(secCode));
                    b = new SqlBranch("SELECT count(*) as count1 from FRC_SEC_SECGROUP where SECGROUPID=" + d.Id + " and SecCode='" + SqlText(secCode) + "'", new[] { "count1" }, new[] { typeof(int) });

                    break;
                case ConstCriteria:
                    id = (int)GridGroupingControl.Table.CurrentRecord.GetValue("Criteria_ID");
                    command = string.Format("INSERT INTO FRC_CRITERIA_CRITERIAGROUP (" +
                                            " CRITERIA_CRITERIAGROUP_ID," +
                                            " CRITERIAGROUPID," +
                                            " CRITERIAID) "
                                            + "VALUES ( FRC_CRITERIA_CRITERIAGROUP_SEQ.NextVal, {0},{1} )", d.Id, id);
                    b = new SqlBranch("SELECT count(*) as count1 from FRC_CRITERIA_CRITERIAGROUP where CRITERIAGROUPID=" + d.Id + " and CRITERIAID=" + id, new[] { "count1" }, new[] { typeof(int) });

                    break;
                case ConstPartFirm:
                case ConstPartTracc:
                    string partCode = (string)GridGroupingControl.Table.CurrentRecord.GetValue("PartCode");
                    command = string.Format("INSERT INTO FRC_PART_PARTGROUP (" +
                                            " PART_PARTGROUP_ID, PARTGROUPID, PARTID) "
                                            + "VALUES ( FRC_PART_PARTGROUP_SEQ.NextVal, {0},'{1}' )", d.Id, SqlText(partCode));
                    b = new SqlBranch("SELECT count(*) as count1 from FRC_PART_PARTGROUP where PARTGROUPID=" + d.Id + " and PARTID='" + SqlText(partCode) + "'", new[] { "count1" }, new[] { typeof(int) });

                    break;
                default:
                    return;
            }

            // The count runs first and the insert is sent only when it returns 0, so a pair
            // already present gets a message instead of a second link. On any failure the error is
            // logged and the user may retry the whole check and insert; Cancel ends the loop.
            bool repeat = true;
            while (repeat)
            {
                try
                {
                    var req = new XmlRequest(new[] { b }, GlobalSettings.UniversalFormId, "0");
                    DbResponse ans = ZalsazoDbConnector.GetInstance().SendRequest(req);
                    // The count column is declared as int in the query branch, so Scalar is
                    // unboxed directly.
                    var x = (int)ans.Scalar;
                    if (x == 0)
                    {
                        var cBranch = new SqlBranch(command);
                        var cReq = new XmlRequest(new[] { cBranch }, GlobalSettings.UniversalFormId, "0");
                        ZalsazoDbConnector.GetInstance().SendSilentRequest(cReq);
                    }
                    else
                    {
                        SystemMessage.Post("Данный элемент уже есть в группе");
                        repeat = false;
                    }
                    repeat = false;
                }
                catch (Exception error)
                {
                    Log.Error(error);
                    if (SystemMessage.RetryOnError("Ошибка при сохранении данных! \nВозможно отсутсвует связь с сервером.") == DialogResult.Cancel)
                    {
                        repeat = false;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the current row from its group. For instruments, criteria and participants the
        /// row carries the id of the link record, which is deleted by that key; for client groups
        /// the link row is matched on FirmCode, SpecialCode and GroupId as quoted strings. Other
        /// row kinds do nothing.
        /// </summary>
        void OnDeleteFromGroupClick(object sender, EventArgs e)
        {
            int id;
            string command;

            switch (_groupType)
            {
                case ConstSec:
                    id = (int)GridGroupingControl.Table.CurrentRecord.GetValue("SEC_SECGROUP_ID");
                    command = "DELETE FROM FRC_SEC_SECGROUP WHERE SEC_SECGROUP_ID=" + id;
                    break;
                case ConstCriteria:
                    id = (int)GridGroupingControl.Table.CurrentRecord.GetValue("Criteria_CriteriaGroup_ID");
                    command = "DELETE FROM FRC_CRITERIA_CRITERIAGROUP WHERE CRITERIA_CRITERIAGROUP_ID=" + id;
                    break;
                case ConstPartFirm:
                case ConstPartTracc:
                    id = (int)GridGroupingControl.Table.CurrentRecord.GetValue("Part_PartGROUP_ID");
                    command = "DELETE FROM FRC_PART_PARTGROUP WHERE PART_PARTGROUP_ID=" + id;
                    break;
                case ConstClientgroups:
                    object FirmCode = GridGroupingControl.Table.CurrentRecord.GetValue("FirmCode");
                    object SpecialCode = GridGroupingControl.Table.CurrentRecord.GetValue("SpecialCode");
                    object GroupId = GridGroupingControl.Table.CurrentRecord.GetValue("GroupId");
                    command = "DELETE FROM FRC_CLIENTGROUPS_DETAILS WHERE FirmCode ='" + SqlText(FirmCode) + "'" +
                              " and SpecialCode = '" + SqlText(SpecialCode) + "'" +
                              " and GroupId = '" + SqlText(GroupId) + "'";
                    break;
                default:
                    return;
            }

            // The data reload is requested only after a successful send. DbXmlRequestError passes
            // through unchanged; any other exception becomes a CError carrying only the original
            // message.
            try
            {
                var b = new SqlBranch(command);
                var req = new XmlRequest(new[] { b }, GlobalSettings.UniversalFormId, "0");

                ZalsazoDbConnector.GetInstance().SendRequest(req);
                MData.DataNeeded();
            }
            catch (DbXmlRequestError)
            {
                throw;
            }
            catch (Exception error)
            {
                throw new CError(error.Message);
            }
        }

        #region Обработка двойного щелчка по таблице
        /// <summary>
        /// Opens the editor for the current row. Metrics and criteria need the matching edit
        /// permission for the row's name; a UserID of 1 refuses the edit, 0 shows a warning and
        /// continues, and any other value goes straight to the dialog.
        /// </summary>
        void MenuItemChange_Click(object sender, EventArgs e2)
        {
            switch (_groupType)
            {
                case ConstMetric:
                    if (!GlobalSettings.Security.CheckAction(Actions.EditMetric,
                        GridGroupingControl.Table.CurrentRecord.GetValue("MetricName").ToString()))
                        return;
                    var userId = (int) GridGroupingControl.Table.CurrentRecord.GetValue("UserID");
                    if (userId == 1)
                        SystemMessage.Post("Нельзя менять метрики, которые участвуют в ОМ");
                    else
                    {
                        if (userId == 0)
                            SystemMessage.Post("Предупреждение: эта метрика участвует в заготовке ОМ");
                        var id = (int) GridGroupingControl.Table.CurrentRecord.GetValue("Metrics_ID");
                        TaskDialogFactory.RunModifyDialog(new MetricData(id));
                    }
                    break;
                case ConstCriteria:
                    if (!GlobalSettings.Security.CheckAction(Actions.EditCriteria,
                        GridGroupingControl.Table.CurrentRecord.GetValue("CritName").ToString()))
                        return;
                    userId = (int)GridGroupingControl.Table.CurrentRecord.GetValue("UserID");
                    if (userId == 1)
                        SystemMessage.Post("Нельзя менять критерии, которые участвуют в ОМ");
                    else
                    {
                        if (userId == 0)
                            SystemMessage.Post("Предупреждение: этот критерий участвует в заготовке ОМ");
                        var id = (int)GridGroupingControl.Table.CurrentRecord.GetValue("Criteria_ID");
                        TaskDialogFactory.RunModifyDialog(new CritereaData(id));
                    }
                    break;
            }

            // The tasks page is checked after the switch, by page name rather than _groupType; the
            // else belongs to the permission check, so the dialog opens only when it passes. Task
            // id 1 is refused here.
            if (CurrentPage == "Задания")
                if (!GlobalSettings.Security.CheckAction(Actions.EditTask,
                    GridGroupingControl.Table.CurrentRecord.GetValue("TaskName").ToString()))
                    return;
                else
                {
                    Record record = GridGroupingControl.Table.CurrentRecord;
                    object val = record.GetValue("ID");
                    var taskId = int.Parse(val.ToString());
                    if (taskId == 1)
                        SystemMessage.Post("Задание \"Оффициальный мониторинг\" редактировать нельзя");
                    else
                    {
                        var task = new TaskData(taskId);
                        TaskDialogFactory.RunTaskDialog(task);
                    }
                }
        }

        /// <summary>
        /// Opens the report parameters form without an owner and without any row data.
        /// </summary>
        void MenuItemReportParams_Click(object sender, EventArgs e)
        {
            var rmd= new ReportModify();
            rmd.Show();
        }

        /// <summary>
        /// Only an explicit No in the confirmation stops the deletion. Metrics, criteria and tasks
        /// each need their delete permission for the row's name, and any other node returns before
        /// anything is deleted.
        /// </summary>
        void MenuItemDelete_Click(object sender, EventArgs e2)
        {
            if (SystemMessage.Question("Вы уверены, что хотите удалить объект?") == DialogResult.No)
                return;

            string dbTableName, idColumnName;
            if (TreeNode.Id.Equals(GlobalSettings.MetricsGuid))
            {
                if (!GlobalSettings.Security.CheckAction(Actions.DeleteMetric,
                    GridGroupingControl.Table.CurrentRecord.GetValue("MetricName").ToString()))
                    return;
                dbTableName = "FRC_METRICS";
                idColumnName = "Metrics_ID";
            }
            else
                if (TreeNode.Id.Equals(GlobalSettings.CritereaGuid))
                {
                    if (!GlobalSettings.Security.CheckAction(Actions.DeleteCriteria,
                    GridGroupingControl.Table.CurrentRecord.GetValue("CritName").ToString()))
                        return;
                    dbTableName = "FRC_CRITERIA";
                    idColumnName = "Criteria_ID";
                }
                else
                if (TreeNode.Id.Equals(GlobalSettings.TasksGuid))
                {
                    if (!GlobalSettings.Security.CheckAction(Actions.DeleteTask,
                    GridGroupingControl.Table.CurrentRecord.GetValue("TaskName").ToString()))
                        return;
                    dbTableName = "FRC_Tasks";
                    idColumnName = "ID";
                }
                else
                    return;

            var idValue = GridGroupingControl.Table.CurrentRecord.GetValue(idColumnName).ToString();

            // Tasks are deleted through the task dialog factory with the tree node found by task
            // id; metrics and criteria go through DeleteProhibit and then Delete, whose non-empty
            // result is shown as an error.
            if (dbTableName == "FRC_Tasks")
            {
                SystemStateNode node = GlobalSettings.StateTree.FindByGuid(GlobalSettings.TasksGuid).FindTaskNodeByTaskId(int.Parse(idValue));
                TaskDialogFactory.RunDeleteTask(node);
            }
            else
            {
                if (DeleteProhibit(dbTableName, idValue))
                    return;

                string result = Delete(dbTableName, idColumnName, idValue);

                if (result != "")
                {
                    MessageBox.Show("Произошла ошибка при попытке удалить объект: \r\n\r\n" + result,
                        "Сообщение системы",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }

            // The table data is refreshed after a task deletion and after a failed delete alike; a
            // prohibited delete returns earlier and skips it.
            var vn = MData as TableData;
            if (vn != null)
                vn.ForceUpdate();
        }

        ///<summary>
        ///Проверяет возможность удаления.
        ///Отображает сообщение о причинах, при которых удаление невозможно.
        ///</summary>
        ///
        ///<param name="dbTableName">Имя таблицы.</param>
        ///<param name="idValue">Id удаляемой записи.</param>
        ///
        ///<returns>True, если удаление запрещено, False - иначе.</returns>
        private bool DeleteProhibit(string dbTableName, string idValue)
        {
            bool prohibited = false;
            string msg = "";
            var icon = MessageBoxIcon.Exclamation;
            MessageBoxButtons btns = MessageBoxButtons.OK;

            // Yes and No captions are set while the manager is registered, and Unregister runs
            // before returning, so the button texts affect only the boxes shown in between.
            Tools.MessageBoxManager.Yes = "Да";
            Tools.MessageBoxManager.No = "Нет";
            Tools.MessageBoxManager.Register();

            switch (dbTableName)
            {
                // A criterion referenced by any task cannot be deleted: the task list is shown
                // with only an OK button.
                case "FRC_CRITERIA":
                    msg = DeletePromtCriteria(idValue);
                    if (msg != "")
                    {
                        MessageBox.Show(msg, "Сообщение системы", btns, icon);
                        prohibited = true;
                    }
                    break;
                // Metric checks are warnings with Yes and No: each message appears only when
                // non-empty, and No on any one stops and skips the rest. Example: used in
                // criteria, the user picks Yes; used in tasks, the user picks No; the chart check
                // never runs and true is returned.
                case "FRC_METRICS":
                    msg = DeletePromtMetrics1(idValue);
                    btns = MessageBoxButtons.YesNo;
                    icon = MessageBoxIcon.Question;
                    if (msg != "")
                        if (MessageBox.Show(msg, "Сообщение системы", btns, icon) == DialogResult.No) {
                            prohibited = true;
                        }
                    if (!prohibited)
                    {
                        msg = DeletePromtMetrics2(idValue);
                        if (msg != "")
                            if (MessageBox.Show(msg, "Сообщение системы", btns, icon) == DialogResult.No)
                            {
                                prohibited = true;
                            }
                    }
                    if (!prohibited)
                    {
                        msg = DeletePromtMetrics3(idValue);
                        if (msg != "")
                            if (MessageBox.Show(msg, "Сообщение системы", btns, icon) == DialogResult.No) {
                                prohibited = true;
                            }
                    }
                    break;
            }

            Tools.MessageBoxManager.Unregister();
            // Tables other than the two handled above are not prohibited here.
            return prohibited;
        }

        
        /// <summary>
        /// Lists the names of tasks linked to the criterion, one tab-indented line each; no linked
        /// rows gives an empty string, which DeleteProhibit reads as allowed.
        /// </summary>
        private string DeletePromtCriteria(string idValue)
        {
            string msg = "";
            string sql = @"
                    select FRC_Tasks.taskname,FRC_Tasks.taskId from FRC_TASKS_Criteria
                    left outer join FRC_Tasks on FRC_Tasks.TaskId = FRC_TASKS_Criteria.TASKID
                    where CriteriaId={0} group by FRC_tasks.Taskname,FRC_tasks.TaskId";
            // idValue is inserted as is into an unquoted position, so it has to be the numeric id
            // text.
            sql = string.Format(sql, idValue);

            Type tCode = typeof(string);
            Type tPoint = typeof(string);
            string[] column = new[] { "taskname", "taskId" };
            Type[] type = new[] { tCode, tPoint };
            IDbConnector c = ZalsazoDbConnector.GetInstance();
            DbResponse ans = c.ExecuteSelectSql(sql,
                                             column,
                                             type);
            var t = ans.Table;
            var list = new System.Text.StringBuilder();
            foreach (DataRow r in t.Rows)
            {
                string name = r[column[0]].ToString();
                list.AppendLine("\t" + name);
            }
            msg = list.ToString();

            if (msg == "")
                return "";

            msg = "На этот критерий ссылаются задачи:\r\n\r\n" + list +
                  "\r\n\r\nЧтобы удалить критерий, удалите его из этих задач или сами задачи.";
            return msg;
        }

        /// <summary>
        /// Two-step search for criteria that mention the metric. The SQL finds criteria whose
        /// joined Formula, Message and Filter text contains the metric name anywhere, and IsContain
        /// then keeps only whole-word, case-insensitive hits. Example: for metric VOL, a formula
        /// with VOLUME passes INSTR but is dropped, while VOL &gt; 5 is kept. The name used for
        /// that check is read with a filter on the current user's id.
        /// </summary>
        private static string DeletePromtMetrics1(string idValue)
        {
            const string metricQ = @"
SELECT FRC_CRITERIA.CRITNAME , Formula || ' ' || Message || ' ' || Filter as src
  from FRC_CRITERIA
  where INSTR(Formula || ' ' || Message || ' ' || Filter,
  (
  select METRICNAME from FRC_METRICS
  where METRICS_ID={0})) > 0

";
            string sql = string.Format(metricQ, idValue);

            Type tCode = typeof(string);
            Type tPoint = typeof(string);
            string[] column = new[] { "critname", "Src", };
            Type[] type = new[] { tCode, tCode, };
            IDbConnector c = ZalsazoDbConnector.GetInstance();

            DbResponse ans = c.ExecuteSelectSql(sql,
                                             column,
                                             type);
            var t = ans.Table;
            var list = new System.Text.StringBuilder();
            string metricName = c.ExecuteString(string.Format(@"
                    select METRICNAME res from FRC_METRICS
                      where METRICS_ID={0} and UserId={1}
                    ", idValue, GlobalSettings.UserId));

            // No candidate rows, or only candidates that fail the whole-word check, give an empty
            // string and no prompt.
            if (t.Rows.Count < 1)
                return "";
            {
                bool fnd = false;
                list.AppendLine("Данная метрика " + metricName + " используется в критериях:");
                list.AppendLine("");
                foreach (DataRow r in t.Rows)
                {
                    if (IsContain(r[1].ToString(), metricName))
                    {
                        string name = "\t" + r[0];
                        list.AppendLine(name);
                        fnd = true;
                    }
                }
                if (fnd)
                {
                    list.AppendLine("");
                    list.AppendLine("Чтобы удалить метрику, на нее не должен ссылаться ни один критерий.");
                    list.AppendLine("");
                    list.AppendLine("Вы действительно хотите удалить данную метрику?");
                    return list.ToString();
                }
                return "";
            }
        }

        /// <summary>
        /// Lists tasks that reference the metric directly; the message ends with a continue
        /// question that DeleteProhibit asks with Yes and No. The message and the SQL text are also
        /// logged.
        /// </summary>
        private string DeletePromtMetrics2(string idValue)
        {
            string msg = "";
            string sql = @"select FRC_tasks.Taskname,FRC_tasks.TaskId from FRC_Tasks_Metrics
left outer join FRC_Tasks on FRC_tasks.taskId = FRC_Tasks_Metrics.TASKID
where MetricId={0} group by FRC_tasks.Taskname,FRC_tasks.TaskId";
            sql = string.Format(sql, idValue);

            Type tCode = typeof(string);
            Type tPoint = typeof(string);
            string[] column = new[] { "taskname", "taskId" };
            Type[] type = new[] { tCode, tPoint };
            IDbConnector c = ZalsazoDbConnector.GetInstance();
            DbResponse ans = c.ExecuteSelectSql(sql,
                                             column,
                                             type);
            var t = ans.Table;
            var list = new System.Text.StringBuilder();
            foreach (DataRow r in t.Rows)
            {
                string name = r[column[0]].ToString();
                list.AppendLine("\t" + name);

            }
            msg = list.ToString();

            if (msg == "")
                return "";

            msg = "На эту метрику ссылаются задачи:\r\n\r\n" + list +
                  "\r\n\r\nЧтобы удалить метрику, нужно удалить ссылку на нёё из приведенных задач." +
                  "\r\n\r\nПродолжить?";

            Log.Error(msg + sql.Trim());
            return msg;
        }

        /// <summary>
        /// Same as DeletePromtMetrics2 but goes through charts: chart rows with the metric lead to
        /// their chart info and from there to the owning task.
        /// </summary>
        private string DeletePromtMetrics3(string idValue)
        {
            string msg = "";
            string sql = @"select FRC_tasks.Taskname,FRC_tasks.TaskId from FRC_TASKS_CHARTS
left outer join FRC_TASKS_CHARTINFO 
on FRC_TASKS_CHARTINFO.TASKS_CHARTINFO_ID =
FRC_TASKS_CHARTS.ChartId
left outer join FRC_Tasks on FRC_tasks.taskId = FRC_TASKS_CHARTINFO.TASKID
where MetricId={0} group by FRC_tasks.Taskname,FRC_tasks.TaskId";
            sql = string.Format(sql, idValue);

            Type tCode = typeof(string);
            Type tPoint = typeof(string);
            string[] column = new[] { "taskname", "taskId" };
            Type[] type = new[] { tCode, tPoint };
            IDbConnector c = ZalsazoDbConnector.GetInstance();
            DbResponse ans = c.ExecuteSelectSql(sql,
                                             column,
                                             type);
            var t = ans.Table;
            var list = new System.Text.StringBuilder();
            foreach (DataRow r in t.Rows)
            {
                string name = r[column[0]].ToString();
                list.AppendLine("\t" + name);

            }
            msg = list.ToString();

            if (msg == "")
                return "";

            msg = "На эту метрику ссылаются графики в задачах:\r\n\r\n" + list +
                  "\r\n\r\nЧтобы удалить метркиу, нужно удалить ссылку на её из графиков приведенных задач." +
                  "\r\n\r\nПродолжить?";
            Log.Error(msg + sql.Trim());
            return msg;
        }

        /// <summary>
        /// Whole-word, case-insensitive match; what goes into the pattern without escaping, so
        /// characters with a regex meaning act as pattern syntax.
        /// </summary>
        private static bool IsContain(string where, string what)
        {
            return Regex.IsMatch(where, @"\b" + what + @"\b", RegexOptions.IgnoreCase);
        }
        /// <summary>
        /// Удаляет запись из базы данных.
        /// </summary>
        /// <param name="dbTableName">Имя таблицы в базе данных.</param>
        /// <param name="idColumnName">Имя идентификационного(первичный ключ) поля в базе данных.</param>
        /// <param name="idValue">Значение идентификационного(первичный ключ) поля в базе данных.</param>
        /// <returns>
        /// <br/>"" - если успешно удалось выполнить запись.
        /// <br/>иначе строка с текстом об ошибке
        /// </returns>
        public static string Delete(string dbTableName, string idColumnName, string idValue)
        {
            bool runCommand = true;
            while (runCommand)
            {
                var list = new List<string>();
                if (dbTableName == "FRC_METRICS")
                {
                    list = Delete_Metrics(dbTableName, idColumnName, idValue);
                }
                runCommand = false;
                try
                {
                    // idValue goes in without quotes, so it must be numeric text.
                    var b = new SqlBranch(string.Format("DELETE {0} WHERE {1} = {2}", dbTableName, idColumnName, idValue));

                    var l = new List<SqlBranch>();
                    l.Add(b);
                    foreach (var c in list)
                    {
                        var d = new SqlBranch(c);
                        l.Add(d);
                    }

                    ZalsazoDbConnector.GetInstance().SendSilentRequest(
            new XmlRequest(l.ToArray(), GlobalSettings.UniversalFormId, "0"), true);
                }
                catch (Exception e)
                {
                    Log.Error(e);

                    return e.Message;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the two link deletes for a metric id: its FRC_Tasks_Metrics rows and its
        /// FRC_Tasks_Charts rows.
        /// </summary>
        private static List<string> Delete_Metrics(string dbTableName, string idColumnName, string idValue)
        {
            var list = new List<string>
                           {
                               string.Format(@"delete FRC_Tasks_Metrics
                where MetricId = {0}", idValue),
                               string.Format(@"delete from FRC_Tasks_Charts 
                    where MetricId={0}
                    and exists(Select * from FRC_Tasks_Charts  t
                    where t.MetricId={1})", idValue, idValue)
                           };
            return list;
        }
        #endregion

        /// <summary>
        /// Starts the task whose "ID" field, which must be a boxed int, belongs to the current
        /// record; without a current record nothing happens.
        /// </summary>
        void OnStartTaskClick(object sender, EventArgs e)
        {
            if (GridGroupingControl.Table.CurrentRecord != null)
            {
                var taskId = (int)GridGroupingControl.Table.CurrentRecord.GetValue("ID");
                TaskDialogFactory.RunStartTask(taskId);
            }
        }

        /// <summary>
        /// Stop counterpart of OnStartTaskClick, with the same "ID" requirement.
        /// </summary>
        void OnStopTaskClick(object sender, EventArgs e)
        {
            if (GridGroupingControl.Table.CurrentRecord != null)
            {
                var taskId = (int)GridGroupingControl.Table.CurrentRecord.GetValue("ID");
                TaskDialogFactory.RunStopTask(taskId);
            }
        }
    }
}
