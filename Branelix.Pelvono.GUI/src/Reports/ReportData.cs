using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.Objects;
using log4net;

namespace Branelix.Pelvono.GUI.Reports
{
  /// <summary>
  /// Структура для задания данных об одной безопасности
  /// </summary>
  internal struct ReportData
  {
    /// <summary>
    /// Groups the template, target file, generating delegate and table layout for one reporting
    /// criterion, together with its collected rows.
    /// </summary>
    public string CritNumber; // Номер критерия отчётности

    public string TmplFilename; // Имя файла шаблона

    public string RepFilename; // Имя файла отчёта

    public PrepareData GenRep; // Метод создания отчёта

    /// <summary>
    /// Rows count from 1, matching Excel row numbering.
    /// </summary>
    public int StartLine; // Строка, с которой будет вставлена таблица (нумерация с 1)

    public int Width; // Ширина вставляемой в отчёт таблицы

    public List<DataRow> Drlist; // Информация по безопасности (строки таблицы результатов запроса)

    /// <summary>
    /// Создание объекта с данными об одной безопасности
    /// </summary>
    /// <param name="num">Номер критерия отчётности</param>
    /// <param name="tmplfn">Имя файла шаблона</param>
    /// <param name="repfn">Имя файла отчёта</param>
    /// <param name="parfunc">Метод создания отчёта</param>
    /// <param name="sline">Строка, с которой будет вставлена таблица (нумерация с 1)</param>
    /// <param name="rwidth">Ширина вставляемой в отчёт таблицы</param>
    public ReportData(string num, string tmplfn, string repfn, PrepareData parfunc, int sline, int rwidth)
    {
      CritNumber = num;
      TmplFilename = tmplfn;
      RepFilename = repfn;
      GenRep = parfunc;
      StartLine = sline;
      Width = rwidth;
      // Starts with an empty list, so rows can be added without a null check.
      Drlist = new List<DataRow>();
    }
  }
}
