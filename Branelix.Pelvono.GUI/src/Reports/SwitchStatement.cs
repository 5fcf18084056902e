namespace Branelix.Pelvono.GUI.Reports
{
  /// <summary>
  /// Реализует конструкцию switch
  /// </summary>
  public class SwitchStatement: IStatement
  {
    #region IStatement Members

    /// <summary>
    /// Всегда возвращает null
    /// </summary>
    /// <returns></returns>
    public VarValue Process()
    {
      return null;
    }

    #endregion

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="theCaseSwitch">Выражение, которое вычисляется для select, с которым будут сравниваться все case </param>
    public SwitchStatement(IStrValue theCaseSwitch)
    {
    }

  }
}
