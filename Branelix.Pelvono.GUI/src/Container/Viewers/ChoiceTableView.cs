using System;
using System.ComponentModel;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using log4net;
using Syncfusion.Windows.Forms.Grid.Grouping;
using Branelix.Tools.Components.TableControl;

namespace Branelix.Pelvono.GUI.Container.Viewers
{
	/// <summary>
	/// Вид таблицы с возможностью выделения строк при помощи кликов мышью.
	/// </summary>
	public class ChoiceTableView : TableView
	{
		/// <summary>
		/// Изменение состояния выделения ячейки.
		/// </summary>
        public event OnChoiceFlagChangeHandler OnChoiceFlagChange;

		/// <summary>
		/// When false, ticking a row still changes its flag, but OnChoiceFlagChange is not raised.
		/// </summary>
		public bool RaiseCheckBoxEvent = true;


		#region Private fields
		/// <summary>
		/// Наименование столбца с флагами выбора.
		/// </summary>
		private const string CheckColName = "_check_box_";
		/// <summary>
		/// Индекс столбца с флагами выбора.
		/// </summary>
    	private int _checkColNum;
		/// <summary>
		/// Временная таблица.
		/// В момент сохранения параметров управления начинает использоваться эта таблица.
		/// </summary>
		private DataTable _tmpDataTable;
		private readonly System.ComponentModel.IContainer components = null;
		#endregion

        public ChoiceTableView()
		{
			InitializeComponent();
		}

	    #region SetNode

		/// <summary>
		/// Инициализация по состоянию системы.
		/// </summary>
	    public override void SetNode(SystemStateTree.SystemStateNode node, BaseParams @params)
		{
			// The grid control is the shared lock for every reader and writer of _tmpDataTable and
			// _checkColNum in this class.
			Monitor.Enter(GridGroupingControl);
			try
			{
				base.SetNode(node, @params);

				// Временная таблица
				_tmpDataTable = ((DataTable)MData.Data).Copy();

				// Устанавливаем столбец с флагами выбора.
				DataColumn newCol = new DataColumn(CheckColName, typeof(bool));
				// Non-null with a false default, so the (bool) cast in the current-cell handler
				// holds for every row of this table.
				newCol.AllowDBNull = false;
				newCol.DefaultValue = false;
				_tmpDataTable.Columns.Add(newCol);
				_checkColNum = _tmpDataTable.Columns.IndexOf(CheckColName);

				// Задаем данные GridGroupingControl.
				GridGroupingControl.DataSource = _tmpDataTable;

				// Props
				TableParams tParams = Params as TableParams; 
				// The table description is applied before the check column is added, so the column
				// exists whatever the description says.
				if(tParams != null)	GridGroupingControl.ApplyDescription(tParams.TableDescription);

				// Добавляем столбец с чекбоксами
				int colNum = GridGroupingControl.TableDescriptor.Columns.Add(CheckColName);
				GridGroupingControl.TableDescriptor.Columns[colNum].Width = 50;
				GridGroupingControl.TableDescriptor.Columns[colNum].Appearance.AnyRecordFieldCell.CellType = "CheckBox";
				GridGroupingControl.TableDescriptor.Columns[colNum].Appearance.AnyRecordFieldCell.
					HorizontalAlignment = Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment.Center;
				GridGroupingControl.TableDescriptor.Columns[colNum].Appearance.AnyRecordFieldCell.
					VerticalAlignment = Syncfusion.Windows.Forms.Grid.GridVerticalAlignment.Middle;
				GridGroupingControl.TableDescriptor.Columns[colNum].ReadOnly = false;
				GridGroupingControl.TableDescriptor.Columns[colNum].HeaderText = " ";
				GridGroupingControl.TableDescriptor.Columns[CheckColName].ReadOnly = false;

				// The check column is moved to the first visible position. The grid handlers
				// locate it through VisibleColumns[ColIndex - 1].
				int columnPosition = GridGroupingControl.TableDescriptor.VisibleColumns.Add(CheckColName);
				GridGroupingControl.TableDescriptor.VisibleColumns.Move(columnPosition, 0);

				GridGroupingControl.TableDescriptor.Columns[0].Appearance.AnyCell.ReadOnly = false;
			}
			catch(Exception e)
			{
				Log.Error(e);
			}
			finally
            {
                Monitor.Exit(this.GridGroupingControl);
            }		
		}
		#endregion

