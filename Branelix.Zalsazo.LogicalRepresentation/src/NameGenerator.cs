using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelix.Zalsazo.LogicalRepresentation
{
    /// <summary>
    /// Представляет методы для работы с именами
    /// </summary>
    public static class NameGenerator
    {
        /// <summary>
        /// Возвращает только целевую часть имени, если имя перегружено то останется только полезная часть
        /// </summary>
        /// <param name="name">Имя которое надо обрезать</param>
        /// <returns>Целевая часть имени</returns>
        public static string Truncate(string name)
        {
            if (string.IsNullOrEmpty(name)) return name; // Если имя пустое то нечего и обрезать

            // Scans from the end past trailing digits; i ends one past the last non-digit.
            int i = name.Length - 1;
            for (; i >= 0; i--)
                if (!char.IsDigit(name[i]))
                {
                    // Step back to the first digit of the numeric tail.
                    i++;
                    break;
                }
            // Example: "Task 12" becomes "Task"; an all-digit name leaves i at -1 and returns it
            // unchanged, and a name with no trailing digits leaves i equal to Length and is also
            // returned unchanged.
            return i >= 0 && i < name.Length ? name.Remove(i).TrimEnd() : name;
        }

        /// <summary>
        /// Сгенерировать уникальное имя
        /// </summary>
        /// <param name="names">Список имён среди которых имя необходимо найти уникальное</param>
        /// <param name="preferredName">Желательное имя</param>
        /// <returns>Уникальное имя, либо желательное либо искотерированное из желательного</returns>
        public static string Generate(IEnumerable<string> names, string preferredName)
        {
            // Without a separator, "Task" collides into "Task1", "Task2" and so on.
            return Generate(names, preferredName, "");
        }

        /// <summary>
        /// Сгенерировать уникальное имя
        /// </summary>
        /// <param name="names">Список имён среди которых имя необходимо найти уникальное</param>
        /// <param name="preferredName">Желательное имя</param>
        /// <param name="separator">Разделитель между именем и номером в случае если имя буедт иметь вид</param>
        /// <returns>Уникальное имя, либо желательное либо искотерированное из желательного</returns>
        public static string Generate(IEnumerable<string> names, string preferredName, string separator)
        {
            // Only names must be non-null; a null or empty preferred name is replaced by
            // "Unnamed".
            if (names == null)
                throw new ArgumentNullException("names");

            if (string.IsNullOrEmpty(preferredName))
                preferredName = "Unnamed";

            string name = preferredName;

            // Materialized once so a lazy sequence is not re-enumerated for every candidate.
            string[] n = names as string[] ?? names.ToArray();

            // Suffixes start at 1; with "A" and "A_1" taken and separator "_", the result is
            // "A_2". Cost is quadratic in the number of collisions.
            for (int i = 0; Contains(n, name); i++)
                name = preferredName + separator + (i + 1);

            return name;
        }

        /// <summary>
        /// Быстрый ллиниейный поиск имени по списку, условие поиска - полное соответвие
        /// </summary>
        /// <param name="names">список имён</param>
        /// <param name="name">искомое имя</param>
        /// <returns>Результат поиска</returns>
        private static bool Contains(IEnumerable<string> names, string name)
        {
            // Ordinal, case-sensitive comparison, so "task" does not collide with "Task".
            foreach (string n in names)
            {
                if (n == name)
                    return true;
            }
            return false;
        }
    }
}
