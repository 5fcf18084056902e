using System;

namespace Branelix.Pelvono.GUI.Reports
{
  /// <summary>
  /// Класс, осуществляющий парсинг файла с последовательностью определений (и их реализаций) подставляемых по интерфейсу
  /// полей отечтов.
  /// </summary>
  internal class PostParser
  {
    /// <summary>
    /// Метод, осуществляющий парсинг. 
    /// </summary>
    /// <param name="lines">Строки файла.</param>
    /// <returns>Всегда "true".</returns>
    public bool ParseFile(string[] lines)
    {
      int curr = 0;
      while (curr < lines.GetLength(0))
      {
        string line = lines[curr].Trim();
        if (line == "")
        {
          curr++;
          continue;
        }
        // Lines starting with "////" are comments.
        if (line.StartsWith("////"))
        {
          curr++;
          continue;
        }

        ParseLine(line);
        curr++;
      }

      return true;
    }

    /// <summary>
    /// Метод, отвечающий за парсинг одной строки.
    /// </summary>
    /// <param name="line">Строка, подлежащая парсингу.</param>
    private void ParseLine(string line)
    {
    }
  }
}
