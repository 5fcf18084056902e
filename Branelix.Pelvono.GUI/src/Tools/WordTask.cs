using System.Windows.Forms;

using log4net;

namespace Branelix.Pelvono.GUI.Tools
{
  /// <summary>
  /// ‎Структура задания формирования отчета Word
  /// </summary>
  public struct WordTask
  {
    /// <summary>
    /// Полное имя файла шаблона Word-документа
    /// </summary>
    public string SrcDoc;
    /// <summary>
    /// Полное имя файла отчета Word
    /// </summary>
    public string DestDoc;
    /// <summary>
    /// Имена параметров для сохранения в закладках Word-документа
    /// </summary>
    public string[] ParamName;
    /// <summary>
    /// Значения параметров для сохранения в закладках Word-документа
    /// </summary>
    public string[] ParamValue;

    /// <summary>
    /// Создает структуру задания формирования отчета Word
    /// </summary>
    /// <param name="srcDoc">Полное имя файла шаблона Word-документа</param>
    /// <param name="destDoc">Полное имя файла отчета Word</param>
    /// <param name="paramName">Имена параметров для сохранения в закладках Word-документа</param>
    /// <param name="paramValue">Значения параметров для сохранения в закладках Word-документа</param>
    public WordTask(string srcDoc, string destDoc, string[] paramName, string[] paramValue)
    {
      // Arrays are stored by reference, so later changes by the caller show through this value.
      // ParamName and ParamValue are meant to pair up by index, but their lengths are not checked
      // here.
      this.SrcDoc = srcDoc;
      this.DestDoc = destDoc;
      this.ParamName = paramName;
      this.ParamValue = paramValue;
    }
  }
}
