using System;
using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.Tools
{
    /// <summary>
    /// Работает с системными сообщениями
    /// </summary>
    public class SystemMessage
    {
        /// <summary>
        /// Отображает пользователю ошибку по указанному тексту
        /// </summary>
        public static void ShowError(string text)
        {
            // Exceptions from showing the box are written to the console, so this method never
            // throws.
            try
            {
                MessageBox.Show(text + "\nОбратитесь к разработчику!", "Возникла ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)
            {
                Console.Write(e);
            }
        }

        /// <summary>
        /// Вопрос Повторить попытку или нет
        /// </summary>
        /// <param name="text">Текст спроса при ошибке</param>
        /// <returns></returns>
        public static DialogResult RetryOnError(string text)
        {
            // Returns Retry or Cancel. The caller decides whether to repeat the operation.
            return MessageBox.Show(text + " Повторить попытку?", "Невозможно произвести операцию",
                                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
        }
        /// <summary>
        /// Вывод сообщения
        /// </summary>
        /// <param name="text">Текст выводимого сообщения</param>
        public static void Post(string text)
        {
            // Information-only dialog with a single OK button.
            MessageBox.Show(text, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        /// <summary>
        /// Вывод вопроса
        /// </summary>
        /// <param name="question">Текст к вопросу</param>
        public static DialogResult Question(string question)
        {
            // Returns Yes or No. There is no Cancel, so closing the box cannot return Cancel.
            return MessageBox.Show(question, "Вопрос системы", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

    }
}
