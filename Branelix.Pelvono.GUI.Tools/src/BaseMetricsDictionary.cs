using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Структура, хранящая все параметры расчета метрик, для передачи в функции Metrics.dll
/// </summary>
public sealed class MetricsParamBuilder
{
	/// <summary>
	/// The string fields stay null until the first Add, so an empty builder passes null strings
	/// with a count of zero.
	/// </summary>
	private string NamesList; //массив имен метрик, сохраняется всегда в виде char*, №1
	private List<int> TypeList; // №2
	private string FormulaList; //№3
	private string FilterList; //№4
	private List<int> MaskList; //№5
	private List<int> TableList; //№6
	private List<int> NeedList; //№7

	/// <summary>
	/// Конструктор
	/// </summary>
	public MetricsParamBuilder()
	{
		TypeList = new List<int>();
		MaskList = new List<int>();
		TableList = new List<int>();
		NeedList = new List<int>();
	}

	/// <summary>
	/// Просто добавляет запись в структуру
	/// </summary>
	/// <param name="metricName">имя метрики (названия встроенных метрик)</param>
	/// <param name="metricType">тип метрики (tmUnknown = 0, tmInstance, tmEventKD, tmEventReference, tmActivityAccomplish, tm434P)</param>
	/// <param name="metricFormula">формула метрики</param>
	/// <param name="metricFilter">фильтр метрики (если "", то соблюдается все)</param>
	/// <param name="metricMask">маска</param>
	/// <param name="metricTable">таблица</param>
	/// <param name="need">флаг "1" у созданной метрики</param>
	public void Add(string metricName, int metricType, string metricFormula, string metricFilter, int metricMask, int metricTable, int need)
	{
		// Each name, formula and filter ends with CR, so the i-th entry of every list describes
		// the same metric. A value that contains CR would shift every later entry.
		NamesList += metricName + "\r";
		TypeList.Add(metricType);
		FormulaList += metricFormula + "\r";
		FilterList += metricFilter + "\r";
		MaskList.Add(metricMask);
		TableList.Add(metricTable);
		NeedList.Add(need);
	}

	/// <summary>
	/// Returns a fresh copy each time, so changes to the returned array do not reach the builder.
	/// </summary>
	private int[] CreateFromList(List<int> aList)
	{
		int[] aArray = new int[aList.Count];
		aList.CopyTo(aArray);
		return aArray;
	}

	/// <summary>
	/// Получить массив имен метрик
	/// </summary>
	public string MetricsNames
	{
		get { return this.NamesList; }
	}

	/// <summary>
	/// Получить массив формул метрик
	/// </summary>
	public string MetricsFormulas
	{
		get { return this.FormulaList; }
	}

	/// <summary>
	/// Получить массив фильтров метрик
	/// </summary>
	public string MetricsFilters
	{
		get { return this.FilterList; }
	}

	/// <summary>
	/// Получить массив типов метрик
	/// </summary>
	public int[] MetricsTypes
	{
		get { return CreateFromList(this.TypeList); }
	}

	/// <summary>
	/// Получить массив масок метрик
	/// </summary>
	public int[] MetricsMasks
	{
		get { return CreateFromList(this.MaskList); }
	}

	/// <summary>
	/// Получить массив таблиц метрик
	/// </summary>
	public int[] MetricsTables
	{
		get { return CreateFromList(this.TableList); }
	}

	/// <summary>
	/// Получить массив "needed" метрик
	/// </summary>
	public int[] Need
	{
		get { return CreateFromList(this.NeedList); }
	}

	/// <summary>
	/// Получить количество метрик
	/// </summary>
	public int Count
	{
		// Every Add appends to all lists at once, so any list's count equals the number of
		// metrics.
		get { return this.NeedList.Count; }
	}
}

namespace Branelix.Pelvono.GUI.Tools
{
	/// <summary>
	/// Статический Class для взаимодействия с Metrics.dll С# обертка для C-шных функций
	/// </summary>
    public static class BaseMetricsDictionary
    {
		private static string metricsDirPath;

		private static byte[] metricPrefixes;
		private static byte[] tables;
		private static byte[] builtInMetricsBytes;
		private static string[][] builtInMetricsPlain;

