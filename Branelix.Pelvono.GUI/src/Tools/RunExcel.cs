/*
 * Fills an Excel workbook from application data by driving Excel through late-bound automation
 * calls made with reflection. Each public method follows the same sequence: find Excel's type,
 * start a hidden non-interactive instance, add a workbook based on a template, write values cell
 * by cell into its active sheet, save it under the report name, then release every automation
 * reference from cell up to application. FillDocument lays out trade rows from a DataTable in ten
 * fixed columns and leaves Excel open and visible. FillReportFile writes arbitrary string rows
 * from a given line, quits Excel and returns whether it succeeded. Failures are logged and shown
 * to the user in a message box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using log4net;

namespace Branelix.Pelvono.GUI.Tools
{
	class RunExcel
  {
    /// <summary>
    /// Объект лога
    /// </summary>
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Passed as the shift argument to Insert in FillReportFile, so the rows already at and below
    /// the insertion point move down.
    /// </summary>
    private const int xlDown = -4121;

    /// <summary>
    /// The type of the automation server registered under progId, or null when there is none.
    /// Mono activates no COM class and throws instead; there the managed class registered under
    /// progId in the program's folder serves, as Interaction.CreateObject finds it.
    /// </summary>
    internal static Type GetTypeFromProgID(string progId)
    {
      try
      {
        return Type.GetTypeFromProgID(progId);
      }
      catch (NotImplementedException)
      {
        try
        {
          return Microsoft.VisualBasic.Interaction.CreateObject(progId).GetType();
        }
        catch (Exception)
        {
          // Any failure of the fallback yields null as well, which both fill methods treat as
          // Excel not being installed. On the fallback path, CreateObject builds an instance only
          // to read its type, and that instance is then dropped.
          return null;
        }
      }
    }

    /// <summary>
    /// Releases a COM object's reference; a managed server holds none.
    /// </summary>
    internal static void ReleaseComObject(object o)
    {
      // Only runtime-callable wrappers are released. Callers null their variable right after the
      // call so that no reference is released twice.
      if (Marshal.IsComObject(o))
        Marshal.ReleaseComObject(o);
    }

    public static void FillDocument(string docTemplate, string docReport, DataTable dt)
    {
      //open Excel application
      Type exType = GetTypeFromProgID("Excel.Application");
      if (exType == null)
      {
        Log.Error("FillDocument(): Приложение Microsoft Excel не установлено !");
        MessageBox.Show("Приложение Microsoft Excel не установлено !",
          "Ошибка при запуске Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      bool bRes = true;
      // Passed for each optional SaveAs argument the code does not set, so Excel uses its default
      // for that argument.
      object RepeatAll = Missing.Value;
      object exEx = null;       // Excel client
      object exWBs = null;      // workbooks container 
      object exWB = null;       // workbook
      object exWS = null;       // worksheet
      object exCells = null;    // cells
      object exCell = null;    // cell
      // создали объект
      try
      {
        exEx = Activator.CreateInstance(exType);
        // Excel is kept hidden, without workbook event handlers and without user input while it is
        // being filled, so neither macros nor the user can change the sheet during the writes.
        exEx.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, exEx, new object[] { false });
        exEx.GetType().InvokeMember("EnableEvents", BindingFlags.SetProperty, null, exEx, new object[] { false });
        exEx.GetType().InvokeMember("Interactive", BindingFlags.SetProperty, null, exEx, new object[] { false });
        exWBs = exEx.GetType().InvokeMember("Workbooks", BindingFlags.GetProperty, null, exEx, null);
      }
      catch (Exception)
      {
        // Only the application object can exist at this point, because the workbooks collection is
        // the last thing fetched in the try block. Quitting it stops the process that
        // Activator.CreateInstance started.
        if (exEx != null)
        {
          exEx.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, exEx, null);
          ReleaseComObject(exEx);
        }
        // Forces wrappers that are no longer referenced to be collected now, so the Excel process
        // is not held open until some later collection.
        GC.Collect();
        Log.Error("FillDocument(): Невозможно запустить приложение Microsoft Excel !");
        MessageBox.Show("Невозможно запустить приложение Microsoft Excel !",
          "Ошибка при запуске Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      // Открылась книга по шаблону
      try
      {
        exWB = exWBs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, exWBs, new object[] { docTemplate });
        exWS = exWB.GetType().InvokeMember("ActiveSheet", BindingFlags.GetProperty, null, exWB, null);
        exCells = exWS.GetType().InvokeMember("Cells", BindingFlags.GetProperty, null, exWS, null);
      }
      catch (Exception ex)
      {
        // Each object that was never obtained adds its own message, in order from cells to sheet
        // to workbook. A failure in Add therefore shows all three messages, and a failure in Cells
        // shows only the first one.
        if (exCells != null)
        {
          ReleaseComObject(exCells);
          exCells = null;
        }
        else
        {
          Log.Error(ex.Message);
          MessageBox.Show(ex.Message,
            "Ошибка при обработке документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        if (exWS != null)
        {
          ReleaseComObject(exWS);
          exWS = null;
        }
        else
        {
          Log.Error("FillDocument(): Невозможно получить лист для заполнения.");
          MessageBox.Show("Невозможно получить лист для заполнения.",
            "Ошибка при обработке документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        if (exWB != null)
        {
          ReleaseComObject(exWB);
          exWB = null;
        }
        else
        {
          Log.Error("FillDocument(): Невозможно открыть шаблон \"" + docTemplate + "\" для документа.");
          MessageBox.Show("Невозможно открыть шаблон \"" + docTemplate + "\" для документа.",
            "Ошибка при обработке документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        ReleaseComObject(exWBs);
        exWBs = null;
        // Alerts are switched off so that Quit closes the unsaved new workbook without prompting.
        exEx.GetType().InvokeMember("DisplayAlerts", BindingFlags.SetProperty, null, exEx, new object[] { false });
        exEx.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, exEx, null);
        ReleaseComObject(exEx);
        exEx = null;
        GC.Collect();
        return;
      }
      // Only the Cells collection is used from here on, so the sheet reference is released at
      // once.
      ReleaseComObject(exWS);
      exWS = null;
      // Переписать ячейки рабочей области
      try
      {
        // Counts the data rows from 1. The count is written as the first column and also fixes the
        // sheet row: data row n goes to sheet row n + 2, so the first record lands on row 3 below
        // the template's header.
        long iRow = 1;
        foreach (DataRow row in dt.Rows)
        {
          object val;
          // The value for column i is chosen by the switch. The default branch is never reached
          // because i only runs from 1 to 10.
          for (int i = 1; i <= 10; i++)
          {
            switch (i) {
              case 1: val = (object)iRow; break;
              case 2: val = row["TRADENO"].ToString(); break;
              case 3:
                // These casts throw if a column is not stored as Int32. The outer catch then stops
                // the fill, and the workbook is not saved.
                int iDate = (int)row["EVDATE"];
                int iTime = (int)row["TRADETIME"];
                // EVDATE is read as a YYYYMMDD integer and TRADETIME as HHMMSS, and the cell gets
                // text in the form DD.MM.YYYY HH:MM:SS. For example, a time of 93005 gives 93005 /
                // 10000 = 9, 93005 % 10000 / 100 = 30 and 93005 % 100 = 5, which produces
                // "09:30:05".
                val = (iDate % 100).ToString("00") + "."
                  + (iDate / 100 % 100).ToString("00") + "."
                  + (iDate / 10000).ToString("0000")
                  + " " + (iTime / 10000).ToString("00") + ":"
                  + (iTime % 10000 / 100).ToString("00") + ":" 
                  + (iTime % 100).ToString("00"); 
                break;
              case 4:
                // For client and firm instrument types, B and S become "Покупка" (purchase) and
                // "Продажа" (sale). For the counterparty types cpclient and cpfirm the direction
                // is reversed. Any other BUYSELL value, or any other instrument type, is written
                // unchanged.
                if (row["INSTYPE"].ToString().Equals("client") || row["INSTYPE"].ToString().Equals("firm"))
                  val = row["BUYSELL"].ToString().Equals("B") ? "Покупка" 
                     : row["BUYSELL"].ToString().Equals("S") ? "Продажа" : row["BUYSELL"].ToString();
                else if (row["INSTYPE"].ToString().Equals("cpclient") || row["INSTYPE"].ToString().Equals("cpfirm"))
                  val = row["BUYSELL"].ToString().Equals("B") ? "Продажа" 
                     : row["BUYSELL"].ToString().Equals("S") ? "Покупка" : row["BUYSELL"].ToString();
                else
                  val = row["BUYSELL"].ToString();
                break;
              case 5: val = row["PRICE"].ToString(); break;
              case 6: val = row["QUANTITY"].ToString(); break;
              case 7:
                string firmID;
                // The firm ID comes from FIRMID or CPFIRMID depending on the same instrument types
                // as column 4, and is empty for any other type. It is joined by commas with the
                // counterparty name and INN.
                if (row["INSTYPE"].ToString().Equals("client") || row["INSTYPE"].ToString().Equals("firm"))
                  firmID = row["FIRMID"].ToString();
                else if (row["INSTYPE"].ToString().Equals("cpclient") || row["INSTYPE"].ToString().Equals("cpfirm"))
                  firmID = row["CPFIRMID"].ToString();
                else
                  firmID = "";
                val = firmID + "," + row["CPFIRMNAME"] + "," + row["CPFIRMINN"];
                break;
              case 8:
                string clientID;
                if (row["INSTYPE"].ToString().Equals("client") || row["INSTYPE"].ToString().Equals("firm"))
                  clientID = row["CLIENTID"].ToString();
                else if (row["INSTYPE"].ToString().Equals("cpclient") || row["INSTYPE"].ToString().Equals("cpfirm"))
                  clientID = row["CPCLIENTID"].ToString();
                else
                  clientID = "";
                // A DBNull INN converts to an empty string, so a missing INN also falls back to
                // the passport number. The client ID and the dash are always written.
                if (row["INN"].ToString().Length > 0)
                  val = clientID + "-" + row["INN"];
                else
                val = clientID + "-" + row["PASSPORTNUMBER"];
                break;
              case 9: val = row["ISSINN"].ToString(); break;
              case 10: val = row["SECCODE"].ToString(); break;
              default: continue;
            }
            // Item takes 1-based row and column numbers, so column i here matches the case number
            // above.
            exCell = exCells.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, exCells, new object[] { iRow+2, i });
            exCell.GetType().InvokeMember("Value2", BindingFlags.SetProperty, null, exCell, new object[] { val });
            // Each cell wrapper is released right after its write, so at most one cell reference
            // is held at any time.
            ReleaseComObject(exCell);
            exCell = null;
          }
          iRow++;
        }
      }
      catch (Exception ex)
      {
        // Only the cell being written when the exception occurred can still be held. The rows
        // written before it stay in the workbook.
        if (exCell != null)
        {
          ReleaseComObject(exCell);
          exCell = null;
        }
        Log.Error(ex.Message);
        MessageBox.Show(ex.Message,
          "Ошибка при обработке документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
        // The workbook is left unsaved, but the release sequence below still runs.
        bRes = false;
      }
      ReleaseComObject(exCells);
      exCells = null;
      // Сохранили книгу
      if (bRes)
      {
        try
        {
          // Without alerts, SaveAs overwrites an existing file of the same name without asking.
          // Unlike FillReportFile, this call passes 1 as the seventh SaveAs argument.
          exEx.GetType().InvokeMember("DisplayAlerts", BindingFlags.SetProperty, null, exEx, new object[] { false });
          exWB.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, exWB, new object[]{docReport, 
            RepeatAll, RepeatAll, RepeatAll, RepeatAll, RepeatAll, 1, RepeatAll, RepeatAll, RepeatAll, RepeatAll, RepeatAll});
        }
        catch (Exception)
        {
          Log.Error("FillDocument(): Невозможно сохранить файл \"" + docReport + "\".");
          MessageBox.Show("Невозможно сохранить файл \"" + docReport + "\".",
            "Ошибка при обработке документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      // Закрыли и освободили на Interop'е
      ReleaseComObject(exWB);
      exWB = null;
      ReleaseComObject(exWBs);
      exWBs = null;
      // Alerts, interactivity and visibility are restored and the application reference is
      // released without calling Quit. Excel therefore stays open, showing the workbook, which is
      // unsaved if filling or saving failed.
      exEx.GetType().InvokeMember("DisplayAlerts", BindingFlags.SetProperty, null, exEx, new object[] { true });
      exEx.GetType().InvokeMember("Interactive", BindingFlags.SetProperty, null, exEx, new object[] { true });
      exEx.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, exEx, new object[] { true });
      ReleaseComObject(exEx);
      exEx = null;
      GC.GetTotalMemory(true);
    }

    /// <summary>
    /// Returns true only when the template opened, every row was written and the file was saved;
    /// every failure path returns false. startLine is the 1-based sheet row that receives the first
    /// element of repData.
    /// </summary>
    public static bool FillReportFile(string templateFileName, string reportFileName, int startLine, List<string[]> repData)
    {
      //open Excel application
      Type exType = GetTypeFromProgID("Excel.Application");
      if (exType == null)
      {
        Log.Error("FillDocument(): Приложение Microsoft Excel не установлено !");
        MessageBox.Show("Приложение Microsoft Excel не установлено !",
          "Ошибка при запуске Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return false;
      }
      bool bRes = true;
      object RepeatAll = Missing.Value;
      object exEx = null;       // Excel client
      object exWBs = null;      // workbooks container 
      object exWB = null;       // workbook
      object exWS = null;       // worksheet
      object exCells = null;    // cells
      object exCell = null;     // cell
      // создали объект
      try
      {
        exEx = Activator.CreateInstance(exType);
        exEx.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, exEx, new object[] { false });
       exEx.GetType().InvokeMember("EnableEvents", BindingFlags.SetProperty, null, exEx, new object[] { false });
        exEx.GetType().InvokeMember("Interactive", BindingFlags.SetProperty, null, exEx, new object[] { false });
        exWBs = exEx.GetType().InvokeMember("Workbooks", BindingFlags.GetProperty, null, exEx, null);
      }
      catch (Exception)
      {
        if (exEx != null)
        {
          exEx.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, exEx, null);
          ReleaseComObject(exEx);
          exEx = null;
        }
        GC.Collect();
        Log.Error("FillDocument(): Невозможно запустить приложение Microsoft Excel !");
        MessageBox.Show("Невозможно запустить приложение Microsoft Excel !",
          "Ошибка при запуске Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return false;
      }
      // Открылась книга по шаблону
      try
      {
        exWB = exWBs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, exWBs, new object[] { templateFileName });
        exWS = exWB.GetType().InvokeMember("ActiveSheet", BindingFlags.GetProperty, null, exWB, null);
        exCells = exWS.GetType().InvokeMember("Cells", BindingFlags.GetProperty, null, exWS, null);
      }
      catch (Exception ex)
      {
        if (exCells != null)
        {
          ReleaseComObject(exCells);
          exCells = null;
        }
        else
        {
          Log.Error(ex.Message);
          MessageBox.Show(ex.Message,
            "Ошибка при обработке документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        if (exWS != null)
        {
          ReleaseComObject(exWS);
          exWS = null;
        }
        else
        {
          Log.Error("FillDocument(): Невозможно получить лист для заполнения.");
          MessageBox.Show("Невозможно получить лист для заполнения.",
            "Ошибка при обработке документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        if (exWB != null)
        {
          ReleaseComObject(exWB);
          exWB = null;
        }
        else
        {
          Log.Error("FillDocument(): Невозможно открыть шаблон \"" + templateFileName + "\" для документа.");
          MessageBox.Show("Невозможно открыть шаблон \"" + templateFileName + "\" для документа.",
            "Ошибка при обработке документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        ReleaseComObject(exWBs);
        exWBs = null;
        exEx.GetType().InvokeMember("DisplayAlerts", BindingFlags.SetProperty, null, exEx, new object[] { false });
        exEx.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, exEx, null);
        ReleaseComObject(exEx);
        exEx = null;
        GC.Collect();
        return false;
      }
      ReleaseComObject(exWS);
      exWS = null;
      // Переписать ячейки рабочей области
      try
      {
        // Rows are written from startLine onwards, one sheet row per element of repData.
        long iRow = startLine;
        // если необходимо вставить строки
        if (repData.Count > 1)
        {
          // For N rows of data, N - 1 empty rows are inserted at startLine. The template content
          // that was at and below that row moves down to make room. With zero or one row, nothing
          // is inserted.
          exCell = exCells.GetType().InvokeMember("Rows", BindingFlags.GetProperty, null, exCells, new object[] { iRow });
          for (int i = 1; i < repData.Count; i++)
          {
            exCell.GetType().InvokeMember("Insert", BindingFlags.InvokeMethod, null, exCell, new object[] { xlDown });
          }
          ReleaseComObject(exCell);
          exCell = null;
        }
        foreach (string[] row in repData)
        {
          // Array index i goes to sheet column i + 1. Null or empty entries are skipped, so those
          // cells keep whatever the template holds there.
          for (int i = 0; i < row.Length; i++)
          {
            if (row[i] != null && row[i].Length > 0)
            {
              object val = row[i];
              exCell = exCells.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, exCells, new object[] { iRow, (i + 1) });
              exCell.GetType().InvokeMember("Value2", BindingFlags.SetProperty, null, exCell, new object[] { val });
              ReleaseComObject(exCell);
              exCell = null;
            }
          }
          iRow++;
        }
      }
      catch (Exception ex)
      {
        if (exCell != null)
        {
          ReleaseComObject(exCell);
          exCell = null;
        }
        Log.Error(ex.Message);
        MessageBox.Show(ex.Message,
          "Ошибка при обработке документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
        // The save is skipped and the method returns false, but the workbook and Excel are still
        // released below.
        bRes = false;
      }
      ReleaseComObject(exCells);
      exCells = null;
      // Сохранили книгу
      if (bRes)
      {
        try
        {
          exEx.GetType().InvokeMember("DisplayAlerts", BindingFlags.SetProperty, null, exEx, new object[] { false });
          exWB.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, exWB, new object[]{ reportFileName,
            RepeatAll, RepeatAll, RepeatAll, RepeatAll, RepeatAll, RepeatAll, RepeatAll,
            RepeatAll, RepeatAll, RepeatAll, RepeatAll });
        }
        catch (Exception)
        {
          Log.Error("FillDocument(): Невозможно сохранить файл \"" + reportFileName + "\".");
          MessageBox.Show("Невозможно сохранить файл \"" + reportFileName + "\".",
            "Ошибка при обработке документа", MessageBoxButtons.OK, MessageBoxIcon.Error);
          // A save failure is also reported to the caller through the return value. FillDocument
          // only shows a message for the same failure.
          bRes = false;
        }
      }
      // Закрыли и освободили на Interop'е
      ReleaseComObject(exWB);
      exWB = null;
      ReleaseComObject(exWBs);
      exWBs = null;
      // Alerts stay off so that Quit does not prompt about the workbook. Unlike FillDocument,
      // Excel is closed here rather than left open for the user.
      exEx.GetType().InvokeMember("DisplayAlerts", BindingFlags.SetProperty, null, exEx, new object[] { false });
      exEx.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, exEx, new object[] { true });
      exEx.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, exEx, null);
      ReleaseComObject(exEx);
      exEx = null;
      // Forces a full collection before returning, so the released wrappers are finalized and
      // Excel can exit.
      GC.GetTotalMemory(true);
      return bRes;
    }
  }
}
