using Syncfusion.Windows.Forms.Grid;

namespace Branelix.Pelvono.GUI.Dialogs
{
  /// <summary>
  /// Colour picker grid: a click copies the colour of column 1 in the clicked row into the cell at
  /// Row and Colom of Cvp.SeriesTable.
  /// </summary>
  public class ColorGridControl : GridControl
  {
    public ChartViewProperties Cvp;
    public int Colom;
    public int Row;

    public ColorGridControl()
    {
      CellClick += SeriesTable_CellClick;
    }

    /// <summary>
    /// Метод, реализующий работу ячейки над которой был произведен клик: при клике новый цвет будет присвоен данной ячейке
    /// </summary>
    /// <param name="sender">Вызвавший метод</param>
    /// <param name="e">Данные события</param>
    public void SeriesTable_CellClick(object sender, GridCellClickEventArgs e)
    {
      // Cvp, Row and Colom have to be set before the first click. The colour is always taken from
      // column 1, whichever column was clicked.
      Cvp.SeriesTable[Row, Colom].BackColor = this[e.RowIndex, 1].BackColor;
    }
  }
}
