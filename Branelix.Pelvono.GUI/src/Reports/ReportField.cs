namespace Branelix.Pelvono.GUI.Reports
{
  /// <summary>
  /// Представление одного параметра (поля) отчета для сдачи значений в усл. форматировании в визуальные элементы отчетов.
  /// </summary>
  public sealed class ReportField
	{
    private string _field;

    /// <summary>
    /// Наименование параметра (без специальных символов).
    /// </summary>
    public string Field
    {
      get { return _field; }
    }

    private string _raw;

    /// <summary>
    /// Неотформатированное значение параметра.
    /// </summary>
    public string Raw
    {
      get { return _raw; }
    }

    private string _value;

    /// <summary>
    /// Форматированное значение парамета.
    /// </summary>
    public string Value
    {
      get { return _value; }
    }

    /// <summary>
    /// Создает новый параметр отчета, соответсвенно заданный.
    /// </summary>
    public ReportField(string field, string raw, string value)
    {
      _field = field;
      _raw = raw;
      _value = value;
    }
	}
}