		/// <summary>
		/// вызов Function Checker С++ (проверка формул расчета метрик) из dll'ки
		/// </summary>
		/// <param name="prefixFn">содержимое Prefics.csv (данные для парсера)</param>
		/// <param name="tablesFn">содержимое tables.csv (данные для парсера)</param>
		/// <param name="builtInMetricsFn">содержимое BuiltInMetrics.csv (данные для парсера)</param>
		/// <param name="metricCount">количество обрабатываемых метрик (задается, если надо привязать к какой-то конкретной таблице, т.е. по игнору)</param>
		/// <param name="metricName">имя метрики (задается, если надо привязать к какой-то конкретной таблице, т.е. по игнору)</param>
		/// <param name="metricType">тип метрики (tmUnknown = 0, tmInstance, tmEventKD, tmEventReference, tmActivityAccomplish, tm434P)</param>
		/// <param name="metricsFormula">формула метрики</param>
		/// <param name="metricsFiltr">фильтр метрики</param>
		/// <param name="transactionType">маска записи (tbdBusinessProcess = 1, tbdActivitySubProcess = 2, tbdTransitionEventKD = 3, tbdTransitionReference = 4)</param>
		/// <param name="tableID">таблица записи</param>
		/// <param name="need">флаг "1" у созданной метрики</param>
		/// <param name="bimNames">выход сюда: набор встроенных метрик и их имен</param>
		/// <param name="errString">выход сюда: ошибки проверки (Function Checker)</param>
		/// <param name="res">выход сюда: есть ли ошибки проверки (Function Checker)?</param>
		[DllImport("Metrics.dll", EntryPoint = "fnmetrics", CallingConvention = CallingConvention.Cdecl)]
		private static extern void checkMetrics(
			byte[] prefixFn,
			byte[] tablesFn,
			byte[] builtInMetricsFn,

			int metricCount,
			string metricName,

			[MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4)]
			int[] metricType,

			string metricsFormula,
			string metricsFiltr,

			[MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4)]
			int[] transactionType,

