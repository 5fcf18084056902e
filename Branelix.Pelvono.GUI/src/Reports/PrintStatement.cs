namespace Branelix.Pelvono.GUI.Reports
{
  /// <summary>
  /// Реализует оператор Print
  /// </summary>
  public class PrintStatement: IStatement
  {
    #region IStatement Members

    /// <summary>
    /// Отрабатывает конструкцию print
    /// </summary>
    /// <returns></returns>
    public VarValue Process()
    {
      // слить строковый элемент в переменную
      if (_strStatement != null) _var.Value = _strStatement.GetValue();
      return _var.GetVarValue();
    }
    #endregion

    /// <summary>
    /// Конструктор (первый)
    /// </summary>
    /// <param name="theVar">Оператор - переменная, которая просто отпечатается</param>
    public PrintStatement(Varieable theVar)
    {
      _var = theVar;
    }

    /// <summary>
    /// Конструктор (второй)
    /// </summary>
    /// <param name="theVar">Переменная, в которую слъется значение</param>
    /// <param name="theStrStatement">Значение, которое сольется</param>
    public PrintStatement(Varieable theVar, IStrValue theStrStatement)
    {
      _var = theVar;
      _strStatement = theStrStatement;
    }

    private Varieable _var;
    private IStrValue _strStatement;
  }


}
