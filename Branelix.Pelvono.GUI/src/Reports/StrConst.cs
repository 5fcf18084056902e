namespace Branelix.Pelvono.GUI.Reports
{
  /// <summary>
  /// Класс, реализующий возврат строковой константы
  /// </summary>
  public class StrConst: IStrValue
  {
    #region IStrValue Members

    /// <summary>
    /// Метод, возвращающий значение поля
    /// </summary>
    /// <returns></returns>
    public string GetValue()
    {
      return _value;
    }

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="constVal">Значение константы</param>
    public StrConst(string constVal)
    {
      _value = constVal;
    }

    #endregion

    private string _value;
  }
}
