/*
 * Adapts a grouping grid to the IPointsGrid interface by keeping cell data in a separate
 * DataTable, PointsTable, which callers size and fill through RowCount, ColCount and SetCell.
 * Nothing appears on screen until Refresh binds that table as the data source and swaps in a new
 * empty one for the next fill. Col, FixedRows, FixedCols and ColWidths return constants and ignore
 * writes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Branelix.Tools.Components.TableControl;
using SliChart.NET;

namespace Branelix.Pelvono.GUI.Container.Viewers
{
	/// <summary>
	/// Base implementation of TableControl for points plotting.
	/// </summary>
	public class PointsDataGrid : TableControl, IPointsGrid
	{
		#region Events
		/// <summary>
		/// Выбор 
		/// </summary>
		public event CellSelectHandler OnSelectCell;

		/// <summary>
		/// Double click on a cell
		/// </summary>
		public event EventHandler OnDblClick;
		#endregion

		public DataTable PointsTable;

		public PointsDataGrid()
		{
			PointsTable = new DataTable("test");
			this.DataSource = new DataTable("test");

			this.OnDblClick += new EventHandler(PointsDataGrid_OnDblClick);
			this.OnSelectCell += new SliChart.NET.CellSelectHandler(PointsDataGrid_OnSelectCell);
		}

		#region IPointsGrid Members

		public int RowCount
		{
			get { return PointsTable.Rows.Count; }
			set
			{
				// Negative values are ignored; growing appends blank rows and shrinking trims from
				// the end, e.g. 5 rows set to 3 removes index 3 twice.
				if (value <= -1) return;
				if (value > PointsTable.Rows.Count)
				{
                    while (value > PointsTable.Rows.Count)
                        PointsTable.Rows.Add(PointsTable.NewRow());
				}
				else if (value < PointsTable.Rows.Count)
				{
					while (value < PointsTable.Rows.Count)
						PointsTable.Rows.RemoveAt(value);
				}
			}
		}
		public int ColCount
		{
			get
			{
				return PointsTable.Columns.Count;
			}
			set
			{
				// Negative values are ignored; e.g. going from 2 to 4 columns adds Column2 and
				// Column3, and shrinking trims trailing columns.
				if (value > -1)
				{
					if (value > PointsTable.Columns.Count)
					{
						// Each added column is named from its own position.
						while (value > PointsTable.Columns.Count)
							PointsTable.Columns.Add("Column" + PointsTable.Columns.Count);
					}
					else if (value < PointsTable.Columns.Count)
					{
						while (value < PointsTable.Columns.Count)
							PointsTable.Columns.RemoveAt(value);
					}
				}
			}
		}

		public int Row
		{
			get
			{
				// Returns -1 when no record is current, else that record's source index rather
				// than its displayed position.
				if (Table.CurrentRecord == null) return -1;
				return Table.CurrentRecord.GetSourceIndex();
			}
			set
			{
				if (value > -1)
				{
					Table.Records[value].SetSelected(true);
				}
			}
		}

		public int Col
		{
			get
			{
				return -1;
			}
			set
			{
				if (value > -1)
				{
				}
			}
		}
		public int FixedRows
		{
			get
			{
				return 1; // table header
			}
			set
			{
			}
		}
		public int FixedCols
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}


		public void SetCell(int row, int col, object value)
		{
			// Row 0 is the header and takes a string caption; other rows map to row-1, e.g.
			// SetCell(3, 1, v) writes PointsTable row 2.
			if (row == 0)
			{
                PointsTable.Columns[col].Caption = (string)value;
			}
			else
			{
                PointsTable.Rows[row-1][col] = value;
			}
		}

		public int[] ColWidths
		{
			get
			{
                return null;
			}
			set
			{
			}
		}
		#endregion
        
		public override void Refresh()
		{
            this.DataSource = null;
            this.ResetTableDescriptor();
            TableDescriptor.AllowEdit = false;
            TableDescriptor.AllowNew = false;
            TableDescriptor.AllowRemove = false;
            // After this, PointsTable is empty, so RowCount and ColCount read 0 and the next fill
            // starts from scratch while the shown table stays intact.
            this.DataSource = PointsTable;
            PointsTable = new DataTable("test");
			base.Refresh();
		}

		#region code for the events OnSelectCell, OnDblClick
		protected virtual void OnOnSelectCell(int acol, int arow, ref bool canselect)
		{
            if (OnSelectCell != null)
                OnSelectCell(this, acol, arow, ref canselect);
		}
		protected virtual void OnOnDblClick()
		{
            if (OnDblClick != null)
                OnDblClick(this, EventArgs.Empty);
		}
		#endregion
        
		private void PointsDataGrid_OnDblClick(object sender, EventArgs e)
		{
		
		}

		private void PointsDataGrid_OnSelectCell(object sender, int aCol, int aRow, ref bool canSelect)
		{
		
		}
	}
}
