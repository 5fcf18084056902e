/*
 * Builds an Excel report of trades around one Insider signal. GenerateReport loads the signal's
 * date, time and security code, and builds one of three SQL queries from them. It sends the query
 * through GlobalSettings.Sdbc and passes the returned table, with the template path, to
 * RunExcel.FillDocument. Each failure along the way is logged and shown in a message box, and the
 * method then returns without a report. Shift5Days supplies the date bounds for the queries, and
 * Instance shares one lazily created object.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.Objects;
using log4net;

namespace Branelix.Pelvono.GUI.Reports
{
  /// <summary>
  /// Singleton-класс для формирования xlsx-отчётов об инсайдерских сделках по сигналам типа Insider
  /// </summary>
  public sealed class ReportInsiders
  {
    /// <summary>
    /// Имя файла шаблона для создания хслт-отчёта об инсайдерских сделках
    /// </summary>
    private readonly string _templateFile = GlobalSettings.StartupPath + "\\Templates\\InsiderReport.xlsx";

    /// <summary>
    /// Путь для формируемого отчёта об инсайдерских сделках
    /// </summary>
    private readonly string _reportPath = GlobalSettings.StartupPath + "\\Reports\\";

    #region Конструктор и реализация singleton

    /// <summary>
    /// Конструктор класса ReportInsiders
    /// </summary>
    public ReportInsiders()
    {
    }

    /// <summary>
    /// Logger named after the declaring type; it records load failures, row counts and query
    /// exceptions.
    /// </summary>
    private static readonly ILog Log =
      LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Lock object for the lazy creation of _instance, so that concurrent callers of Instance get
    /// the same object.
    /// </summary>
    private static readonly object Padlock = new object();
    private static ReportInsiders _instance;

    /// <summary>
    /// Singleton-обёртка для класса ReportInsiders
    /// </summary>
    public static ReportInsiders Instance
    {
      get
      {
        lock (Padlock)
        {
          if (_instance == null)
            _instance = new ReportInsiders();

          return _instance;
        }
      }
    }

    #endregion

    #region Публичные методы

    /// <summary>
    /// Генерация отчёта об инсайдерах
    /// </summary>
    /// <param name="signal">Сигнал Insider, по которому нужно сформировать отчёт</param>
    /// <param name="reportType">Тип отчёта: 1 – предшествия, 2 – последействия, 3 – наложение</param>
    public void GenerateReport(SignalId signal, int reportType)
    {
      // Получаем информацию о сигнале
      var sigData = new SignalData(signal.Id, signal.Type);
      // Both checks below end the same way: an error is logged and shown, and no query is sent.
      if (!sigData.Loaded)
      {
        var message = string.Format("Не удалось загрузить данные о сигнале {0} (Тип: '{1}')", signal.Id, signal.Type);
        Log.Error("GenerateReport(): " + message);
        MessageBox.Show(message, @"Ошибка при формировании отчёта об инсайдерах",
          MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      // Необходимые параметры SignalData
      var evDate = sigData.EvDateZalsazo.Trim();
      var evTime = sigData.EvTime;
      var secCode = sigData.SecCode.Trim();
      // evTime is sliced at fixed positions below, so it is expected as HH:MM:SS; a shorter string
      // makes Substring throw outside the try block.
      if (evDate.Length == 0 || String.IsNullOrEmpty(evTime) || secCode.Length == 0)
      {
        var message = string.Format("Не удалось загрузить данные о сигнале {0} (Тип: '{1}')", signal.Id, signal.Type);
        Log.Error("GenerateReport(): " + message);
        MessageBox.Show(message, @"Ошибка при формировании отчёта об инсайдерах",
          MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      // Ограничение на время событий (время вводится без знака ':', например 11:22:33 -> 112233)
      var timecode = evTime.Substring(0, 2) + evTime.Substring(3, 2) + evTime.Substring(6, 2);
      // Example: evTime 09:05:07 gives timecode 090507 and subTimecode 90507. Only one leading
      // zero is removed, and the full timecode is still used in the report file name.
      var subTimecode = timecode.StartsWith("0") ? timecode.Substring(1, 5) : timecode;
      // Single quotes in the security code are doubled so that it can sit inside the quoted SQL
      // literal; evDate and subTimecode go in unquoted, as numbers.
      var sqlSecCode = secCode.Replace("'", "''");

      // SQL-запрос
      string sql;
      switch (reportType)
      {
        case 1: // Предшествия
          sql =
            "SELECT SECCODE, TRADENO, EVDATE, TRADETIME, CLIENTID, FIRMID, BUYSELL, PRICE, QUANTITY, CPCLIENTID, CPFIRMID, "
            + "CPFIRMNAME, CPFIRMINN, INSTYPE, INN, ISSINN, PASSPORTNUMBER FROM FRC_INS_REPORT WHERE TRIM(SECCODE)='" +
            sqlSecCode + "'";
          // Shift5Days moves the date by six days and the comparison is strict, so the five days
          // before the event day are kept, plus event-day trades earlier than the signal time.
          sql += " AND ((EVDATE < " + evDate + " AND EVDATE > " + this.Shift5Days(evDate, false) + ") OR (EVDATE = " +
                 evDate + " AND TRADETIME < " + subTimecode + "))";
          break;
        case 2: // Последействия
          sql =
            "SELECT SECCODE, TRADENO, EVDATE, TRADETIME, CLIENTID, FIRMID, BUYSELL, PRICE, QUANTITY, CPCLIENTID, CPFIRMID, "
            + "CPFIRMNAME, CPFIRMINN, INSTYPE, INN, ISSINN, PASSPORTNUMBER FROM FRC_INS_REPORT WHERE TRIM(SECCODE)='" +
            sqlSecCode + "'";
          // Mirror of case 1: the five days after the event day, plus event-day trades later than
          // the signal time.
          sql += " AND ((EVDATE > " + evDate + " AND EVDATE < " + Shift5Days(evDate, true) + ") OR (EVDATE = " +
                 evDate + " AND TRADETIME > " + subTimecode + "))";
          break;
        case 3: // Наложение
          // Запрос выбирает агрессивные сделки нападавшего (BUYSELL = второй агрессор) по бумаге сигнала за 11 дней
          // (с 5 днями перед сигналом и 5 днями после включительно в обоих случаях)
          sql =
            @"SELECT ins1.SECCODE, ins1.TRADENO, ins1.EVDATE, ins1.TRADETIME, ins1.CLIENTID, ins1.FIRMID, ins1.BUYSELL, ins1.PRICE, ins1.QUANTITY, ins1.CPCLIENTID, ins1.CPFIRMID,";
          // The self-join has no DISTINCT, so an ins1 trade is returned once for every ins2 row it
          // pairs with; the event time plays no part in this case.
          sql +=
            @" ins1.CPFIRMNAME, ins1.CPFIRMINN, ins1.INSTYPE, ins1.INN, ins1.ISSINN, ins1.PASSPORTNUMBER FROM FRC_INS_REPORT ins1, FRC_INS_REPORT ins2";
          sql += " WHERE TRIM(ins1.SECCODE)='" + sqlSecCode + "' AND TRIM(ins2.SECCODE)='" + sqlSecCode +
                 "' AND ins1.EVDATE > " + Shift5Days(evDate, false);
          sql += " AND ins1.EVDATE < " + Shift5Days(evDate, true) +
                 " AND ins2.EVDATE > " + Shift5Days(evDate, false) +
                 " AND ins2.EVDATE < " + Shift5Days(evDate, true);
          // Случай, когда нападение было в одну сторону
          sql +=
            @" AND ((((ins1.BUYSELL = 'B' AND ins2.BUYSELL = 'S') OR (ins1.BUYSELL = 'S' AND ins2.BUYSELL = 'B')) AND ((ins1.INSTYPE = 'firm' AND ins2.INSTYPE = 'firm')";
          sql +=
            @" OR (ins1.INSTYPE = 'cpfirm' AND ins2.INSTYPE = 'cpfirm') OR (ins1.INSTYPE = 'client' AND ins2.INSTYPE = 'client') OR (ins1.INSTYPE = 'cpclient' AND ins2.INSTYPE = 'cpclient'))";
          sql +=
            @" AND (ins1.FIRMID = ins2.FIRMID AND ins1.CLIENTID = ins2.CLIENTID AND ins1.CPFIRMID = ins2.CPFIRMID  AND ins1.CPCLIENTID = ins2.CPCLIENTID))";
          // Случай, когда нападение было инвертированным
          sql +=
            @" OR (((ins1.BUYSELL = 'B' AND ins2.BUYSELL = 'B') OR (ins1.BUYSELL = 'S' AND ins2.BUYSELL = 'S')) AND ((ins1.INSTYPE = 'firm' AND ins2.INSTYPE = 'cpfirm')";
          sql +=
            @" OR (ins1.INSTYPE = 'cpfirm' AND ins2.INSTYPE = 'firm') OR (ins1.INSTYPE = 'client' AND ins2.INSTYPE = 'cpclient') OR (ins1.INSTYPE = 'cpclient' AND ins2.INSTYPE = 'client'))";
          // Inverted pairing: both trades are on the same side but the roles are swapped, so
          // ins1's firm and client equal ins2's counterparty firm and client, and vice versa.
          sql +=
            @" AND (ins1.FIRMID = ins2.CPFIRMID AND ins1.CLIENTID = ins2.CPCLIENTID AND ins1.CPFIRMID = ins2.FIRMID  AND ins1.CPCLIENTID = ins2.CLIENTID)))";
          break;
        // Any other reportType shows an error and returns; unlike the other failures, this one is
        // not logged.
        default:
          MessageBox.Show(@"Указан неправильный тип отчёта!", @"Ошибка при формировании отчёта об инсайдерах",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error);
          return;
      }
      // Запрос к БД
      DbResponse dbResponse;
      try
      {
        // Column names and types are parallel arrays of 17 entries and must follow the SELECT
        // column order, which is the same in all three queries.
        var insiderData = new[]
        {
          "SECCODE", "TRADENO", "EVDATE", "TRADETIME", "CLIENTID", "FIRMID", "BUYSELL", "PRICE", "QUANTITY",
          "CPCLIENTID", "CPFIRMID", "CPFIRMNAME", "CPFIRMINN", "INSTYPE", "INN", "ISSINN", "PASSPORTNUMBER"
        };
        var insiderTypes = new[]
        {
          typeof(string), typeof(long), typeof(int), typeof(int), typeof(string), typeof(string), typeof(string),
          typeof(double), typeof(long), typeof(string), typeof(string), typeof(string), typeof(string),
          typeof(string), typeof(string), typeof(string), typeof(string)
        };
        // Any exception from the request or from reading the table is caught below, logged and
        // shown, and it ends the method.
        dbResponse = GlobalSettings.Sdbc.SendRequest(
          new XmlRequest(
            new[]
            {
              new SqlBranch(sql, insiderData, insiderTypes)
            }, GlobalSettings.UniversalFormId, false));
        Log.Info("Получены данные для отчёта по сделкам инсайдеров. Считано записей: " + dbResponse.Table.Rows.Count);
        // An empty result is treated as an error, so no empty report file is produced.
        if (dbResponse.Table.Rows.Count < 1)
        {
          Log.Error("Нет данных для отчёта по сделкам инсайдеров.");
          MessageBox.Show(@"Нет данных для отчёта по сделкам инсайдеров.", @"Ошибка при формировании отчёта об инсайдерах",
            MessageBoxButtons.OK, MessageBoxIcon.Error);
          return;
        }
      }
      catch (Exception exc)
      {
        Log.Error("Ошибка при получении данных для отчёта по сделкам инсайдеров.", exc);
        MessageBox.Show(@"Ошибка при получении данных для отчёта по сделкам инсайдеров.", @"Ошибка при формировании отчёта об инсайдерах",
          MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      // Формирование отчёта с помощью Excel
      RunExcel.FillDocument(_templateFile, _reportPath + "InsiderReport" + reportType + "_" + secCode + "_" + evDate + "_" + timecode + ".xlsx", dbResponse.Table);
    }

    #endregion

    #region Вспомогательные методы

    /// <summary>
    /// Получить дату, смещённую на 5 дней от даты События
    /// </summary>
    /// <param name="evdate">Строковое представление даты События</param>
    /// <param name="isPlus">flag: true - к дате +5 дней, false - к дате -5 дней</param>
    /// <returns></returns>
    private string Shift5Days(string evdate, bool isPlus)
    {
      // evdate must start with yyyyMMdd digits; Convert.ToInt32 throws on non-digit text and the
      // DateTime constructor throws on an invalid day, and neither is caught here.
      var date = new DateTime(Convert.ToInt32(evdate.Substring(0, 4), 10),
        Convert.ToInt32(evdate.Substring(4, 2), 10), Convert.ToInt32(evdate.Substring(6, 2), 10));
      // Six days rather than five, because callers compare with strict < and >: the bound itself
      // is excluded, which leaves five days between it and the event day.
      var date5 = date.AddDays(isPlus ? 6 : -6);
      // A zero-padded month and day give the same yyyyMMdd form as the input, so the result
      // compares numerically with EVDATE.
      return string.Format("{0}{1:00}{2:00}", date5.Year, date5.Month, date5.Day);
    }

    #endregion
  }
}
