/*
 * Keeps a table's rows in an in-memory DataTable that is not refreshed, and builds that table's
 * columns from the column descriptions once parameters are set. SetParams gives date columns and
 * the participation status column a string type and a prefix. UpdatableTableData later reads these
 * prefixes to rewrite values after each load. The indexer, Data and RowCount all read MData.
 * MakeDistributionGraphParams turns the same column descriptions into chart parameters for a
 * histogram of one column.
 */
using System.Data;
using System.Reflection;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Pelvono.GUI.DataFactory;
using log4net;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Tools.Components.TableControl;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.Tools;
using ArrayList = System.Collections.ArrayList;

namespace Branelix.Pelvono.GUI.SystemStateTree.Data
{
  /// <summary>
  /// Данные для не обновляемой таблицы.
  /// </summary>
  public class TableData : BaseTableData
  {
    private static readonly ILog Log =
      LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Subclasses share this table. UpdatableTableData clears and refills it on each update by
    /// position, so the columns added in SetParams must match the query's columns in count and
    /// order.
    /// </summary>
    public DataTable MData = new DataTable();

    /// <summary>
    /// Показывает обновляемы ли данные.
    /// </summary>
    public override bool IsUpdatable
    {
      get { return false; }
    }

    /// <summary>
    /// Возвращает ячейку.
    /// </summary>
    /// <param name="row">Номер строки.</param>
    /// <param name="col">Номер колонки.</param>
    /// <returns>Возвращает ячейку.</returns>
    public override object this[int row, int col]
    {
      get
      {
        // A row or column past the end yields null instead of an exception. Negative indexes are
        // not checked here and go straight to the DataTable.
        if (row < MData.Rows.Count)
          if (col < MData.Columns.Count)
            return MData.Rows[row].ItemArray[col];
        return null;
      }
    }
    public override object Data
    {
        get
      {
        return MData;
      }
    }

    public override int RowCount
    {
      get { return MData.Rows.Count;}
    }

    /// <summary>
    /// Тоже соберает таблицу данных, но вызываться будет из конструктора класса.
    /// </summary>
    /// <param name="Params">Параметры данных</param>
    public override void SetParams(BaseParams Params)
    {
      base.SetParams(Params);
      // Columns comes from the parameters stored by base.SetParams. When it is null, the error is
      // logged and the table is left with no columns.
      if (Columns == null)
      {
        Log.Error("SystemStateNode with no data discription");
      }
      else
      {
        foreach (Column c in Columns)
        {
          if (c.IsDate)
          {
            // Date columns are held as strings so that converted text can replace the raw value.
            // The "isdate" prefix is how UpdatableTableData finds them.
            var dc = new DataColumn(c.SysName, System.Type.GetType("System.String"));
            dc.Prefix = "isdate";
            dc.Caption = c.Title;
            // A column name that is already present is skipped, so calling SetParams again adds no
            // duplicates.
            if (!MData.Columns.Contains(dc.ColumnName))
            {
              MData.Columns.Add(dc);
            }
          }
          else if (c.SysName == @"Status" && c.Title == "Учавствует в")
          {
            // Only a Status column with exactly this title is treated as the participation column.
            // On each update its text is filled in from UserID.
            var dc = new DataColumn(c.SysName, System.Type.GetType("System.String"));
            dc.Prefix = "isstate";
            dc.Caption = c.Title;
            if (!MData.Columns.Contains(dc.ColumnName))
            {
              MData.Columns.Add(dc);
            }
          }
          else
          {
            // Other columns take the type named by the description, e.g. "System.Int32".
            var dc = new DataColumn(c.SysName, System.Type.GetType(c.Type));
            dc.Caption = c.Title;
            if (!MData.Columns.Contains(dc.ColumnName))
            {
              MData.Columns.Add(dc);
            }
          }
        }
      }
    }

    public ChartParams MakeDistributionGraphParams(DistributionMode distMode, int index)
    {
      var myChartParams = new ChartParams();

      myChartParams.FormId = GlobalSettings.UniversalFormId;
      myChartParams.TargetId = "0";

      myChartParams.Tables = new TableParamsDesc[1] { new TableParamsDesc() };
      myChartParams.Tables[0].TableName = "Таблица значений";
      // The cast assumes the stored parameters are TableParams; any other kind throws
      // InvalidCastException.
      myChartParams.Tables[0].SqlAll = ((TableParams)MBaseParams).SqlAll;
      myChartParams.Tables[0].Columns = new Column[ColCount];

      // Each column description is copied into a new Column, so the chart does not share objects
      // with the table.
      for (int i = 0; i < ColCount; i++)
      {
        myChartParams.Tables[0].Columns[i] = new Column();
        myChartParams.Tables[0].Columns[i].SysName = Columns[i].SysName;
        myChartParams.Tables[0].Columns[i].Title = Columns[i].Title;
        myChartParams.Tables[0].Columns[i].Type = Columns[i].Type;
        myChartParams.Tables[0].Columns[i].SystemColumn = Columns[i].SystemColumn;
      }

      if (distMode == DistributionMode.Single)
      {

        // index picks the column whose values are counted. The same index gives the X axis title
        // below.
        myChartParams.SeriesArr = new Series[] { new Series(myChartParams.Tables[0].Columns[index].SysName, "1", 0, true) };

        myChartParams.SeriesArr[0].Gist = Series.GistVert;
        myChartParams.SeriesArr[0].ColorC = 2;
        myChartParams.SeriesArr[0].ColorF = 3;
        myChartParams.SeriesArr[0].Panel = 0;
        myChartParams.SeriesArr[0].Legend = "Значения, удовлетворяющие условию фильтрации";
        myChartParams.SeriesArr[0].LegendForRemovedByFilter = "Отброшенные фильтром значения";

        myChartParams.Panels = new PanelDesc[1] { new PanelDesc() };
        myChartParams.Panels[0].Name = "DistributionPanel";
        myChartParams.Panels[0].XAxis.Title = Columns[index].Title;
        myChartParams.Panels[0].YAxis.Title = "Количество";
      }
      else if (distMode == DistributionMode.Pair)
      {
        // Pair mode yields null. Any mode other than Single and Pair returns the parameters with
        // no series or panels set here.
        myChartParams = null;
      }

      return myChartParams;
    }
  }
}