			[MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4)]
			int[] tableID,

			[MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4)]
			int[] need,

			ref string bimNames,
			ref string errString,
			ref bool res
		);

		/// <summary>
		/// Задать путь к каталогу с файлами метрик
		/// </summary>
		public static void SetDirPath(string path)
		{
			metricsDirPath = path;
		}

		/// <summary>
		/// вызов Function Checker С++ (проверка формул расчета метрик) из dll'ки (внутренний метод)
		/// </summary>
		/// <param name="all">параметры метрик</param>
		/// <param name="need">выборка "needed" метрик</param>
		/// <param name="bimNames">выход сюда: набор встроенных метрик и их имен</param>
		/// <param name="errString">выход сюда: ошибки проверки (Function Checker)</param>
		/// <param name="res">выход сюда: есть ли ошибки проверки (Function Checker)</param>
		public static void InnerCheckMetrics(
			MetricsParamBuilder all,
			int[] need,
			ref string bimNames,
			ref string errString,
			ref bool res
			)
		{
			// The tables are reloaded before every native call, so the checker always receives the
			// current file contents.
			LoadTables();
			// Every array, including need, must have all.Count entries in the same order as the
			// names. The native side gets only the count, not each array's length.
			checkMetrics(metricPrefixes, tables, builtInMetricsBytes,
				all.Count, all.MetricsNames,
				all.MetricsTypes, all.MetricsFormulas, all.MetricsFilters, all.MetricsMasks, all.MetricsTables, need,
				ref bimNames, ref errString, ref res
			);
		}

		/// <summary>
		/// вызов Function Checker С++ (проверка формул расчета метрик) из dll'ки (внутренний метод)
		/// </summary>
		/// <param name="metricCount">количество обрабатываемых метрик (задается, если надо привязать к какой-то конкретной таблице, т.е. по игнору)</param>
		/// <param name="metricName">имя метрики (задается, если надо привязать к какой-то конкретной таблице, т.е. по игнору)</param>
		/// <param name="metricType">тип метрики (tmUnknown = 0, tmInstance, tmEventKD, tmEventReference, tmActivityAccomplish, tm434P)</param>
		/// <param name="metricsFormula">формула метрики</param>
		/// <param name="metricsFilter">фильтр метрики</param>
		/// <param name="transactionType">маска записи (tbdBusinessProcess = 1, tbdActivitySubProcess = 2, tbdTransitionEventKD = 3, tbdTransitionReference = 4)</param>
		/// <param name="tableID">таблица записи</param>
		/// <param name="need">выборка "needed" метрик</param>
		/// <param name="bimNames">выход сюда: набор встроенных метрик и их имен</param>
		/// <param name="errString">выход сюда: ошибки проверки (Function Checker)</param>
		/// <param name="res">выход сюда: есть ли ошибки проверки (Function Checker)</param>
		public static void InnerCheckMetrics(
			int metricCount,
			string metricName,
			
			int[] metricType,
			string metricsFormula,
			string metricsFilter,
			
			int[] transactionType,
			int[] tableID,
			
			int[] need,

			ref string bimNames,
			ref string errString,
			ref bool res)
		{
			LoadTables();
			checkMetrics(metricPrefixes, tables, builtInMetricsBytes, metricCount, metricName, metricType, metricsFormula, metricsFilter,
				transactionType, tableID, need, ref bimNames, ref errString, ref res);
		}

		/// <summary>
		/// Загрузить три таблицы
		/// </summary>
		public static void LoadTables()
		{
			// Prefics.csv skips one header line and the other two files skip two. Each call
			// rereads the files from disk, so edits to them are picked up on the next check.
			metricPrefixes = LoadFileBinary("Prefics.csv", 1);
			tables = LoadFileBinary("tables.csv", 2);
			builtInMetricsBytes = LoadFileBinary("BuiltInMetrics.csv", 2);
			// The same built-in file is loaded twice: as raw bytes for the native checker and as
			// parsed fields for GetMetricsByDefaultTable.
			builtInMetricsPlain = LoadFilePlain("BuiltInMetrics.csv", 2);
			GC.Collect();
		}

		/// <summary>
		/// Returns the file bytes from just after the CRLF that ends line number linesToSkip. With
		/// linesToSkip = 2 and the second CR at index 40, the result starts at index 42. If the
		/// file has fewer CRs than that, startPos stays 0 and the whole file is returned.
		/// </summary>
		private static byte[] LoadFileBinary(string fileName, int linesToSkip)
		{
			// The path is a plain concatenation, so metricsDirPath must end with a separator.
			LOG.Debug("[fileload] читаем файл " + metricsDirPath + fileName);
			using (var fs = new FileStream(metricsDirPath + fileName, FileMode.Open, FileAccess.Read))
			using (var binReader = new BinaryReader(fs))
			{
				int rowCount = 0;

				int startPos = 0;
				var fullLoaded = new byte[binReader.BaseStream.Length];

				int pos = 0;
				while (pos < binReader.BaseStream.Length)
				{
					var currentByte = binReader.ReadByte();
					if (13 == currentByte) // 13 = CR
					{
						rowCount++; //считает строки
					}

					fullLoaded[pos] = currentByte;
					if (rowCount == linesToSkip && 0 == startPos)
					{
						// The +2 steps over the CR and the LF after it, so this assumes CRLF line
						// endings. The 0 == startPos test fixes the first match only, so later CRs
						// do not move the start.
						startPos = pos + 2;
					}
					pos++;
				}

				// The extra zero byte at the end tells the native checker where the text stops,
				// since it gets no length. When the last CR is the final byte, startPos can be one
				// past the file length, and the array is left with no room even for that byte.
				var finalLoaded = new byte[binReader.BaseStream.Length - startPos + 1];

				pos = 0;
				while (pos < finalLoaded.Length - 1)
				{
					finalLoaded[pos] = fullLoaded[pos + startPos];
					pos++;
				}
				binReader.Close();
				fs.Close();

				return finalLoaded;
			}
		}

		/// <summary>
		/// Reads the same file as text in Windows-1251 and splits every line after the skipped ones
		/// on ';'. Empty fields are kept, so column positions stay fixed.
		/// </summary>
		private static string[][] LoadFilePlain(string fileName, int linesToSkip)
		{
			var lines = File.ReadAllLines(metricsDirPath + fileName, Encoding.GetEncoding("Windows-1251"));
			// This throws if the file has fewer lines than linesToSkip.
			var fields = new string[lines.Length - linesToSkip][];
			for (int i = linesToSkip; i < lines.Length; i++)
				fields[i - linesToSkip] = lines[i].Split(new string[] { ";" }, StringSplitOptions.None);
			return fields;
		}

		public static IList<string> GetMetricsByDefaultTable(string tableId)
		{
			var metricsNameByTable = new List<string>();

			// LoadTables must have run first, otherwise builtInMetricsPlain is null.
			for (int i = 0; i < builtInMetricsPlain.Length; i++)
			{
				// A null or empty tableId matches every row. Otherwise the fifth column must equal
				// tableId exactly. A row with fewer than five fields throws IndexOutOfRange.
				if (string.IsNullOrEmpty(tableId) || builtInMetricsPlain[i][4] == tableId)
					metricsNameByTable.Add(builtInMetricsPlain[i][0]);
			}

			return metricsNameByTable;
		}

		private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
