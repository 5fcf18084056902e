
namespace Branelix.Pelvono.GUI.Reports
{
  /// <summary>
  /// Переменная
  /// </summary>
  public class Varieable: IStrValue
  {
    #region IStrValue Members

    /// <summary>
    /// Метод возвращающий текущее значение переменной
    /// </summary>
    /// <returns></returns>
    public string GetValue()
    {
      return Value;
    }

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="theName">Имя переменной</param>
    public Varieable(string theName)
    {
      _varName = theName;
    }

    private string _varValue;
    private string _varName;

    /// <summary>
    /// Имя переменной
    /// </summary>
    public string Name
    {
      get
      {
        return _varName;
      }
    }
    /// <summary>
    /// Значение переменной
    /// </summary>
    public string Value
    {
      get
      {
        return _varValue;
      }
      set
      {
        _varValue = value;
      }
    }
    /// <summary>
    /// Метод возвращающий текущее состояние переменной (имя и значение)
    /// </summary>
    /// <returns></returns>
    public VarValue GetVarValue()
    {
      // Returns a new snapshot, so later assignments do not change it.
      return new VarValue(_varName, _varValue);
    }
    #endregion

  }
}
