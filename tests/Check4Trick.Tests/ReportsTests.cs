using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelix.Pelvono.GUI.Reports;
using Branelix.Pelvono.GUI.Tools;
using Xunit;

namespace Check4Trick.Tests
{
    /// <summary>
    /// Reports to Excel and Word written by the program's report classes on the Excel and Word
    /// stand-ins (stubs/Office), from the sample signals of the gateway, signed in as TestProgram sets
    /// the program up; the files are read back with the Excel stand-in or as text.
    /// </summary>
    public class ReportsTests
    {
        public ReportsTests()
        {
            TestProgram.SignIn();
        }

        private static string Reports => Path.Combine(GlobalSettings.StartupPath, "Reports");

        private static object Cell(string file, int row, int col)
        {
            return new Excel.Application().Workbooks.Add(file).ActiveSheet.Cells[row, col].Value2;
        }

        [Fact]
        public void FillReportFileInsertsItsRowsFromTheStartLine()
        {
            string file = Path.Combine(Reports, Guid.NewGuid() + ".xlsx");
            var fill = typeof(RunWord).Assembly.GetType("Branelix.Pelvono.GUI.Tools.RunExcel").GetMethod("FillReportFile");
            var rows = new List<string[]> {new[] {"01.02.2026", "", "Сбербанк <ао>"}, new[] {"02.02.2026"}};

            Assert.True((bool) fill.Invoke(null, new object[] {GlobalSettings.StartupPath + "\\Templates\\FSFR\\Crit_2.xls", file, 2, rows}));
            Assert.Equal("Отчёт о нестандартных сделках: критерий 2", Cell(file, 1, 1));
            // One row is inserted at the start line for the second row, which takes the template's
            // line below, keeping the cells it leaves empty.
            Assert.Equal(new object[] {"01.02.2026", null, "Сбербанк <ао>", "02.02.2026", "Время", null},
                new[] {Cell(file, 2, 1), Cell(file, 2, 2), Cell(file, 2, 3), Cell(file, 3, 1), Cell(file, 3, 2), Cell(file, 4, 1)});
            File.Delete(file);
        }

        [Fact]
        public void FsfrReportOfAnOfficialSignalWritesItsRow()
        {
            DateTime start = DateTime.Now.AddSeconds(-1);
            // Official signal 103: BigTrade on SBER trade 2003 (MC0001 buys 100 at 251 from CL005 of MC0003),
            // with the values of FSFR parameter set 2.
            Assert.Equal(new[] {"Уведомление при формировании отчёта о нестандартных сделках (в MS Excel)"},
                WinFormsInput.Answering(() => ReportSignalsExcel.Instance.MakeReports(new[] {new SignalId(103, 'O')})));
            string file = Directory.GetFiles(Reports, "ReportCrit_2-*.xlsx").Single(f => File.GetLastWriteTime(f) >= start);

            var row = Enumerable.Range(1, 28).Select(col => Cell(file, 3, col)).ToArray();
            Assert.Equal(new object[] {"Сбербанк России ао", "АО", "SBER", "2", "2003", "100", "B", "250,5"}, row.Skip(2).Take(8));
            Assert.Equal(new object[] {"MC0001", "MC0003", "Кузнецов Олег Андреевич"}, new[] {row[24], row[26], row[27]});
            Assert.Null(Cell(file, 4, 1));
            File.Delete(file);
        }

        [Fact]
        public void WordNoticeOfANonStandardDealFillsEveryPlaceOfItsTemplate()
        {
            Assert.True(ReportAssist.Instance.SaveReports(new[] {new SignalId(103, 'O')}, ReportKind.RepNotify));
            // Official signal 103 is dated the day the sample database was loaded, at 11:00:08.
            string file = Path.Combine(Reports, DateTime.Today.ToString("yyyyMMdd") + "_110008_MC0001_SBER_BigTrade_103_not.doc");
            string text = File.ReadAllText(file);

            Assert.DoesNotContain("$", text);
            Assert.Contains("Инструмент: SBER (Сбербанк России ао), режим торгов EQBR", text);
            Assert.Contains("Событие: заключение сделки № 2003", text);
            Assert.Contains("Причина: Крупный объём сделки", text);
            File.Delete(file);
        }

        [Fact]
        public void InsiderReportsNameTheFirmOfTheInsidersSide()
        {
            // Official signal 104 (SBER, 12:00:11): before and after it the insider CL001 of MC0001 trades on either side.
            var firms = new Dictionary<string, string>
            {
                {"MC0001", "ООО \"Брокер Альфа\",7701000001"}, {"MC0002", "АО \"Инвест Бета\",7702000002"},
                {"MC0003", "ПАО \"Банк Гамма\",7703000003"}
            };
            var trades = new List<object>();
            for (int type = 1; type <= 3; type++)
            {
                DateTime start = DateTime.Now.AddSeconds(-1);
                WinFormsInput.Answering(() => ReportInsiders.Instance.GenerateReport(new SignalId(104, 'O'), type));
                foreach (string file in Directory.GetFiles(Reports, "InsiderReport" + type + "_SBER_*.xlsx").Where(f => File.GetLastWriteTime(f) >= start))
                {
                    for (int row = 3; Cell(file, row, 1) != null; row++)
                    {
                        string firm = (string) Cell(file, row, 7);
                        Assert.Equal(firms[firm.Split(',')[0]], firm.Substring(7));
                        trades.Add(Cell(file, row, 2));
                    }
                    File.Delete(file);
                }
            }
            Assert.Equal(new object[] {"1990", "2001", "2009"}, trades.Distinct().OrderBy(t => t));
        }
    }
}
