using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using log4net;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.Reports
{
  /// <summary>
  /// Вспомогательный класс для формирования отчетов.
  /// </summary>
  /// <remarks>Singleton.</remarks>
  public sealed class ReportAssist
  {
    private static ReportAssist _instance;
    private static readonly object Padlock = new object();

    /// <summary>
    /// Инициализирует состояние в случае попытки создания второго экземпляра.
    /// </summary>
    private ReportAssist()
    {
      _allReports = new SortedDictionary<string, ReportInfo>();
      // The folders are fixed under the startup path and are read once, when the singleton is
      // created.
      _templatesDir = GlobalSettings.StartupPath + "\\Templates";
      _reportsDir = GlobalSettings.StartupPath + "\\Reports";
                         
      LoadReports(_templatesDir);
    }

    /// <summary>
    /// Возвращает или задает получить/создать текущий экземпляр класса ReportAssist
    /// </summary>
    /// <remarks>
    /// Note: could also use lazy instantiation here... Don't use double-check.
    /// </remarks>
    public static ReportAssist Instance
    {
      get
      {
        //Make thread safe...
        lock (Padlock)
        {
          //Do lazy instantiation
          if (_instance == null)
            _instance = new ReportAssist();
          return _instance;
        }
      }
    }

    /// <summary>
    /// Возвращает список имен шаблонов отчетов определенного типа.
    /// </summary>
    /// <param name="repType">Тип запрашиваемых отчетов.</param>
    /// <returns>Список имен шаблонов.</returns>
    public IList<string> GetTemplatesNames(ReportKind repType)
    {
      List<string> allTypes = new List<string>();
      foreach (ReportInfo ri in _allReports.Values)
        if (ri.ReportType == repType)
          allTypes.Add(ri.ReportName);
      allTypes.Sort();
      return allTypes;
    }
    
    private IDictionary<string, ReportInfo> _allReports; 
    private string _templatesDir;
    private string _reportsDir;

    private void LoadReports(string path)
    {
      DirectoryInfo di = new DirectoryInfo(path);
      // Each "nst*.dot" template must have a matching ".cfg" file. A template name repeated in the
      // dictionary throws, which aborts construction.
      foreach (FileInfo fi in di.GetFiles("nst*.dot"))
      {
        ReportInfo ri = new ReportInfo(fi.Name);
        ri.LoadReportCfg(fi.FullName + ".cfg");
        _allReports.Add(ri.ReportName, ri);
      }
    }

    /// <summary>
    /// Вычисляет объедиение списков параметров отчетов.
    /// </summary>
    /// <param name="list">Список имен отчетов.</param>
    /// <returns>Объединенный список параметров отчетов.</returns>
    public IList<string> AllReportParamNames(params string[] list)
    {
      IDictionary<string, bool> dist = new Dictionary<string, bool>();
      IList<string> distList = new List<string>();

      // Report names that are not known are skipped. The first occurrence order is kept and
      // duplicates are removed.
      foreach (string repName in list)
      {
        ReportInfo ri;
        if (!_allReports.TryGetValue(repName, out ri))
          continue;

        foreach (string paramName in ri.ParamNameList)
        {
          bool val;
          if (!dist.TryGetValue(paramName, out val))
          {
            dist.Add(paramName, true);
            distList.Add(paramName);
          }
        }
      }
      return distList;
    }

    /// <summary>
    /// Вычисляет список полей всех шаблонов с исключением полей, значения которых извлекаются
    /// из БД.
    /// </summary>
    /// <param name="list">Список имен шаблонов.</param>
    /// <returns>Список полей всех шаблонов с исключением полей, значения которых извлекаются
    /// из БД.</returns>
    public IList<string> NonDbParamNames(params string[] list)
    {
      IList<string> res = AllReportParamNames(list);
      // Fields filled from the signal row are dropped, leaving only those the user fills in.
      foreach (string fld in SignalDdData.SignalFields)
        res.Remove(fld);
      return res;
    }

    /// <summary>
    /// Проверяет, что значение пусто (состоит из самих пробелов).
    /// </summary>
    public static bool IsValueEmpty(string value)
    {
      // A null value throws here.
      return value.Trim() == "";
    }

    /// <summary>
    /// Извлекает в виде словаря не пустые значения параметров отчета из таблицы данных.
    /// </summary>
    /// <remarks>Ожидается, что таблица содержит два столбца. Первый - наименование параметра, второй -
    /// его значение. Пустые значения отбрасываются.</remarks>
    /// <param name="dt">Таблица данных.</param>
    public IDictionary<string, string> NotEmptyValues(DataTable dt)
    {
      IDictionary<string, string> dist = new Dictionary<string, string>();
      foreach (DataRow dr in dt.Rows)
      {
        string val = dr[1].ToString();
        if (!IsValueEmpty(val))
          dist[dr[0].ToString()] = val;
      }
      return dist;
    }

    /// <summary>
    /// Фильтрует таблицу данных, содержащую наименования и значения параметров отчета,
    /// добавляя к ней ненайденные параметры в пустом виде; не затребованные непустые
    /// параметры добавляются в конец.
    /// </summary>
    public void CheckDataTable(DataTable dt, params string[] list)
    {
      IDictionary<string, string> nonEmptyValues = NotEmptyValues(dt);
      // Rebuilds the table: the requested parameters come first in order, blank where no value was
      // entered, followed by any leftover non-empty entries.
      dt.Rows.Clear();
      foreach (string paramName in NonDbParamNames(list))
      {
        string val;
        if (nonEmptyValues.TryGetValue(paramName, out val))
        {
          // строка с этим именем не пустая - оставляем как есть
          dt.Rows.Add(new object[] {paramName, val});
          nonEmptyValues.Remove(paramName);
        }
        else
          // строка не найдена - добавляем пустую
          dt.Rows.Add(new object[] {paramName, ""});
      }
      // оставшиеся в nonEmptyValues элементы - не подошедшие строки, добавляем их в конец
      foreach (KeyValuePair<string, string> pair in nonEmptyValues)
        dt.Rows.Add(new object[] {pair.Key, pair.Value});
    }

    private string Between
    {
      get
      {
        return "=";
      }
    }

    private string End
    {
      get
      {
        // Literal backslash-n, the two-character escape, not a newline; EndFinal is the real
        // newline used when reading stored values.
        return "\\n";
      }
    }

    private string EndFinal
    {
      get
      {
        return "\n";
      }
    }

    private string BetweenRaw
    {
      get
      {
        return Between + "\"+";
      }
    }

    private string EndRaw
    {
      get
      {
        return "+\"" + End;
      }
    }

    /// <summary>
    /// Преобразует отдельные строки, составленные из полей параметров и их значений
    /// в строку, пригодную для размещения в БД.
    /// </summary>
    public string KeyValueToRawText(string key, string value, bool first)
    {
      // Produces text such as "a="+x+"\n"+"b="+y... ; empty rows are dropped and an empty table
      // gives "".
      string firstPart = first ? "\"" : EndRaw;

      return firstPart + key + BetweenRaw + value;
    }

    /// <summary>
    /// Преобразует таблицу данных, содержащую наименования и значения полей отчета
    /// в строку, пригодную для размещения в БД.
    /// </summary>
    /// <param name="dt">Таблица данных.</param>
    /// <returns>Строка, пригодная для размещения в БД.</returns>
    public string ParseParamToRawText(DataTable dt)
    {
      string res = "";
      bool first = true;
      foreach (DataRow dr in dt.Rows)
      {
        string val = dr[1].ToString();
        if (!IsValueEmpty(val))
        {
          res += KeyValueToRawText(dr[0].ToString(), val, first);
          if (first)
            first = false;
        }
      }

      if (res == "")
        res = "\"\"";
      return res;
    }

    /// <summary>
    /// Преобразует строку из БД в таблицу данных пар (поле, значение).
    /// </summary>
    /// <param name="dt">Таблица данных.</param>
    /// <param name="rawText">Строка, хранимая в БД.</param>
    public void ParseRawTextToParam(DataTable dt, string rawText)
    {
      dt.Rows.Clear();
      // Splitting on EndRaw reverses KeyValueToRawText; the first key keeps its leading quote,
      // which is trimmed below. Fragments without BetweenRaw are dropped.
      string[] parts = rawText.Split(new string[] { EndRaw }, StringSplitOptions.RemoveEmptyEntries);
      foreach (string part in parts)
      {
        string[] keyValue = part.Split(new string[] { BetweenRaw }, 2, StringSplitOptions.None);
        if (keyValue.GetLength(0) == 2)
          dt.Rows.Add(new object[] { keyValue[0].TrimStart(new char[] { '"' }), keyValue[1] });
      }
    }

    /// <summary>
    /// Column names differ in case; this relies on DataRow lookup ignoring case. An unknown kind
    /// returns "", which matches no template.
    /// </summary>
    public static string GetTemplateFileName(DataRow dr, ReportKind repType)
    {
      switch (repType)
      {
        case ReportKind.RepNotify:
          return (string)dr["RepNotify"];
        case ReportKind.RepRequest:
          return (string)dr["repRequest"];
        case ReportKind.RepReport:
          return (string)dr["repReport"];
        default:
          return "";
      }
    }

    /// <summary>
    /// Возвращает список параметров определеннго отчета в виде, готовом для подстановки в
    /// визуальный вид отчета.
    /// </summary>
    /// <remarks>Параметры возвратного списка в неотформатированном виде содержат null.</remarks>
    /// <param name="dr">Запись с данными сигнала из таблицы данных.</param>
    /// <param name="repType">Тип отчета.</param>
    /// <returns></returns>
    public IList GetReportDataEx(DataRow dr, ReportKind repType)
    {
      string templateName = GetTemplateFileName(dr, repType);
      ReportInfo ri;
      if (!_allReports.TryGetValue(templateName, out ri))
        return null;

      IDictionary<string, string> allVal = GetValuesFromSignalDataRow(dr);
      return ri.FilterAndConvertEx(allVal);
    }

    private bool GetReportData(DataRow dr, ReportKind repType, out string templateName, out string reportFileName,
      out string[] fields, out string[] values)
    {
      fields = null;
      values = null;
      string curTemplateName = GetTemplateFileName(dr, repType);
      // The output paths are built before the template check; when the template is unknown the
      // method returns false and fields stays null.
      templateName = _templatesDir + "\\" + curTemplateName;
      string reportSuffix;
      switch (repType)
      {
        case ReportKind.RepRequest:
          reportSuffix = "req";
          break;
        case ReportKind.RepNotify:
          reportSuffix = "not";
          break;
        case ReportKind.RepReport:
          reportSuffix = "rep";
          break;
        default:
          reportSuffix = "";
          break;
      }

      // The file name is built from the signal keys, e.g.
      // Reports\date_time_firm_sec_crit_id_req.doc; characters in the values that are invalid in
      // paths are not removed.
      reportFileName = _reportsDir + "\\" + dr["EvDate"] + "_" + dr["EvTime"] + "_" + dr["FirmCode"].ToString().Trim() + "_" +
                       dr["SecCode"].ToString().Trim() + "_" + dr["CritName"] + "_" + dr["Signal_ID"] + "_" + reportSuffix + ".doc";
      ReportInfo ri;
      if (!_allReports.TryGetValue(curTemplateName, out ri))
        return false;

      IDictionary<string, string> allVal = GetValuesFromSignalDataRow(dr);
      ri.FilterAndConvert(allVal, out fields, out values);
      return true;
    }

    private IDictionary<string, string> GetValuesFromSignalDataRow(DataRow signal)
    {
      IDictionary<string, string> dist = new Dictionary<string, string>();
      // фиксированные значения
      foreach (string fld in SignalDdData.SignalFields)
        dist[fld] = (string) signal[fld];

      // прочитаем параметры отчета
      string reportParams = (string) signal["ReportParams"];
      // Stored parameters are lines of key=value split at the first "="; a line without "=" throws
      // IndexOutOfRange.
      foreach (string part in reportParams.Split(new string[] { EndFinal }, StringSplitOptions.RemoveEmptyEntries))
      {
        string[] keyValue = part.Split(new string[] {Between}, 2, StringSplitOptions.None);
        dist[keyValue[0]] = keyValue[1];
      }
      return dist;
    }

    /// <summary>
    /// Формирует и выводит на экран отчет с характсристиками сигнала "signal".
    /// </summary>   
    public bool ShowReport(SignalId signal, ReportKind repType)
    {
      DataTable dt = SignalDdData.GetSignalData(new SignalId[] {signal});

      if (dt.Rows.Count < 1)
        return false;

      string templateName;
      string reportFileName;
      string[] fields;
      string[] values;

      if (!GetReportData(dt.Rows[0], repType, out templateName, out reportFileName, out fields, out values))
        return false;
      RunWord.CreateDoc(templateName, fields, values);
      return true;

    }


    /// <summary>
    /// Сохраняет отчеты по всем сигналам из списка "signalList" в папке "reports".
    /// </summary>  
    public bool SaveReports(IList<SignalId> signalList, ReportKind repType)
    {
      SignalId[] keys = new SignalId[signalList.Count];
      signalList.CopyTo(keys, 0);
      DataTable dt = SignalDdData.GetSignalData(keys);
      if (dt.Rows.Count < 1)
        return false;

      List<WordTask> allTasks = new List<WordTask>(dt.Rows.Count);
      for (int i = 0; i < dt.Rows.Count; i++)
      {
        string templateName;
        string reportFileName;
        string[] fields;
        string[] values;
        // Signals whose template is unknown are silently skipped; the method still returns true.
        if (GetReportData(dt.Rows[i], repType, out templateName, out reportFileName, out fields, out values))
        {
          WordTask wt = new WordTask(templateName, reportFileName, fields, values);
          allTasks.Add(wt);
        }
      }
      RunWord.ProcessingDocs(allTasks);
      return true;
    }
  }
}
