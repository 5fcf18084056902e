/*
 * Defines a read-only Syncfusion grouping grid together with the XML-serializable settings it
 * saves and restores. TableXmlDescription holds Column entries, sort descriptors, record filters
 * and a visible-column order. ApplyDescription pushes one of these onto the grid's TableDescriptor
 * and keeps a reference to it. SaveDescription later writes the grid's current widths, order,
 * sorting and filters back into that same object, so ApplyDescription must run first. Data arrives
 * through UpdateDataSource, which marshals onto the UI thread and refills the DataTable that is
 * already bound. Context-menu items copy or export cells to a CSV file through the clipboard, and
 * the filter-bar drop-down events are chained so that choosing the expression item opens a dialog
 * that builds a record filter with up to two conditions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Xml.Serialization;
using log4net;
using Syncfusion.Grouping;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Grid.Grouping;

namespace Branelix.Tools.Components.TableControl
{
    #region CONFIG
    /// <summary>
    /// Содержит XML-описание данных, отображаемых в GridGroupingControl.
    /// Элементы этого XML-описания
    /// загружаются/выгружаются XML-сериализатором.
    /// </summary>
#pragma warning disable 1591
    public class TableXmlDescription
    {
        /// <summary>
        /// Serialized as a "Columns" element; entries are matched to grid columns by SysName, not
        /// by Title.
        /// </summary>
        [XmlArray("Columns")]
        public Column[] DataColumns;

        /// <summary>
        /// A null array counts as zero columns, so callers can loop without a null check.
        /// </summary>
        public int DataColumnCount
        {
            get { return DataColumns == null ? 0 : DataColumns.Length; }
        }

        /// <summary>
        /// Linear search by SysName that returns the first match, or null when no column has that
        /// name; Contains and SaveDescription depend on the null result.
        /// </summary>
        public Column this[string colName]
        {
            get
            {
                for (int i = 0; i < DataColumnCount; i++)
                    if (DataColumns[i].SysName == colName)
                        return DataColumns[i];
                return null;
            }
        }

        public bool Contains(string colName)
        {
            return this[colName] != null;
        }

        /// <summary>
        /// These three arrays stay null until SaveDescription fills them, and ApplyDescription
        /// treats null or empty as "nothing to restore".
        /// </summary>
        public TableSortXmlDescriptor[] SortedColumns;
        public RecordFilterDescriptor[] RecordFilters;
        /// <summary>
        /// Holds SysName values in display order; when set, it replaces the default rule of showing
        /// every non-system column.
        /// </summary>
        public string[] VisibleColumnOrder;

        /// <summary>
        /// Deep copy: each Column and sort descriptor is copied field by field, the order strings
        /// are copied one by one, and filters are cloned, so later grid changes do not reach the
        /// copy.
        /// </summary>
        public void CopyTo(TableXmlDescription copy)
        {
            // A single ArrayList is reused as scratch for every section and cleared after each
            // one, so no section picks up leftovers from the one before.
            ArrayList arr = new ArrayList();
            for (int i = 0; i < DataColumnCount; i++)
            {
                Column col = new Column();
                DataColumns[i].CopyTo(col);
                arr.Add(col);
            }
            // DataColumns is always assigned, even as an empty array when the source has none.
            copy.DataColumns = (Column[])arr.ToArray(typeof(Column));
            arr.Clear();

            // The remaining sections are written only when the source array is non-null; otherwise
            // the target keeps whatever values it already had.
            if (SortedColumns != null)
            {
                for (int i = 0; i < SortedColumns.Length; i++)
                {
                    TableSortXmlDescriptor descriptor = new TableSortXmlDescriptor();
                    SortedColumns[i].CopyTo(descriptor);
                    arr.Add(descriptor);
                }
                copy.SortedColumns = (TableSortXmlDescriptor[])arr.ToArray(typeof(TableSortXmlDescriptor));
                arr.Clear();
            }

            if (VisibleColumnOrder != null)
            {
                for (int i = 0; i < VisibleColumnOrder.Length; i++)
                    arr.Add(VisibleColumnOrder[i]);
                copy.VisibleColumnOrder = (string[])arr.ToArray(typeof(string));
                arr.Clear();
            }

            if (RecordFilters != null)
            {
                for (int i = 0; i < RecordFilters.Length; i++)
                {
                    // Filters are cloned rather than shared, because SaveDescription stores the
                    // grid's live filter objects.
                    RecordFilterDescriptor descriptor = RecordFilters[i].Clone();
                    arr.Add(descriptor);
                }
                copy.RecordFilters =
                    (RecordFilterDescriptor[])arr.ToArray(typeof(RecordFilterDescriptor));
            }
        }
    }


    /// <summary>
    /// One column entry: its display title (serialized as the Name attribute), system name, type
    /// name, width, and flags for system and date columns.
    /// </summary>
    public class Column
    {
        /// <summary>
        /// System columns are left out of the default visible set in ApplyDescription, but they
        /// still get their header, width and filter settings.
        /// </summary>
        [XmlAttribute]
        public bool SystemColumn;

        /// <summary>
        /// Название колонки
        /// </summary>
        [XmlAttribute("Name")]
        public string Title;

        /// <summary>
        /// Тип хранимых значений для этого столбца
        /// </summary>
        [XmlAttribute]
        public string Type;

        /// <summary>
        /// Ширина столбца
        /// </summary>
        [XmlAttribute]
        public int Width;

        /// <summary>
        /// Системное короткое имя колонки
        /// </summary>                        
        [XmlAttribute]
        public string SysName;

        /// <summary>
        /// true, when this is a date column
        /// </summary>
        [XmlAttribute]
        public bool IsDate;

        public Column()
        {
        }

        /// <summary>
        /// Width is left at 0 here, which ApplyDescription reads as "keep the grid's own width".
        /// </summary>
        public Column(string inTitle, string inSysName, string inType, bool inSystemColumn = false, bool isDate = false)
            : this()
        {
            Title = inTitle;
            Type = inType;
            SysName = inSysName;
            SystemColumn = inSystemColumn;
            IsDate = isDate;
        }

        /// <summary>
        /// Copies every field, with one type rewrite for date columns stored as integers.
        /// </summary>
        public void CopyTo(Column copy)
        {
            copy.Title = Title;
            copy.SysName = SysName;
            copy.SystemColumn = SystemColumn;
            copy.Width = Width;

            // Example: IsDate=true with Type "System.Int32" gives a copy with Type "System.String"
            // and IsDate=true; every other combination copies Type unchanged.
            if (IsDate && Type == "System.Int32")
            {
                copy.Type = "System.String";
                copy.IsDate = IsDate;
            }
            else
            {
                copy.Type = Type;
                copy.IsDate = IsDate;
            }
        }

        /// <summary>
        /// Returns the title so that list controls showing Column objects display the header text.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }
    }


    /// <summary>
    /// One sort key as stored in XML: the grid column name and its direction.
    /// </summary>
    public class TableSortXmlDescriptor
    {
        [XmlAttribute]
        public string ColumnName;

        /// <summary>
        /// Stored as the enum name in the XML attribute.
        /// </summary>
        [XmlAttribute]
        public ListSortDirection SortDirection;

        public TableSortXmlDescriptor()
        {
        }

        public TableSortXmlDescriptor(string inColumnName, ListSortDirection inSortDirection)
        {
            SortDirection = inSortDirection;
            ColumnName = inColumnName;
        }

        /// <summary>
        /// Plain field copy; both fields are a string and an enum, so nothing else is shared.
        /// </summary>
        public void CopyTo(TableSortXmlDescriptor copy)
        {
            copy.SortDirection = SortDirection;
            copy.ColumnName = ColumnName;
        }
    }
#pragma warning restore
    #endregion CONFIG

    /// <summary>
    /// Represents the table control
    /// </summary>
    public class TableControl : GridGroupingControl
    {
        /// <summary>
        /// This text is used both as the menu item's caption and as its Name, so other code can
        /// find that item by this key.
        /// </summary>
        public const string ExportCellsToFile = "Экспортировать выделенные ячейки в файл...";

        /// <summary>
        /// Both indexes start at -1 and are updated each time a current-cell drop-down is about to
        /// show, whether or not it belongs to the filter bar.
        /// </summary>
        public int RowIndex { get; private set; }
        public int ColIndex { get; private set; }
        /// <summary>
        /// One logger per declaring type, resolved by reflection when the type is initialized.
        /// </summary>
        private static readonly ILog Log =
            LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created in InitializeComponent and reused by both export menu items, so the last chosen
        /// folder and name carry over between exports.
        /// </summary>
        private SaveFileDialog _saveFileDialog;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private readonly Container _components = null;
        /// <summary>
        /// Описание колонок, сортировки и видимиости
        /// </summary>
        public TableXmlDescription TableDescription;

        /// <summary>
        /// Contains object with filter choices. 
        /// </summary>
        private object[] _filterChoices;

        /// <summary>
        /// Sets up a read-only grid where groups start expanded and the filter bar is shown, with
        /// drag-to-group enabled, multi-range row, column and cell selection, and a five-item
        /// context menu.
        /// </summary>
        public TableControl()
        {
            // Stays at -1 until the first current-cell drop-down is shown.
            RowIndex = -1;
            ColIndex = -1;

            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            GridGroupDropArea.DragColumnHeaderText = "Перенесите заголовок колонки сюда, для того чтобы произвести группировку";
            ((GridStyleInfo)Appearance.AnyCell).AutoSize = false;
            ((GridStyleInfo)Appearance.AnyRecordFieldCell).CellType = GridCellTypeName.Static;
            ((GridStyleInfo)Appearance.AnyRecordFieldCell).ReadOnly = true;
            // Groups created by dragging a header start expanded.
            ChildGroupOptions.IsExpandedInitialValue = true;
            ShowGroupDropArea = true;
            // With edit, new and remove all turned off and the record cells static and read-only,
            // the grid only displays data; rows change only through UpdateDataSource.
            TableDescriptor.AllowEdit = false;
            TableDescriptor.AllowNew = false;
            TableDescriptor.AllowRemove = false;
            // Multiple plus Shift allows several ranges to be selected; the export-selection item
            // and the Ctrl+header handler rely on this.
            TableOptions.AllowSelection = GridSelectionFlags.Row | GridSelectionFlags.Column |
                                      GridSelectionFlags.Cell | GridSelectionFlags.Multiple |
                                      GridSelectionFlags.Shift | GridSelectionFlags.Keyboard |
                                      GridSelectionFlags.AlphaBlend;
            TopLevelGroupOptions.ShowAddNewRecordBeforeDetails = false;
            TopLevelGroupOptions.ShowCaption = false;
            TopLevelGroupOptions.ShowFilterBar = true;
            TopLevelGroupOptions.ShowSummaries = false;

            // These handlers work together: sorting on header clicks is adjusted, and the
            // drop-down open and close events let the filter bar launch the custom filter dialog.
            EnabledChanged += GridGroupingControl_EnabledChanged;
            TableControlQueryAllowSortColumn += GridGroupingControl_TableControlQueryAllowSortColumn;
            TableControlCurrentCellShowingDropDown += TableControl_TableControlCurrentCellShowingDropDown;
            TableControlCurrentCellCloseDropDown += TableControl_TableControlCurrentCellCloseDropDown;

            // Item order matters for the menu layout: a column-set item, a separator, then the
            // copy and export actions.
            ContextMenu = new ContextMenu();
            ContextMenu.MenuItems.AddRange(new MenuItem[]
                                               {
                                                   _menuItemColumnsSet,
                                                   _menuItemDelimiter,
                                                   _menuItemCopyToClipbrd,
                                                   _menuItemExportToFile,
                                                   _menuItemExportSelectionToFile
                                               });
            _menuItemColumnsSet.Text = "Набор столбцов";
            _menuItemColumnsSet.Click += new EventHandler(MenuItemColumnsSet_Click);
            _menuItemDelimiter.Text = "-";
            _menuItemCopyToClipbrd.Text = "Копировать в буфер";
            _menuItemCopyToClipbrd.Click += new EventHandler(MenuItemCopyToClipbrd_Click);
            _menuItemExportToFile.Text = "Экспортировать таблицу в файл...";
            _menuItemExportToFile.Click += new EventHandler(MenuItemExportToFile_Click);
            _menuItemExportSelectionToFile.Text = ExportCellsToFile;
            // Setting Name as well as Text lets the item be looked up in MenuItems by that key.
            _menuItemExportSelectionToFile.Name = ExportCellsToFile;
            _menuItemExportSelectionToFile.Click +=
                new EventHandler(MenuItemExportSelectionToFile_Click);
            // Only the left button starts a cell selection, so a right click leaves the selection
            // in place for the context menu; TableControl_TableControlCellClick handles the
            // right-click side.
            TableModel.Options.SelectCellsMouseButtonsMask = MouseButtons.Left;
            // Replaces the grid's per-cell cursors with the control's own Cursor.
            TableControl.CellCursor += TableControl_CellCursor;
        }

        #region Component Designer generated code
        /// <summary>
        /// Disposes the designer container when it is set, then lets the grid release its own
        /// resources.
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

        #endregion

        #region отображение
        /// <summary>
        /// Применяет загруженные настройки к таблице
        /// </summary>
        /// <param name="descr"></param>
        public void ApplyDescription(TableXmlDescription descr)
        {
            // Without a TableDescriptor the grid is not bound yet, and there is nothing to apply
            // the settings to.
            if (TableDescriptor == null)
                return;
            // An empty description is ignored, so the grid keeps its current layout.
            if (descr.DataColumnCount == 0)
                return; // not initialized yet

            // Layout is suspended while columns, sorting and filters change, and resumed at the
            // end.
            SuspendLayout();
            
            // The description is stored by reference, not copied, so SaveDescription later
            // overwrites fields of the caller's object.
            TableDescription = descr;
            // Only VisibleColumns is cleared first; sorted columns and record filters from the
            // description are appended to the descriptor's current collections.
            TableDescriptor.VisibleColumns.Clear();
            // A null or empty order means the default rule applies: every non-system column, in
            // DataColumns order.
            bool noColumnOrdering = (descr.VisibleColumnOrder == null) ||
                                    (descr.VisibleColumnOrder.Length == 0);

            // sets column attributes and hide/seal columns
            for (int i = 0; i < descr.DataColumnCount; i++)
            {
                Column col = descr.DataColumns[i];
                // Example: columns A, B(system), C with no order give visible A, C; with
                // VisibleColumnOrder {C, B} the result is C, B, so a listed system column is
                // shown.
                if (noColumnOrdering)
                    if (!col.SystemColumn)
                    TableDescriptor.VisibleColumns.Add(col.SysName);
                // Each described column, visible or not, gets filtering enabled and its header
                // title, so columns re-shown later from the column-set menu keep these settings.
                TableDescriptor.Columns[col.SysName].AllowFilter = true;
                // A width of 0 or less keeps the grid's own width, for example when a column has
                // never been saved.
                if (col.Width > 0)
                    TableDescriptor.Columns[col.SysName].Width = col.Width;
                TableDescriptor.Columns[col.SysName].HeaderText = col.Title;
            }

            // Explicit order wins, in array order; names not in DataColumns are added as given.
            if (!noColumnOrdering)
            {
                foreach (string colName in descr.VisibleColumnOrder)
                    TableDescriptor.VisibleColumns.Add(colName);
            }

            // sorting
            if (descr.SortedColumns != null)
            {
                // Sort keys are added in array order, so the first entry is the primary sort.
                foreach (TableSortXmlDescriptor desc in descr.SortedColumns)
                {
                    TableDescriptor.SortedColumns.Add(desc.ColumnName, desc.SortDirection);
                }
            }

            // RecordFilter's (aka AutoFilter's)
            if (descr.RecordFilters != null)
            {
                // The descriptors themselves are added, so later edits to filters in the grid
                // change these same objects.
                foreach (RecordFilterDescriptor descriptor in descr.RecordFilters)
                {
                    TableDescriptor.RecordFilters.Add(descriptor);
                }
            }
           ResumeLayout();
        }

        /// <summary>
        /// Сохраняет описание столбцов, сортировки и отображения таблицы
        /// </summary>
        /// <returns></returns>
        public TableXmlDescription SaveDescription()
        {
            // Returns null until ApplyDescription has run with at least one column, because only
            // then is TableDescription set.
            if (TableDescriptor == null)
                return null;
            // Also null when TableDescription was never assigned, so callers must handle a null
            // result.
            if (TableDescription == null)
                return null;

            // save the width of the shown columns
            for (int i = 0; i < TableDescriptor.Columns.Count; ++i)
            {
                // Grid column names are matched against Column.SysName; a grid column with no
                // entry is logged and skipped, and the rest are still saved.
                Column col = TableDescription[TableDescriptor.Columns[i].Name];
                if (col != null)
                    col.Width = TableDescriptor.Columns[i].Width;
                else
                    Log.Error(String.Format("Column <{0}> not found in TableDescription of table {1}",
                                            TableDescriptor.Columns[i].Name,
                                            Name));
            }

            //Save the visible and hidden columns
            ArrayList columns = new ArrayList();
            // Records the current visible set in display order, so hidden columns are simply
            // absent and ApplyDescription restores both the order and the visibility.
            for (int i = 0; i < TableDescriptor.VisibleColumns.Count; ++i)
                columns.Add(TableDescriptor.VisibleColumns[i].Name);
            // Always overwritten, even with an empty array, so the next ApplyDescription uses
            // explicit ordering rather than the default rule.
            TableDescription.VisibleColumnOrder = (string[])columns.ToArray(typeof(string));

            // Save the sorted columns
            ArrayList sortArr = new ArrayList();
            // Sort keys are stored in the grid's current priority order.
            foreach (SortColumnDescriptor columnDescriptor in TableDescriptor.SortedColumns)
                sortArr.Add(new TableSortXmlDescriptor(columnDescriptor.Name,
                                                        columnDescriptor.SortDirection));
            TableDescription.SortedColumns =
                (TableSortXmlDescriptor[])sortArr.ToArray(typeof(TableSortXmlDescriptor));

            // The live RecordFilterDescriptor objects are stored without cloning; use
            // TableXmlDescription.CopyTo to get an independent snapshot.
            ArrayList filterArr = new ArrayList();
            for (int i = 0; i < TableDescriptor.RecordFilters.Count; i++)
                filterArr.Add(TableDescriptor.RecordFilters[i]);
            TableDescription.RecordFilters =
                (RecordFilterDescriptor[])filterArr.ToArray(typeof(RecordFilterDescriptor));

            // Returns the same object that was passed to ApplyDescription, with widths, order,
            // sorting and filters updated in place.
            return TableDescription;
        }

        #endregion отображение

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            _saveFileDialog = new SaveFileDialog();
            ContextMenu _tableControl_ContextMenu;
            _tableControl_ContextMenu = new ContextMenu();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // saveFileDialog
            // 
            _saveFileDialog.DefaultExt = "csv";
            _saveFileDialog.Filter = "Comma Separated Values files (*.csv)|*.csv";
            this.TableControlCellClick += this.TableControl_TableControlCellClick;
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }

        /// <summary>
        /// Empty handler; it is subscribed to EnabledChanged in the constructor.
        /// </summary>
        private void GridGroupingControl_EnabledChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Decides whether a header click sorts: Shift toggles the column in the sort list, a right
        /// button never sorts, and Ctrl selects the whole column.
        /// </summary>
        private void GridGroupingControl_TableControlQueryAllowSortColumn(object sender,
                                                                          GridQueryAllowSortColumnEventArgs
                                                                              e)
        {
            // Shift + column header, handled here
            if (Control.ModifierKeys == Keys.Shift)
            {
                // The grid's own sort is cancelled because the sort list is edited directly below;
                // a Shift-click on a sorted column removes it, and on an unsorted one adds it.
                e.AllowSort = false;
                // change to (!inverce) sort
                int i = e.TableControl.TableDescriptor.SortedColumns.IndexOf(e.Column.Name);
                if (i >= 0)
                    e.TableControl.TableDescriptor.SortedColumns.RemoveAt(i);
                else
                    e.TableControl.TableDescriptor.SortedColumns.Add(e.Column.Name);
            }
            // A right-button header click opens the context menu without changing the sort.
            if (Control.MouseButtons == MouseButtons.Right)
                e.AllowSort = false;

            // Ctrl + column header, forced selection
            if (Control.ModifierKeys == Keys.Control)
            {
                // The modifier is compared with ==, so Ctrl+Shift matches neither branch. The
                // visible field index is mapped to the grid's column index before the selection is
                // built.
                int index = TableControl.TableDescriptor.VisibleColumns.IndexOf(e.Column.Name);
                index = TableModel.FieldToColIndex(index);
                GridRangeInfo range = GridRangeInfo.Col(index);
                e.TableControl.Selections.Add(range);
                // Selecting the column replaces the sort that would otherwise follow.
                e.AllowSort = false;
            }
        }

        //работа с данными

        private delegate void UpdTable(DataTable newDt);

        /// <summary>
        /// Обновляет данные в контроле
        /// </summary>
        /// <param name="newDt">данные</param>
        public void UpdateDataSourceInv(DataTable newDt)
        {
            // Rows are loaded into the existing bound DataTable instead of replacing DataSource,
            // so the column setup from ApplyDescription stays in place.
            BeginUpdate();
            // When nothing is bound yet, only the update bracket and the refresh run, and no rows
            // are loaded.
            var dt = (DataTable)DataSource;

            // Marks the engine's records and summaries as stale so they are rebuilt after the bulk
            // load.
            Table.TableDirty = true;
            Table.SummariesDirty = true;

            if (dt != null)
            {
                // Existing rows are cleared before importing; the new table's rows are copied in,
                // matched by column name.
                dt.Clear();
                // BeginLoadData suspends notifications, index upkeep and constraints until
                // EndLoadData, which keeps the import from being rebuilt row by row.
                dt.BeginLoadData();
                int count = newDt.Rows.Count;
                for (int i = 0; i < count; i++)
                {
                    try
                    {
                        dt.ImportRow(newDt.Rows[i]);
                    }
                    catch (OutOfMemoryException)
                    {
                        // The message shows i, the number of rows imported before memory ran out;
                        // for example, a failure on the 1001st row reports 1000.
                        MessageBox.Show("Для отображения данных в таблице не хватило памяти." +
                                        "\nБудет отображено только " + i + " записей, считанных из БД.",
                                        "Предупреждение!",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);
                        // Stops importing and keeps the rows already loaded instead of dropping
                        // the whole load.
                        break;
                    }
                }
                // Must run on the break path as well, because it turns notifications and
                // constraints back on.
                dt.EndLoadData();
            }
            // Ends the update bracket opened by BeginUpdate, and Refresh then repaints with the
            // new rows.
            EndUpdate(false);
            Refresh();
        }

        /// <summary>
        /// Обновляет данные в контроле
        /// </summary>
        /// <param name="newDt">данные</param>
        public void UpdateDataSource(DataTable newDt)
        {
            // Unbound grids are skipped, so newDt is never touched when there is nothing to fill.
            if (DataSource == null)
                return;
            // Queues the refill on the control's UI thread and returns right away, so newDt must
            // stay unchanged until the queued call has run.
            BeginInvoke(new UpdTable(UpdateDataSourceInv), newDt);
        }

        #region операции с таблицей

        /// <summary>
        /// Copy selected cells of table to clipboard
        /// </summary>
        public void CopySelectionToClipboard()
        {
            // Copies the grid's current selection through the model's cut/paste helper;
            // WriteSelectionToFile uses this call and then reads the clipboard.
            TableModel.CutPaste.Copy();
        } //CopySelectionToClipboard

        /// <summary>
        /// Write table data to file
        /// </summary>
        public void WriteToFile(string filename)
        {
            // Sets the model's export delimiter to a semicolon before the buffer is built.
            TableModel.TextDataExchange.ExportTabDelim = ";";
            var gridRangeInfoList = new GridRangeInfoList
                                        {
                                            GridRangeInfo.Cells(1, 1, 5, 5) // ignored for Export!
                                        };
            int process;
            string str;
            int total;
            // The range list is passed only to satisfy the signature; the text comes back in str,
            // and on failure nothing is written.
            bool canExport = TableModel.TextDataExchange.CopyTextToBuffer(out str,
                                                                  gridRangeInfoList,
                                                                  out process,
                                                                  out total);
            if (!canExport)
                return;

            //Create the file and write text buffer into it
            var writer = new StreamWriter(filename);
            // Writes str as-is to the given path, with no extension added.
            writer.Write(str);
            writer.Close();
        }

        /// <summary>
        /// Сохранение диапазонов ячеек в файл
        /// </summary>
        /// <param name="rangeList"></param>
        /// <param name="filename"></param>
        public void WriteSelectionToFile(GridRangeInfoList rangeList, string filename)
        {
            // Exceptions from either overload are caught here, shown in a message box and logged,
            // so a failed export does not escape the menu handler.
            try
            {
                // The ranges are merged with UnionRange into a single range that spans them, and
                // that range is what gets exported.
                var range = new GridRangeInfo();
                foreach (GridRangeInfo info in rangeList)
                    range = range.UnionRange(info);
                WriteSelectionToFile(range, filename);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка операции\r\n\r\n" + ex.Message);
                Log.Error("WriteSelectionToFile: " + filename + " fail.");
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Сохранение одного диапазона ячеек в файл
        /// </summary>
        /// <param name="range"></param>
        /// <param name="filename"></param>
        public void WriteSelectionToFile(GridRangeInfo range, string filename)
        {
            // The clipboard is used as a scratch buffer for the grid's copy. Its first available
            // format is saved and put back at the end. Any other formats are lost, and if nothing
            // is readable, nothing is restored.
            // Under Mono an empty clipboard reads as null: there is then nothing to put back.
            IDataObject iData = Clipboard.GetDataObject() ?? new DataObject();

            // save clipboard
            var dataObj = new DataObject(iData);
            // When the clipboard has no formats, taking element 0 throws, the catch swallows it,
            // and clipData stays null, so nothing is restored later.
            string[] firstChoices = dataObj.GetFormats(false);
            object clipData = null;
            try
            {
                clipData = dataObj.GetData(firstChoices[0]);
            }
            catch (Exception){}

            // copy selected cells into buffer
            var gridRangeInfoList = new GridRangeInfoList();
            // The current selection is saved, cleared, replaced by the target range, copied, and
            // then restored, so the user's selection looks unchanged afterwards.
            TableControl.Selections.Ranges.CopyTo(gridRangeInfoList, 0);
            for (int i = 0; i < gridRangeInfoList.Count; i++)
                TableControl.Selections.SelectRange(gridRangeInfoList[i], false);
            TableControl.Selections.SelectRange(range, true);
            // This overwrites the clipboard with the range as tab-separated text, which is read
            // back below.
            CopySelectionToClipboard();
            TableControl.Selections.SelectRange(range, false);
            // The original ranges are reselected in their saved order after the temporary range is
            // cleared.
            for (int i = 0; i < gridRangeInfoList.Count; i++)
                TableControl.Selections.SelectRange(gridRangeInfoList[i], true);

            // Reads back the text the grid just copied: cells separated by tabs and rows ending in
            // line breaks.
            IDataObject dataObject = Clipboard.GetDataObject();
            if (dataObject != null)
            {
                // Carriage returns are removed and the final character, the trailing newline, is
                // dropped, so the split below makes no empty last row.
                string str = dataObject.GetData(DataFormats.UnicodeText, true).ToString();
                //empty last symbols of a string
                str = str.Replace("\r", "");
                if (str.Length > 0)
                    str = str.Remove(str.Length - 1, 1);
                //copy the string to another with "" symbols
                string[] strings = str.Split('\n');
                // The separator is the first character of the current culture's list separator, so
                // the file matches what spreadsheet tools expect in that locale.
                char sep = CultureInfo.CurrentCulture.TextInfo.ListSeparator[0];
                string strFile = "";
                foreach (string current in strings)
                {
                    string[] entries = current.Split('\t');
                    // Example with sep ';': the row "a<TAB>b;c" gives a;"b;c" followed by a
                    // newline. Only fields that contain the separator are quoted.
                    foreach (string t in entries)
                    {
                        // Если строка содержит в себе разделитель списка используемый в текущей культуре,
                        // то заключить строку в кавычки
                        // (в дальнейшем при открытии в excel сработает)
                        if (t.IndexOf(sep) >= 0)
                            strFile = strFile + '\"' + t + '\"';
                        else
                            strFile += t;
                        // Each field is followed by the separator; the extra one at the end of the
                        // row is removed below.
                        strFile += sep;
                    }
                    //empty last symbols of a string
                    if (strFile.Length > 0)
                        strFile = strFile.Remove(strFile.Length - 1, 1);
                    // Rows end with a bare newline, not a CR LF pair.
                    strFile += '\n';
                }
                //create the file
                var fileStream = File.Create(filename.EndsWith(".csv") ? filename : filename + ".csv");
                // The text is encoded as UTF-8 and then converted to code page 1251 bytes;
                // characters that page cannot hold are handled by the encoding's default fallback.
                var utf8 = Encoding.GetEncoding(65001);
                var win = Encoding.GetEncoding(1251);
                byte[] encodedBytes;
                encodedBytes = utf8.GetBytes(strFile);
                //cnovert from utf8 to win
                byte[] convertedBytes = Encoding.Convert(utf8, win, encodedBytes);
                //write the bytes
                fileStream.Write(convertedBytes, 0, convertedBytes.Length);
                // Flush and Close run only when a clipboard object was read; otherwise no file is
                // created.
                fileStream.Flush();
                fileStream.Close();
            }
            // Puts back the single saved format, copied so that it stays on the clipboard after
            // the application exits.
            if (clipData != null)
                Clipboard.SetDataObject(clipData, true);
        }
        #endregion

        #region контекстное меню

        /// <summary>
        /// Menu items are created once per control and added to the context menu in the
        /// constructor.
        /// </summary>
        private readonly MenuItem _menuItemColumnsSet = new MenuItem();
        private readonly MenuItem _menuItemDelimiter = new MenuItem();

        private readonly MenuItem _menuItemCopyToClipbrd = new MenuItem();
        private readonly MenuItem _menuItemExportToFile = new MenuItem();
        private readonly MenuItem _menuItemExportSelectionToFile = new MenuItem();

        /// <summary>
        /// Copies the current selection as-is, with no column or selection changes.
        /// </summary>
        private void MenuItemCopyToClipbrd_Click(object sender, EventArgs e)
        {
            CopySelectionToClipboard();
        }

        /// <summary>
        /// Exports every row of every visible column, built as a column range from 1 to the visible
        /// count.
        /// </summary>
        private void MenuItemExportToFile_Click(object sender, EventArgs e)
        {
            if (_saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                GridRangeInfo range;
                // With no visible columns the export stops quietly after the dialog, and no file
                // is written.
                if (TableDescriptor.VisibleColumns.Count > 0)
                    range = GridRangeInfo.Cols(1, TableDescriptor.VisibleColumns.Count);
                else
                    return;
                // Calls the single-range overload directly, so errors here are not caught by the
                // rangeList overload's handler.
                WriteSelectionToFile(range, _saveFileDialog.FileName);
            }
        }

        /// <summary>
        /// Exports the current selection ranges, merged into one range by the rangeList overload.
        /// </summary>
        private void MenuItemExportSelectionToFile_Click(object sender, EventArgs e)
        {
            if (_saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                WriteSelectionToFile(TableControl.Selections.Ranges, _saveFileDialog.FileName);
            }
        }

        /// <summary>
        /// Opens the column-set dialog modally, with this grid passed in and set as owner.
        /// </summary>
        private void MenuItemColumnsSet_Click(object sender, EventArgs e)
        {
            // create dalog
            var dialog = new ColumnDialog(this);
            dialog.ShowDialog(this);
        }
        #endregion контекстное меню

        #region helper methods

        /// <summary>
        /// Получение колонки данных по относительному индексу
        /// </summary>
        /// <param name="colIndex"></param>
        /// <returns></returns>
        public DataColumn ColIndexToDataColumn(int colIndex)
        {
            // The result is taken from the grid's current cell: its column index is mapped to a
            // visible-field index and then to that field's name.
            int currField = TableModel.ColIndexToField(TableControl.CurrentCell.ColIndex);
            string colName = TableDescriptor.VisibleColumns[currField].Name;
            var dt = (DataTable)DataSource;
            // Returns null when DataSource is not a DataTable, and otherwise the DataTable column
            // with that name.
            return dt != null ? ((DataTable)DataSource).Columns[colName] : null;
        }

        /// <summary>
        /// Получение строки данных по относительному индексу
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public int RowIndexToDataTableIndex(int rowIndex)
        {
            // Maps a display row to its record's position in UnsortedRecords, which is the data
            // source order whatever the sorting or grouping.
            Element row = TableControl.Table.DisplayElements[rowIndex];
            return TableControl.Table.UnsortedRecords.IndexOf(row.ParentRecord);
        }
        #endregion helper methods

        /// <summary>
        /// Handle for cell cursors.
        /// </summary>
        /// <param name="sender">Object that fires this event.</param>
        /// <param name="e">Information about the event.</param>
        private void TableControl_CellCursor(object sender, GridCellCursorEventArgs e)
        {
            // Forces the control's Cursor on every cell and cancels the grid's own cursor choice.
            e.Cursor = Cursor;
            e.Cancel = true;
        }

        /// <summary>
        /// Handle for cell click.
        /// </summary>
        /// <param name="sender">Object that fires this event.</param>
        /// <param name="e">Information about the event.</param>
        private void TableControl_TableControlCellClick(object sender, 
            GridTableControlCellClickEventArgs e)
        {
            // Only right clicks are handled, so left clicks keep the normal selection behaviour.
            if (e.Inner.MouseEventArgs.Button != MouseButtons.Right)
            {
                return;
            }
            // Checks whether the clicked cell lies inside any selected range.
            GridRangeInfoList selections = TableControl.Selections.Ranges;
            bool bCellExists = false;
            foreach (GridRangeInfo range in selections)
            {
                if (range.Contains(GridRangeInfo.Cell(e.Inner.RowIndex, e.Inner.ColIndex)))
                {
                    bCellExists = true;
                    break;
                }
            }
            // A right click inside the selection is cancelled so the selection is kept for the
            // context-menu actions; outside it, the clicked cell is deselected.
            if (bCellExists)
                e.Inner.Cancel = true;
            else
                TableControl.Selections.SelectRange(
                    GridRangeInfo.Cell(e.Inner.RowIndex, e.Inner.ColIndex),
                    false);
        }

        /// <summary>
        /// Indicates wheteher form is shown or not.
        /// Only used to stop cell switch to "in edit" mode.
        /// </summary>
        public bool IsFormShown { get; set; }

        /// <summary>
        /// Handle for custom filter. Activates custom filter dialog window. 
        /// Clears filter if custom filter created.
        /// </summary>
        /// <param name="sender">Object that fires this event.</param>
        /// <param name="e">Information about the event.</param>
        private void TableControl_TableControlCurrentCellShowingDropDown(object sender, 
            GridTableControlCurrentCellShowingDropDownEventArgs e)
        {
            // Any failure while preparing the drop-down is swallowed, so the list still opens with
            // the grid's default items.
            try
            {
                var cellInfo = e.TableControl.CurrentCell.Renderer.CurrentStyle as 
                    GridTableCellStyleInfo;
                // Recorded before the filter-bar check, so these indexes track every drop-down
                // cell.
                RowIndex = e.TableControl.CurrentCell.RowIndex;
                ColIndex = e.TableControl.CurrentCell.ColIndex;
               // Only filter-bar cells with a combo-box renderer are customized; other drop-downs
               // return here.
               if (cellInfo == null ||
                   cellInfo.TableCellIdentity.DisplayElement.Kind != DisplayElementKind.FilterBar)
                {
                    return;
                }

                var cell = e.TableControl.CurrentCell.Renderer as GridComboBoxCellRenderer;

                if (cell == null)
                {
                    return;
                }
                // The click handler is how choosing the expression item is detected; CloseDropDown
                // unsubscribes it after a filter is created.
                cell.ListBoxPart.Click += ListBoxPart_Click;
                // The first two entries are relabelled; ListBoxPart_Click treats index 1 as the
                // expression item and skips the entries below index 3.
                cell.ListBoxPart.Items[0] = "(Без фильтра)";
                cell.ListBoxPart.Items[1] = "(Выражение)";
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates record filter.
        /// </summary>
        /// <param name="sender">Object that fires this event.</param>
        /// <param name="e">Information about the event.</param>
        private void TableControl_TableControlCurrentCellCloseDropDown(object sender,
            GridTableControlPopupClosedEventArgs e)
        {
            // Acts only after ListBoxPart_Click set the flag; the flag is cleared first, so a
            // cancelled dialog does not reopen on the next close.
            if (IsFormShown)
            {
                IsFormShown = false;
                var cellInfo = e.TableControl.CurrentCell.Renderer.CurrentStyle as
                    GridTableCellStyleInfo;
                if (cellInfo == null)
                {
                    return;
                }
                // The dialog gets the values collected from the filter list and the current
                // column's name.
                var dialog = new CustomFilterDialog(_filterChoices)
                                     {
                                         ColumnName = cellInfo.TableCellIdentity.Column.Name, 
                                         Text = "Составной фильтр"
                                     };
                // On cancel the existing filters are left untouched.
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                // create new filter
                var recDesc = new RecordFilterDescriptor(dialog.ColumnName, 
                    dialog.LogicalOperator,
                                                         new FilterCondition[0]);
                // Each condition is added only when its flag is set; if neither is set, the filter
                // is added with no conditions.
                if (dialog.IsAddFirstFilter) // 1. not empty
                {
                    var cond = new FilterCondition(dialog.CompareOperator1,
                                                   dialog.FilterString1);
                    recDesc.Conditions.Add(cond);
                }
                if (dialog.IsAddSecondFilter)
                {
                    var cond = new FilterCondition(dialog.CompareOperator2, 
                        dialog.FilterString2);
                    recDesc.Conditions.Add(cond);
                }
                // set value
                var cell = e.TableControl.CurrentCell.Renderer as GridComboBoxCellRenderer;

                // Unsubscribes the list's click handler now that the filter has been built.
                if (cell != null)
                {
                    cell.ListBoxPart.Click -= ListBoxPart_Click;
                }
                // Any filter already on this column is removed first, so each column has at most
                // one record filter from this dialog.
                Engine.TableDescriptor.RecordFilters.Remove(dialog.ColumnName);

                Engine.TableDescriptor.RecordFilters.Add(recDesc);
            }
        }

        /// <summary>
        /// Gets filter choices and sets flag for showing form. 
        /// Item "Custom" is not added in filter choices. Its position and index in ListBox is 1.
        /// </summary>
        /// <param name="sender">Object that fires this event.</param>
        /// <param name="e">Information about the event.</param>
        private void ListBoxPart_Click(object sender, EventArgs e)
        {
            // Reacts only to index 1, the expression entry, and only when the mouse is over the
            // list's client area.
            var filterList = (ListBox)sender;
            if (filterList != null && filterList.SelectedIndex == 1)
            {
                // custom is selected
                if (filterList.ClientRectangle.Contains(filterList.PointToClient(
                    Control.MousePosition)))
                {
                    // Items from index 3 onward are the column's values; for example, a list of 7
                    // items gives 4 choices, taken from items 3 to 6.
                    _filterChoices = new object[filterList.Items.Count - 3];
                    for (int i = 3; i < filterList.Items.Count; i++)
                    {
                        _filterChoices[i - 3] = filterList.Items[i].ToString();
                    }
                    // The selection is cleared so the grid does not apply the expression entry as
                    // a filter value.
                    filterList.SelectedIndex = -1;
                    // Signals TableControl_TableControlCurrentCellCloseDropDown to open the custom
                    // filter dialog when the list closes.
                    IsFormShown = true;
                }
            }
        }
    }
}
