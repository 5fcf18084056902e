namespace SliChart.NET
{
        /// <summary>
        /// Asks the grid whether the cell (ACol, ARow) may be selected.
        /// </summary>
        public delegate void CellSelectHandler(object sender, int ACol, int ARow, ref bool CanSelect);

        /// <summary>
        /// The grid that TSliChart fills with the table of selected points (SelectedPointsGrid).
        /// Counts leave out the fixed rows and columns.
        /// </summary>
        public interface IPointsGrid
        {
                int RowCount { get; set; }
                int ColCount { get; set; }
                int FixedRows { get; set; }
                int FixedCols { get; set; }
                int Row { get; set; }
                int Col { get; set; }

                void SetCell(int row, int col, object value);
                void Refresh();

                event System.EventHandler OnDblClick;
                event CellSelectHandler OnSelectCell;
        }
}
