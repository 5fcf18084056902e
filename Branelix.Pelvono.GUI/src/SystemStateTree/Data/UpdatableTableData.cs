/*
 * Refreshes the table from the database on each UpdateData call. It uses a single request built
 * once in SetParams, with the user id substituted into the SQL. Each update replaces every row in
 * MData, then rewrites the date columns and the participation column, both found by the prefixes
 * TableData sets. After that it passes control to the base update. Any exception is logged and
 * reported as false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using log4net;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Tools.Components.TableControl;
using Branelix.Auxiliary;

namespace Branelix.Pelvono.GUI.SystemStateTree.Data
{
  /// <summary>
  /// Данные обновляемой таблицы.
  /// </summary>
  public class UpdatableTableData : TableData
  {
    private static readonly ILog Log =
      LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private XmlRequest _request;
    private static int _id = 0;
    
    /// <summary>
    /// Показывает обновляемы ли данные.
    /// </summary>
    public override bool IsUpdatable
    {
      get { return true; }
    }

    /// <summary>
    /// Метод, который реализует обновление.
    /// </summary>
    public override bool UpdateData()
    {
      Log.Debug(string.Format("объект {0} с ID= {1} обновляет таблицу: {2}", this.GetType().Name, _id, this.MData.TableName));
      
      try
      {
        // _request is built in SetParams, so SetParams must be called before the first update.
        DbResponse response = GlobalSettings.Sdbc.SendRequest(_request, this);  //для обновления данных - все запросы        
        if (response == null)
          throw new Exception("Запрос '" + _request.Sql[0].Sql + "' вернул null...");
        DataTable Table = response.Table;

        // Old rows are dropped first, so each update is a full reload rather than an append.
        MData.Clear();
                
        MData.BeginLoadData();

        int cLen = Table.Columns.Count;
        int rLen = Table.Rows.Count;

        List<int> isDate = new List<int>();
        List<int> isState = new List<int>();
        // The loop runs over the response's column count, so MData needs at least that many
        // columns. For example, 5 returned columns against 4 defined ones throws, and the update
        // returns false.
        for (int i = 0; i < cLen; i++)
        {
          if (MData.Columns[i].Prefix == "isdate")
            isDate.Add(i);
          if (MData.Columns[i].Prefix == "isstate")
            isState.Add(i);
        }

        for (int i = 0; i < rLen; i++)
        {
          // Values are added by position, so the response columns must come in the same order as
          // the columns built in SetParams.
          MData.Rows.Add(Table.Rows[i].ItemArray);
          foreach (int liDate in isDate)
          {
            if (Table.Rows[i][liDate] != DBNull.Value)
            {
              // Null values stay as they are. A conversion that returns null keeps the original
              // text.
              var cvrt = DateConverter.ZalsazoDateTimeToString(Table.Rows[i][liDate].ToString());
              if (cvrt != null)
                MData.Rows[i][liDate] = cvrt;
            }
          }
          foreach (int liState in isState)
          {
            try
            {
              // UserID 0, 1 and 2 map to fixed labels, and any id above 2 maps to empty text. A
              // negative id leaves the value unchanged. A missing or non-int UserID is caught and
              // also gives empty text.
              if ((int)MData.Rows[i]["UserID"] == 0)
                MData.Rows[i][liState] = @"ОМ";
              else if  ((int)MData.Rows[i]["UserID"] == 1)
                MData.Rows[i][liState] = @"Будущий ОМ";
              else if ((int)MData.Rows[i]["UserID"] == 2)
                MData.Rows[i][liState] = @"ОМ, будущий ОМ";
              else if ((int)MData.Rows[i]["UserID"] > 2)
                MData.Rows[i][liState] = @"";
            }
            catch(Exception)
            {
              MData.Rows[i][liState] = @"";
            }
          }
        }
        MData.EndLoadData();

      }
      catch (Exception ex)
      {
        Log.Error(ex);
        return false;        
      }
      return base.UpdateData();
    }

    /// <summary>
    /// Тоже соберает таблицу данных, но вызываться будет из конструктора класса.
    /// </summary>
    /// <param name="Params">Параметры данных</param>
    public override void SetParams(BaseParams Params)
    {
      base.SetParams(Params);

      // The cast assumes TableParams. Every [UserID] in the SQL becomes the current user id, e.g.
      // "WHERE u = [UserID]" becomes "WHERE u = 7" for user 7.
      string sqlStr = ((TableParams)MBaseParams).SqlAll;
      sqlStr = sqlStr.Replace("[UserID]", String.Format("{0}", GlobalSettings.UserId));
      SqlBranch sqb = new SqlBranch(sqlStr, ((TableParams)MBaseParams).ColumnSysNames, ((TableParams)MBaseParams).ColumnTypes);
      // The request is built once. A later change to GlobalSettings.UserId does not reach it until
      // SetParams runs again.
      _request = new XmlRequest(new SqlBranch[] { sqb }, ((TableParams)MBaseParams).FormId, String.Format("{0}", GlobalSettings.UserId));
  }
  }
}
