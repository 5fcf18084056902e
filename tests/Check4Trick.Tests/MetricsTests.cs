using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Branelix.Pelvono.GUI.Tools;
using Xunit;

namespace Check4Trick.Tests
{
    public class MetricsTests
    {
        private string _bimNames, _errors;

        public MetricsTests()
        {
            // The dictionaries ship beside the assemblies, where the program loads them at its start.
            TestProgram.Start();
        }

        /// <summary>
        /// Checks the metrics (name, formula, filter, table) as the editors do, with their output strings pre-filled.
        /// </summary>
        private bool Check(int[] need, params string[][] metrics)
        {
            var all = new MetricsParamBuilder();
            foreach (var m in metrics)
                all.Add(m[0], 3, m[1], m[2], 1, int.Parse(m[3]), 0);
            return Check(all, need ?? all.Need);
        }

        private bool Check(MetricsParamBuilder all, int[] need)
        {
            _bimNames = new string('a', 10000);
            _errors = new string('a', 10000);
            bool res = false;
            BaseMetricsDictionary.InnerCheckMetrics(all, need, ref _bimNames, ref _errors, ref res);
            return res;
        }

        [Fact]
        public void ValidFormulaPassesAndBuiltInNamesComeBack()
        {
            Assert.True(Check(null,
                new[] { "Доля", "ДоляСделок := КлиентИнстр:КолвоСделок / ЧИСЛО(Инстр:КолвоСделок)\nМАКСИМУМ(ДоляСделок * 100, 0)", "НЕ (КолвоЗаявок = 0) И Снятие:Цена >= 1.5", "4" },
                new[] { "Сообщение", "\"Клиент \" + СТРОКА(Клиент:Код) + \"\\n\"", "", "1" }));
            Assert.Equal("", _errors);
            Assert.Contains("КолвоВзаимныхСделок", _bimNames.Split('\r'));
            Assert.Equal(new[] { "Код", "КолвоСделок", "КолвоЗаявок" }, BaseMetricsDictionary.GetMetricsByDefaultTable("4"));
        }

        [Fact]
        public void UnknownNamesAndSyntaxErrorsAreReportedWithTheMetric()
        {
            Assert.False(Check(null, new[] { "М1", "Инстр:КолвоСделок + НетТакой", "", "4" }));
            Assert.Contains("М1", _errors);
            Assert.Contains("неизвестное имя \"НетТакой\"", _errors);

            Assert.False(Check(null, new[] { "М2", "КОРЕНЬ(КолвоСделок", "", "4" }, new[] { "М3", "1", "Цена >", "1" }));
            Assert.Contains("Метрика \"М2\", формула", _errors);
            Assert.Contains("Метрика \"М3\", фильтр", _errors);

            Assert.False(Check(null, new[] { "М4", "Чужой:КолвоСделок", "", "4" }, new[] { "М5", "", "", "9" }));
            Assert.Contains("неизвестный префикс \"Чужой\"", _errors);
            Assert.Contains("пустой текст", _errors);
            Assert.Contains("неизвестная таблица 9", _errors);
        }

        /// <summary>
        /// The database holds the dictionaries' inner tables and built-in metrics, and its sample metrics and
        /// criteria, read through the gateway and put together as MetricsAnalyser.GetUsedMetrics does (a
        /// criterion gives four entries: signal, message, priority, report parameters), all check.
        /// The sample's own rows are those below 100: the sequences start above.
        /// </summary>
        [Fact]
        public void SampleDatabaseAgreesWithTheDictionariesAndItsFormulasCheck()
        {
            TestProgram.SignIn();
            DataRow[] Rows(string sql, params string[] columns) => GlobalSettings.Sdbc.ExecuteSelectSql(sql, columns,
                columns.Select(c => typeof(string)).ToArray()).Table.Rows.Cast<DataRow>().ToArray();
            string[] Lines(string sql) => Rows(sql, "line").Select(r => (string) r[0]).OrderBy(l => l, StringComparer.Ordinal).ToArray();
            string[][] Dictionary(string file) => File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file),
                Encoding.GetEncoding("Windows-1251")).Skip(2).Select(l => l.Split(';')).ToArray();
            Assert.Equal(Dictionary("tables.csv").Select(f => string.Join(";", f)).OrderBy(l => l, StringComparer.Ordinal),
                Lines("SELECT Table_ID || ';' || UName || ';' || ViewName AS line FROM FRC_INNERTABLES"));
            Assert.Equal(Dictionary("BuiltInMetrics.csv").Select(f => f[4] + ";" + f[0] + ";" + f[1] + ";" + f[2]).OrderBy(l => l, StringComparer.Ordinal),
                Lines("SELECT TableID || ';' || MetricName || ';' || ColMetricName || ';' || ResultType AS line FROM FRC_BUILTINMETRICS"));

            var all = new MetricsParamBuilder();
            foreach (var m in Rows("SELECT MetricName, RESULTTYPE, Formula, Filter, EvType, TableID FROM FRC_METRICS WHERE (AuthorID = 3 or is_official>0) AND Metrics_ID < 100",
                "MetricName", "RESULTTYPE", "Formula", "Filter", "EvType", "TableID"))
                all.Add((string) m[0], int.Parse((string) m[1]), (string) m[2], (string) m[3], int.Parse((string) m[4]), int.Parse((string) m[5]), 0);
            foreach (var c in Rows("SELECT CritName, Formula, Filter, EvType, Message, Priority, ReportParams FROM FRC_CRITERIA WHERE Criteria_ID < 100",
                "CritName", "Formula", "Filter", "EvType", "Message", "Priority", "ReportParams"))
            {
                string name = (string) c[0], reportParams = (string) c[6];
                var mask = int.Parse((string) c[3]);
                all.Add(name, 8, (string) c[1], (string) c[2], mask, 1, 1);
                all.Add(name + "MSGMSG", 1, (string) c[4], "", mask, 1, 1);
                all.Add(name + "PRIORPRIOR", 3, (string) c[5], "", mask, 1, 1);
                all.Add(name + "REPREP", 1, reportParams == "" ? "\"\"" : reportParams, "", mask, 1, 1);
            }

            Assert.Equal(5 + 3 * 4, all.Count);
            var checks = Check(all, all.Need);
            Assert.Equal("", _errors);
            Assert.True(checks);
        }

        [Fact]
        public void NeedWidensToDependenciesAndCyclesAreErrors()
        {
            var need = new[] { 0, 0, 0, 1 };
            Assert.True(Check(need,
                new[] { "А", "КолвоСделок", "", "4" },
                new[] { "Б", "КлиентИнстр:А * 2", "", "2" },
                new[] { "В", "Цена", "", "1" },
                new[] { "Крит", "Б > 1", "", "1" }));
            Assert.Equal(new[] { 1, 1, 0, 1 }, need);

            Assert.False(Check(null, new[] { "А", "Б + 1", "", "1" }, new[] { "Б", "А", "", "1" }));
            Assert.Contains("Циклическая зависимость метрик: А -> Б -> А", _errors);
        }
    }
}
