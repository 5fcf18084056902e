using System.Collections.Generic;

namespace Branelix.Pelvono.GUI.Reports
{
  /// <summary>
  /// Реализует строковую константу для дот-файла
  /// </summary>
  public class FuncConst : IReportFunction
  {

    private string _theConst;
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="constValue">Значение константы</param>
    public FuncConst(string constValue)
    {
      _theConst = constValue;
    }

    #region IReportFunction Members

    /// <summary>
    /// Метод, отдающий значение
    /// </summary>
    /// <param name="varTable"></param>
    /// <returns></returns>
    public string Value(IDictionary<string, string> varTable)
    {
      // The variable table is not consulted; the same constant is always returned.
      return _theConst;
    }

    #endregion
  }
}