        #region RefreshAll
		/// <summary>
		/// Полное обновление данных.
		/// </summary>
		public override void RefreshAll()
		{
			// Курсор
			GridGroupingControl.Cursor = Cursors.AppStarting;

			// Основной объект данных
			if (_tmpDataTable == null) return;

		    // The check column is rebuilt on a fresh copy of the data. Ticks carry over by row
		    // position, not by key: row i keeps old row i's flag, and any extra new rows stay
		    // unticked (false).
		    DataTable newTable = ((DataTable) MData.Data).Copy();
		    DataColumn checkCol = new DataColumn(CheckColName, typeof (bool));
		    checkCol.AllowDBNull = false;
		    checkCol.DefaultValue = false;
		    newTable.Columns.Add(checkCol);
		    int newCol = newTable.Columns.IndexOf(CheckColName);
            
			// Сохраняем старые флаги выделения строк
			int minNumRows = Math.Min(newTable.Rows.Count, _tmpDataTable.Rows.Count);
			for (int i = 0; i < minNumRows; i++) newTable.Rows[i][newCol] = _tmpDataTable.Rows[i][_checkColNum];
		    
			// The pending cell edit is dropped before the grid's data source is swapped.
			GridGroupingControl.CancelEdit();
  
			// Обновление данных в GridGroupingControl
            Monitor.Enter(this.GridGroupingControl);
            try
            {
				// The index, the table and the data source change together under the lock, so
				// SetFlag never pairs the new index with the old table.
				_checkColNum = newCol;

				// The previous copy is released once it is replaced.
				_tmpDataTable.Dispose();
				_tmpDataTable = newTable;
				GridGroupingControl.DataSource = _tmpDataTable;
					
            }
            catch(Exception e)
			{
				Log.Error(e);
			}
            finally
            {
				Monitor.Exit(this.GridGroupingControl);
				// Курсор
				GridGroupingControl.Cursor = Cursors.Default;
            }
		}
		#endregion

