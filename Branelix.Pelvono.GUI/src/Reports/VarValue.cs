namespace Branelix.Pelvono.GUI.Reports
{
  /// <summary>
  /// Содержит информацию о переменной и ее значении
  /// </summary>
  public class VarValue
  {
    public string Var;
    public string Value;

    public VarValue(string varName, string varVal)
    {
      Var = varName;
      Value = varVal;
    }
  }
}
