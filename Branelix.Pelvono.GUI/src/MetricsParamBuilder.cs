using System.Collections.Generic;

namespace Branelix.Pelvono.GUI
{
    /// <summary>
    /// Класс для составления списков  критериев для проверки их корректности и использования
    /// </summary>
    public sealed class MetricsParamBuilder
    {
        /// <summary>
        /// Строка вида: name\rname2\rname3\r....\r - имена критериев
        /// </summary>
        private string _namesList;
        /// <summary>
        /// Список тпов критериев
        /// </summary>
        private readonly List<int> _typeList;
        /// <summary>
        /// Строка со всеми формулами, записанными через \r
        /// </summary>
        private string _formulaList;
        /// <summary>
        /// Строка со всеми фильтрами, записанными через \r
        /// </summary>
        private string _filterList;
        /// <summary>
        /// Список масок
        /// </summary>
        private readonly List<int> _maskList;
        /// <summary>
        /// Таблицы данных, по которым вычисляется критерий (1 - сделки, 0 - заявки)
        /// </summary>
        private readonly List<int> _tableList;
        /// <summary>
        /// Список атрибутов одинаковой длинны, без разделителей, по которому определяется, какие критерии будут использованы.
        /// Если нужен второй критерий - вместо кавычек нужно использовать рассчетный!!! (второму идет порядок первого)
        /// </summary>
        private readonly List<int> _needList;

        /// <summary>
        /// Конструктор
        /// </summary>
        public MetricsParamBuilder()
        {
            _typeList = new List<int>();
            _maskList = new List<int>();
            _tableList = new List<int>();
            _needList = new List<int>();
        }

        /// <summary>
        /// Добавляение критерия в рассмотрение
        /// </summary>
        /// <param name="metricName"></param>
        /// <param name="metricType"></param>
        /// <param name="metricFormula"></param>
        /// <param name="metricFilter"></param>
        /// <param name="metricMask"></param>
        /// <param name="metricTable"></param>
        /// <param name="need"></param>
        public void Add(string metricName, int metricType, string metricFormula, string metricFilter, int metricMask, int metricTable, int need)
        {
            // Every Add appends to all seven collections at once, so index i in each list and the
            // i-th \r-terminated entry in each string describe the same metric. Adding "a" and
            // then "b" gives "a\rb\r", with a trailing \r.
            _namesList += metricName + "\r";
            _typeList.Add(metricType);
            _formulaList += metricFormula + "\r";
            _filterList += metricFilter + "\r";
            _maskList.Add(metricMask);
            _tableList.Add(metricTable);
            _needList.Add(need);
        }

        /// <summary>
        /// Returns a copy of the list. Callers can change the array without touching the builder,
        /// and changes to it never flow back.
        /// </summary>
        private int[] CreateFromList(List<int> aList)
        {
            var result = new int[aList.Count];
            aList.CopyTo(result);
            return result;
        }

        /// <summary>
        /// Список имен критериев
        /// </summary>
        public string MetricsNames
        {
            // Before the first Add the string fields were never assigned, so MetricsNames,
            // MetricsFormulas and MetricsFilters return null while Count is 0.
            get { return _namesList; }
        }

        /// <summary>
        /// Список формул
        /// </summary>
        public string MetricsFormulas
        {
            get { return _formulaList; }
        }

        /// <summary>
        /// Список фильтров
        /// </summary>
        public string MetricsFilters
        {
            get { return _filterList; }
        }

        /// <summary>
        /// Список типов
        /// </summary>
        public int[] MetricsTypes
        {
            get { return CreateFromList(_typeList); }
        }

        /// <summary>
        /// Список масок
        /// </summary>
        public int[] MetricsMasks
        {
            get { return CreateFromList(_maskList); }
        }

        /// <summary>
        /// Список таблиц-источников
        /// </summary>
        public int[] MetricsTables
        {
            get { return CreateFromList(_tableList); }
        }

        /// <summary>
        /// Сгенерированный список атрибутов одинаковой длинны
        /// </summary>
        public int[] Need
        {
            // Need is a fresh copy on each read. Flags set on it later are seen only through that
            // array.
            get { return CreateFromList(_needList); }
        }

        /// <summary>
        /// Количество добавленных критериев
        /// </summary>
        public int Count
        {
            // Any list would give the same value, since Add grows them all together.
            get { return _needList.Count; }
        }
    }
}
