using System.Collections;
using System.Collections.Generic;
using System.IO;
using log4net;
using System.Text;
using System.Reflection;
using System;

namespace Branelix.Pelvono.GUI.Reports
{
  /// <summary>
  /// Отображает характеристики отчета.
  /// </summary>
  internal sealed class ReportInfo
  {
    private static readonly ILog Log =
      LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private string _reportName;

    private ReportKind _reportType;

    private List<ReportParam> _paramList;

    /// <summary>
    /// Создает новый отчет с заданным именем.
    /// </summary>
    /// <param name="repName"></param>
    public ReportInfo(string repName)
    {
      _reportName = repName;
      // The type comes from the file name prefix, compared in lower case; other names keep the
      // default ReportKind value.
      if (repName.ToLower().StartsWith("nstnot"))
        _reportType = ReportKind.RepNotify;
      else if (repName.ToLower().StartsWith("nstreq"))
        _reportType = ReportKind.RepRequest;
      else if (repName.ToLower().StartsWith("nstrep"))
        _reportType = ReportKind.RepReport;
      _paramList = new List<ReportParam>();
    }

    /// <summary>
    /// Загружает параметры отчета из заданного фацла в определенном фиксированном формате.
    /// </summary>
    public void LoadReportCfg(string path)
    {
      try
      {
        // Configuration files are read as Windows-1251. Read errors are only logged, so the report
        // loads with fewer or no parameters.
        string[] lines = File.ReadAllLines(path, Encoding.GetEncoding(1251));

        ReportParam currParam = null;
        for (int curr = 0; curr < lines.GetLength(0); curr++)
        {
          string line = lines[curr].Trim();
          if (line == "")
            continue;
          if (line.StartsWith(@"////"))
            continue;
          // A line without the "№" prefix starts a new parameter; a "№" line adds a
          // raw-to-formatted mapping for the current parameter.
          if (!line.StartsWith(@"№"))
          {
            // Новый параметр
            currParam = new ReportParam(line);
            _paramList.Add(currParam);
          }
          else if (currParam != null)
          {
            // Новое значение для текущего параметра
            string[] parts = line.Split(new char[] { ' ', '\t' }, 2);
            // The first whitespace-delimited token is the raw key, and the trimmed rest is the
            // formatted value.
            string val = line.Substring(parts[0].Length).Trim();
            currParam.AddValue(parts[0], val);
          }
          else
          {
            Log.ErrorFormat("Wrong report config file format \"{0}\". Файл не может начинаться с описания подставного поля ({1})", path, line);
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e);
      }
    }

    /// <summary>
    /// Имя отчета.
    /// </summary>
    public string ReportName
    {
      get { return _reportName; }
    }

    /// <summary>
    /// Тип отчета.
    /// </summary>
    public ReportKind ReportType
    {
      get { return _reportType; }
    }

    /// <summary>
    /// Список всех параметров отчета.
    /// </summary>
    public IList<string> ParamNameList
    {
      get
      {
        IList<string> names = new List<string>();
        foreach (ReportParam rp in _paramList)
          names.Add(rp.ParamName);
        return names;
      }
    }
    
    private static string DocFieldName(string fieldName)
    {
      // Template placeholder form, e.g. "Firm" becomes "$Firm$".
      return "$" + fieldName + "$";
    }

    /// <summary>
    /// Фильтрует и конвертирует параметры отчета в виде, пригодном для формирования отчета Word.
    /// </summary>
    /// <param name="allVal">Значения для параметров отчета</param>
    /// <param name="fields">[выходной параметр] Наименования параметров отчета.</param>
    /// <param name="values">[выходной параметр] Значения параметров отчета.</param>
    /// <returns></returns>
    public int FilterAndConvert(IDictionary<string, string> allVal,
                                out string[] fields, out string[] values)
    {
      IList<string> outFieldList = new List<string>();
      IList<string> outValList = new List<string>();
      // Only parameters present in allVal are output, in configuration order; a field may appear
      // several times because of the splitting.
      foreach (ReportParam rp in _paramList)
      {
        string val;
        if (allVal.TryGetValue(rp.ParamName, out val))
        {
          string docFieldName = DocFieldName(rp.ParamName);
          val = rp.ConvertValue(val);
          // A value longer than 254 characters is split into chunks. Each chunk except the last
          // ends with the placeholder, so the next substitution of the same field continues the
          // text.
          while (val.Length > 254)
          {
            // поля в отчетах word короче 255 символов. Подбираем столько символов
            // в подставляемый текст, чтобы имя подставляемого поля заканчивало его
            // остаток подставим потом.
            int len = 254 - docFieldName.Length;
            string part = val.Substring(0, len) + docFieldName;
            outFieldList.Add(docFieldName);
            outValList.Add(part);
            val = val.Substring(len);
          }
          outFieldList.Add(docFieldName);
          outValList.Add(val);
        }
      }
      if (outFieldList.Count > 0)
      {
        fields = new string[outFieldList.Count];
        outFieldList.CopyTo(fields, 0);

        values = new string[outFieldList.Count];
        outValList.CopyTo(values, 0);
      }
      else
      {
        fields = new string[0];
        values = new string[0];
      }
      return outFieldList.Count;
    }

    /// <summary>
    /// Фильтрует и конвертирует параметры отчета в виде, пригодном для формирования отчета Excel.
    /// </summary>
    /// <param name="allVal">Значения параметров отчета.</param>
    /// <returns></returns>
    public IList FilterAndConvertEx(IDictionary<string, string> allVal)
    {
      ArrayList distList = new ArrayList(_paramList.Count);
      foreach (ReportParam rp in _paramList)
      {
        string val;
        ReportField rf;
        if (allVal.TryGetValue(rp.ParamName, out val))
          rf = new ReportField(rp.ParamName, val, rp.ConvertValue(val));
        else
          rf = new ReportField(rp.ParamName, null, null);
        distList.Add(rf);
      }
      return distList;
    }
  }
}
