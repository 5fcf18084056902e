/*
 * Checks the metrics dictionary's validation of names, formulas, filters and tables without any
 * database session. Each test passes rows of name, formula, filter and table id; the helper builds
 * a MetricsParamBuilder from them, calls InnerCheckMetrics and keeps the names and errors it
 * writes back in fields, which the assertions read after the boolean result. The need array marks
 * which metrics are wanted and is widened in place to their dependencies.
 */
using Branelix.Pelvono.GUI.Tools;
using Xunit;

namespace Check4Trick.Tests
{
    public class MetricsTests
    {
        /// <summary>
        /// Both fields hold the output of the last Check only; each call replaces them.
        /// </summary>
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
            // Every row is name, formula, filter and table id; the remaining arguments are the
            // same for every metric.
            var all = new MetricsParamBuilder();
            foreach (var m in metrics)
                all.Add(m[0], 3, m[1], m[2], 1, int.Parse(m[3]), 0);
            // With no need array given, the builder's own Need is used.
            return Check(all, need ?? all.Need);
        }

        private bool Check(MetricsParamBuilder all, int[] need)
        {
            // A passing check leaves _errors equal to "", which shows the method replaces these
            // strings rather than appending to them.
            _bimNames = new string('a', 10000);
            _errors = new string('a', 10000);
            // res starts false, so a check that sets nothing counts as failed.
            bool res = false;
            BaseMetricsDictionary.InnerCheckMetrics(all, need, ref _bimNames, ref _errors, ref res);
            return res;
        }

        [Fact]
        public void ValidFormulaPassesAndBuiltInNamesComeBack()
        {
            // The first metric uses an assignment, prefixed names, a function and a second line;
            // its filter combines НЕ, И and a prefixed comparison. The second is a string
            // expression with escapes.
            Assert.True(Check(null,
                new[] { "Доля", "ДоляСделок := КлиентИнстр:КолвоСделок / ЧИСЛО(Инстр:КолвоСделок)\nМАКСИМУМ(ДоляСделок * 100, 0)", "НЕ (КолвоЗаявок = 0) И Снятие:Цена >= 1.5", "4" },
                new[] { "Сообщение", "\"Клиент \" + СТРОКА(Клиент:Код) + \"\\n\"", "", "1" }));
            Assert.Equal("", _errors);
            // The returned names are separated by '\r', and include built-in names not mentioned
            // in either metric.
            Assert.Contains("КолвоВзаимныхСделок", _bimNames.Split('\r'));
            // The default names of table 4 come back in this order.
            Assert.Equal(new[] { "Код", "КолвоСделок", "КолвоЗаявок" }, BaseMetricsDictionary.GetMetricsByDefaultTable("4"));
        }

        [Fact]
        public void UnknownNamesAndSyntaxErrorsAreReportedWithTheMetric()
        {
            // An unknown name fails the check, and the error names both the metric and the unknown
            // name.
            Assert.False(Check(null, new[] { "М1", "Инстр:КолвоСделок + НетТакой", "", "4" }));
            Assert.Contains("М1", _errors);
            Assert.Contains("неизвестное имя \"НетТакой\"", _errors);

            // An unclosed bracket in the formula of М2 and an incomplete comparison in the filter
            // of М3 are each reported with the metric and the part at fault.
            Assert.False(Check(null, new[] { "М2", "КОРЕНЬ(КолвоСделок", "", "4" }, new[] { "М3", "1", "Цена >", "1" }));
            Assert.Contains("Метрика \"М2\", формула", _errors);
            Assert.Contains("Метрика \"М3\", фильтр", _errors);

            // М4 uses an unknown prefix; М5 has an empty formula and table 9, which does not
            // exist.
            Assert.False(Check(null, new[] { "М4", "Чужой:КолвоСделок", "", "4" }, new[] { "М5", "", "", "9" }));
            Assert.Contains("неизвестный префикс \"Чужой\"", _errors);
            Assert.Contains("пустой текст", _errors);
            Assert.Contains("неизвестная таблица 9", _errors);
        }

        [Fact]
        public void NeedWidensToDependenciesAndCyclesAreErrors()
        {
            // Only the criterion, the fourth row, is marked as needed.
            var need = new[] { 0, 0, 0, 1 };
            Assert.True(Check(need,
                new[] { "А", "КолвоСделок", "", "4" },
                new[] { "Б", "КлиентИнстр:А * 2", "", "2" },
                new[] { "В", "Цена", "", "1" },
                new[] { "Крит", "Б > 1", "", "1" }));
            // Крит uses Б and Б uses А, so both become needed in the same array; В, used by
            // nothing, stays 0.
            Assert.Equal(new[] { 1, 1, 0, 1 }, need);

            // А uses Б and Б uses А, so the check fails and the error spells out the cycle from А
            // back to А.
            Assert.False(Check(null, new[] { "А", "Б + 1", "", "1" }, new[] { "Б", "А", "", "1" }));
            Assert.Contains("Циклическая зависимость метрик: А -> Б -> А", _errors);
        }
    }
}
