namespace Branelix.Pelvono.GUI.Reports
{
  public class LetStatement: IStatement
  {
    /// <summary>
    /// Отрабатывает оператор let
    /// </summary>
    /// <returns>Всегда null</returns>
    public VarValue Process()
    {
    // сливаем констатный элемент в переменную, на которую указывает левая часть
      _resultVar.Value = _strStatement.GetValue();
      return null;
    }

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="theVar">Переменная, куда выполняется присвоение</param>
    /// <param name="theStatement">Константа, которая присваивается переменной</param>
    public LetStatement(Varieable theVar, IStrValue theStatement)
    {
      _resultVar = theVar;
      _strStatement = theStatement;
    }

    private Varieable _resultVar;
    private IStrValue _strStatement;
  }
}