        #region RefreshNew
		/// <summary>
		/// Обновление только новых данных. Новые - значит для которых еще нет нужной формы отображения.
		/// Это общее свойство всех форм отображения данных.
		/// </summary>
		public override void RefreshNew()
		{
            // RefreshAll
			RefreshAll();
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Освободить все ресурсы.
		/// </summary>
		protected override void Dispose( bool disposing )
        {
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
        }
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this.GridGroupingControl)).BeginInit();
            this.SuspendLayout();
            // 
            // gridGroupingControl
            // 
            this.GridGroupingControl.Appearance.AnyCell.AutoSize = false;
            this.GridGroupingControl.Appearance.AnyCell.ReadOnly = true;
            this.GridGroupingControl.Appearance.AnyRecordFieldCell.CellType = "Static";
            this.GridGroupingControl.Appearance.AnyRecordFieldCell.ReadOnly = true;
            this.GridGroupingControl.ChildGroupOptions.IsExpandedInitialValue = true;
            this.GridGroupingControl.ShowGroupDropArea = false;
            this.GridGroupingControl.TableDescriptor.AllowEdit = true;
            this.GridGroupingControl.TableDescriptor.AllowNew = false;
            this.GridGroupingControl.TableDescriptor.AllowRemove = false;
            this.GridGroupingControl.TableOptions.AllowSelection = ((Syncfusion.Windows.Forms.Grid.GridSelectionFlags)(((Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Alt | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Any) 
            | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.CurrentCell)));
            this.GridGroupingControl.TopLevelGroupOptions.ShowAddNewRecordBeforeDetails = false;
            this.GridGroupingControl.TopLevelGroupOptions.ShowCaption = false;
            this.GridGroupingControl.TopLevelGroupOptions.ShowFilterBar = false;
            this.GridGroupingControl.TopLevelGroupOptions.ShowSummaries = false;
            this.GridGroupingControl.TableControlCurrentCellChanging += new Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlCancelEventHandler(this.gridGroupingControl_TableControlCurrentCellChanging);
            this.GridGroupingControl.TableControlCurrentCellChanged += new Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlEventHandler(this.gridGroupingControl_TableControlCurrentCellChanged);
            // 
            // ChoiceTableView
            // 
            this.Name = "ChoiceTableView";
            ((System.ComponentModel.ISupportInitialize)(this.GridGroupingControl)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		#region Choice Flag Events
		private void gridGroupingControl_TableControlCheckBoxClick(object sender, GridTableControlCellClickEventArgs e)
		{
		}
		#endregion

		#region Set Choice Flags

		/// <summary>
		/// Установить флаги строк.
		/// </summary>
		private void SetFlag(int[] indexes, bool flag = false)
		{
            if(indexes == null) return;
            if(indexes.Length == 0) return;

            Monitor.Enter(this.GridGroupingControl);
			try
			{
				// Indexes at or past the row count are skipped silently, so a stale index after a
				// refresh that shrank the table does nothing.
				int nRows = _tmpDataTable.Rows.Count;
				foreach (int t in indexes)
				    if (t < nRows)
				        _tmpDataTable.Rows[t][_checkColNum] = flag;
			}
			catch(Exception e)
			{
				Log.Error(e);
			}
			finally
            {
                Monitor.Exit(this.GridGroupingControl);
            }
		}
        

		/// <summary>
		/// Установить флаг строки.
		/// </summary>
        private void SetFlag(int index, bool flag)
        {
            Monitor.Enter(this.GridGroupingControl);
            try
            {
                // An index at or past the row count is ignored.
                int nRows = _tmpDataTable.Rows.Count;
                if (index < nRows)
                    _tmpDataTable.Rows[index][_checkColNum] = flag;
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            finally
            {
                Monitor.Exit(this.GridGroupingControl);
            }
        }
		/// <summary>
		/// Установить флаг выделения.
		/// </summary>
		public void SetChecked(int[] indexes)
		{
			SetFlag(indexes, true);
		}
        /// <summary>
        /// Установить флаг выделения.
        /// </summary>
        public void SetChecked(int index)
        {
            SetFlag(index, true);
        }
		/// <summary>
		/// Снять флаг выделения.
		/// </summary>
		public void SetUnchecked(int[] indexes)
		{
			SetFlag(indexes, false);
		}
        /// <summary>
        /// Снять флаг выделения.
        /// </summary>
        public void SetUnchecked(int index)
        {
            SetFlag(index, false);
        }
		/// <summary>
		/// Установить всем строкам таблицы один и тот же флаг.
		/// </summary>
        public void SetAllFlags(bool flag)
        {
            Monitor.Enter(this.GridGroupingControl);
            try
            {
                // Layout is suspended while every row changes, to avoid a relayout per row.
                this.GridGroupingControl.SuspendLayout();
                int count = _tmpDataTable.Rows.Count;
                for (int i = 0; i < count; i++)
                {
                    // Each change is wrapped in BeginEdit/EndEdit so it is committed row by row.
                    _tmpDataTable.Rows[i].BeginEdit();
                    _tmpDataTable.Rows[i][_checkColNum] = flag;
                    _tmpDataTable.Rows[i].EndEdit();
                }
                this.GridGroupingControl.ResumeLayout();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            finally
            {
                Monitor.Exit(this.GridGroupingControl);
            }
        }
		#endregion

		#region Reaction on Grid behaviour
		private void gridGroupingControl_TableControlCurrentCellChanged(object sender, GridTableControlEventArgs e)
		{
			// Запоминаем новое положение
			int curRow	= e.TableControl.CurrentCell.RowIndex;
			// ColIndex counts the row header as column 0, so visible column k sits at ColIndex k +
			// 1.
			int curCol	= e.TableControl.CurrentCell.ColIndex;
			// Проверяем столбец с флагами
            if (curCol >= 1 && e.TableControl.TableDescriptor.VisibleColumns[curCol - 1].Name == CheckColName)
            {
                Monitor.Enter(this.GridGroupingControl);
                try
                {
                    // Index of the row in the initial table
                    int indexInAllTable = e.TableControl.Table.UnsortedRecords.IndexOf(e.TableControl.Table.DisplayElements[curRow].GetRecord());
                    // The temporary flag value of the selected one
                    bool flag = (bool) _tmpDataTable.Rows[indexInAllTable][_checkColNum];
                    // Событие на флаге
                    if (OnChoiceFlagChange != null && RaiseCheckBoxEvent) 
						OnChoiceFlagChange(indexInAllTable, flag);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                finally
                {
                    Monitor.Exit(this.GridGroupingControl);
                }
            }
		}

        private void gridGroupingControl_TableControlCurrentCellChanging(object sender, GridTableControlCancelEventArgs e)
        {
            int currentCol = e.TableControl.CurrentCell.ColIndex;
            // Cancels any move of the current cell except onto the check column, so only the ticks
            // can be reached for editing.
            if (currentCol < 1 || e.TableControl.TableDescriptor.VisibleColumns[currentCol - 1].Name != CheckColName)
                e.Inner.Cancel = true;
        }
		#endregion
	}
}
