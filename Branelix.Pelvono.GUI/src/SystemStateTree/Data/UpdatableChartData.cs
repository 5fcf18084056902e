using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using log4net;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.SystemStateTree.Data
{
  /// <summary>
  /// Данные обновляемого графика.
  /// </summary>
  public class UpdatableChartData : ChartData
  {
    private static readonly ILog Log =
      LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// _request keeps the original SQL; _newReq is rebuilt from it on every update so the filter is
    /// never applied twice.
    /// </summary>
    private XmlRequest _request;
    private XmlRequest _newReq; //для оптимизации запрос разбиваем из первой совокупности запросов, продлевая первоначальные

    /// <summary>
    /// Показывает обновляемы ли данные.
    /// </summary>
    public override bool IsUpdatable
    {
      get { return true; }
    }

    /// <summary>
    /// Highest usermonitorcharts_id already loaded per table index; -1 means load everything.
    /// </summary>
    Dictionary<int, int> _lastRows;  //последние строки для каждой таблицы

    /// <summary>
    /// Тоже соберает таблицу данных, но вызываться будет из конструктора класса.
    /// </summary>
    /// <param name="Params">Параметры данных</param>
    public override void SetParams(BaseParams Params)
    {
      base.SetParams(Params);

      _lastRows = new Dictionary<int, int>();

      SqlBranch[] sqbArr = new SqlBranch[MChartParams.Tables.Length];
      SqlBranch[] sqbArrTemp = new SqlBranch[MChartParams.Tables.Length];
      for (int i = 0; i < MChartParams.Tables.Length; i++)
      {
        _lastRows[i] = -1;
        //задача разбить запрос на два блока
        string sqlStr = MChartParams.Tables[i].SqlAll;
        sqlStr = sqlStr.Replace("[UserID]", String.Format("{0}", GlobalSettings.UserId));
        // Adds the id column to the select list so each row returns its id as the last column; SQL
        // without this exact FROM text gets no id column and is read whole on every update.
        bool hasId = sqlStr.Contains("FROM FRC_USERMONITORCHARTS");
        sqlStr = sqlStr.Replace("FROM FRC_USERMONITORCHARTS", ", usermonitorcharts_id FROM FRC_USERMONITORCHARTS ");        
        List<string> csn = new List<string>(MChartParams.Tables[i].ColumnSysNames.Length + 1);
        foreach (string s in MChartParams.Tables[i].ColumnSysNames) csn.Add(s);
        if (hasId) csn.Add(@"usermonitorcharts_id");
        List<Type> tp = new List<Type>(MChartParams.Tables[i].ColumnTypes.Length + 1);
        foreach (Type s in MChartParams.Tables[i].ColumnTypes) tp.Add(s);
        if (hasId) tp.Add(typeof(string));
        if (i > 0)
        {
          // Tables after the first get distinct object ids "ObjData1", "ObjData2" and so on so
          // that several tables in one request do not collide.
          sqbArr[i] = new SqlBranch(sqlStr, csn.ToArray(), tp.ToArray(), "ObjData" + i.ToString());  //хитрость, разные id объекта на случай нескольких обновляемых таблиц в графике
          sqbArrTemp[i] = new SqlBranch(sqlStr, csn.ToArray(), tp.ToArray(), "ObjData" + i.ToString());  //хитрость, разные id объекта на разные временные обекты
        }
        else
        {
          sqbArr[i] = new SqlBranch(sqlStr, csn.ToArray(), tp.ToArray());
          sqbArrTemp[i] = new SqlBranch(sqlStr, csn.ToArray(), tp.ToArray());
        }
      }
      _request = new XmlRequest(sqbArr, MChartParams.FormId, String.Format("{0}", GlobalSettings.UserId));
      _newReq = new XmlRequest(sqbArrTemp, MChartParams.FormId, String.Format("{0}", GlobalSettings.UserId));
    }

    public override bool UpdateData()
    {
      // An emptied table restarts from -1 so that all rows are read again.
      for (int i = 0; i < MChartParams.Tables.Length; i++) if (MData[i].Rows.Count == 0) _lastRows[i] = -1; //если в таблице нет записей - номер строки тоже сбрасываем

      for (int i = 0; i < _request.Sql.Length; i++)
      {
        //перегружаем
        _newReq.Sql[i].SetSql(_request.Sql[i].Sql);
        // SqlAll must contain a {0} placeholder; it becomes e.g. " usermonitorcharts_id > 57 ", so
        // only rows newer than the last seen are fetched.
        _newReq.Sql[i].SetSql(String.Format(_newReq.Sql[i].Sql, " usermonitorcharts_id > " + _lastRows[i] + " "));
      }

      DbResponse response;
      try
      {
        response = ZalsazoDbConnector.GetInstance().SendRequest(_newReq, this);  //для обновления данных - новые запросы
      }
      catch (Exception e)
      {
        Log.Error(e);
        return false;
      }

      if (response == null)
      {
        return false;
      }
      else
      {
        try
        {
          for (int i = 0; i < MChartParams.Tables.Length; i++)
          {
            DataTable tbl = response.GetTable(i);
            bool hasId = tbl.Columns.Count > MData[i].Columns.Count;
            if (!hasId) MData[i].Clear();

            MData[i].BeginLoadData();
            for (int j = 0; j < tbl.Rows.Count; j++)
            {
              DataRow dr = MData[i].NewRow();
              MData[i].Rows.Add(dr);
              // When the SQL reads FRC_USERMONITORCHARTS, the last column is the service id and is
              // not copied; decimals are narrowed to Int32 and overflow raises an exception.
              for (int k = 0; k < MData[i].Columns.Count; k++) //без последнего служебного
              {
                if (tbl.Columns[k].DataType == typeof(Decimal))
                {
                  dr[k] = Decimal.ToInt32((Decimal) tbl.Rows[j].ItemArray[k]);
                }
                else
                {
                  dr[k] = tbl.Rows[j].ItemArray[k];
                }
              }
              // Tracks the largest id seen, so rows may arrive in any order.
              if (hasId && Int32.Parse(tbl.Rows[j].ItemArray[tbl.Columns.Count - 1].ToString()) > _lastRows[i])
                _lastRows[i] = Int32.Parse(tbl.Rows[j].ItemArray[tbl.Columns.Count - 1].ToString());
            }
            MData[i].EndLoadData();
          }          
        }
        catch
        {
          return false;
        }

        return base.UpdateData();
      }
    }

    /// <summary>
    /// Конструктор по умолчанию.
    /// </summary>
    public UpdatableChartData() {}
  }
}
