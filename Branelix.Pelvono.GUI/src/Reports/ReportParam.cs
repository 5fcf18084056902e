using System.Collections.Generic;

namespace Branelix.Pelvono.GUI.Reports
{
  /// <summary>
  /// Характеристика одного параметра отчета.
  /// Отображает все возможные измененияы этого параметра пар его подстановке в шаблон отчета.
  /// </summary>
  internal sealed class ReportParam
	{
    private string _paramName;
    private IDictionary<string, string> _valueMap;

    /// <summary>
    /// Создает новый параметр отчета.
    /// </summary>
    public ReportParam(string name)
    {
      _paramName = name;
      // A sorted map; adding a repeated raw value overwrites the earlier mapping.
      _valueMap = new SortedDictionary<string, string>();
    }

    /// <summary>
    /// Имя параметра отчета.
    /// </summary>
    public string ParamName
    {
      get { return _paramName; }
    }

    /// <summary>
    /// Добавляет новую пару (подставляемое поле = значение).
    /// </summary>
    public void AddValue(string rawVal, string finalVal)
    {
      _valueMap[rawVal] = finalVal;
    }

    /// <summary>
    /// Конвертирует значение подставляемого поля на основе параметров форматирования отчета.
    /// </summary>
    /// <param name="rawVal">Неотформальтированное значение параметра отчета</param>
    /// <returns>Форматированное значение параметра отчета</returns>
    public string ConvertValue(string rawVal)
    {
      string res;
      // A value with no mapping is returned unchanged.
      if (!_valueMap.TryGetValue(rawVal, out res))
        res = rawVal;
      return res;
    }
	}
}
