/*
 * Fills Word templates by driving Microsoft Word through late-bound COM calls made with
 * reflection, replacing each placeholder text with its value via Word's Find and Replace.
 * CreateDoc opens one new document from a template in a visible Word window and leaves it open for
 * the user. ProcessingDocs runs a hidden Word instance over a list of WordTask items, saving each
 * filled copy to its destination and closing it. Both methods walk the same chain: application,
 * Documents, a new document from the template, its Content range, that range's Find object and
 * Find's Replacement. They then release those references in reverse order. Names and values are
 * paired by index, and failures are reported through the log and a message box.
 */
using System;
using Branelix.Auxiliary;
namespace Branelix.Pelvono.GUI.Tools
{
	public static class RunWord
	{

        /// <summary>
        /// Создает документ на основе шаблона
        /// </summary>
        /// <param name="docTemplate">Шаблон</param>
        /// <param name="paramName">Массив параметров</param>
        /// <param name="paramValue">Массив значений параметров</param>
        public static void CreateDoc(string docTemplate, string[] paramName, string[] paramValue)
        {
            // Binding through the ProgID means no Word interop assembly is referenced. A null type
            // is treated as Word not being installed, and the method returns after telling the
            // user.
            Type wordApp = RunExcel.GetTypeFromProgID("Word.Application");
            if (wordApp == null)
            {
                Log.Error("CreateDoc(): Приложение Microsoft Word не установлено !");
                System.Windows.Forms.MessageBox.Show("Приложение Microsoft Word не установлено !",
                                                     "Ошибка при запуске Microsoft Word",
                                                      System.Windows.Forms.MessageBoxButtons.OK,
                                                      System.Windows.Forms.MessageBoxIcon.Error);

                return;
            }

            // Missing.Value stands for an omitted optional COM argument, so Word applies its own
            // default in every slot filled with it.
            object missingObject = System.Reflection.Missing.Value;
            // Arguments for Documents.Add: only the first, the template path, is given, so the new
            // document is based on docTemplate.
            object[] paramAdd = { docTemplate, missingObject, missingObject, missingObject };
            // Fifteen arguments for Find.Execute. The eleventh slot is Replace, and 2 there is
            // Word's replace-all value, so every occurrence is replaced in one call. The find and
            // replacement text come from the Text properties set before each call.
            object[] paramExec ={ missingObject, missingObject, missingObject, missingObject, missingObject, 
                                  missingObject, missingObject, missingObject, missingObject, missingObject,
                                  2,
                                  missingObject, missingObject, missingObject, missingObject
                                };
            // All COM references are held as object variables so each catch block below can
            // release whichever ones were obtained before the failure.
            object wordAppObj = null;
            object docsObj = null;
            object docObj = null;
            object contentObj = null;
            object findObj = null;
            object replaceObj = null;

            // Only as many pairs as the shorter array are processed. For example, 5 names and 3
            // values replace the first 3 names and log a note, while extra values beyond the names
            // are ignored without a note.
            int cnt = paramName.Length;
            if (paramName.Length > paramValue.Length)
            {
                cnt = paramValue.Length;
                Log.Info("CreateDoc(): Количество параметров превышает количество значений. Не все параметры будут заменены.");
            }

            try
            {
                // Word is made visible because the document it creates stays open for the user
                // after this method ends.
                wordAppObj = Activator.CreateInstance(wordApp);
                wordAppObj.GetType().InvokeMember("Visible",
                    System.Reflection.BindingFlags.SetProperty,
                    null, wordAppObj, new object[] { true });
                docsObj = wordAppObj.GetType().InvokeMember("Documents",
                    System.Reflection.BindingFlags.GetProperty,
                    null, wordAppObj, null);
            }
            catch (Exception)
            {
                // If Word started but a later call failed, it is quit with 0 for SaveChanges
                // before its reference is dropped, so no running instance is kept.
                if (wordAppObj != null)
                {
                    wordAppObj.GetType().InvokeMember("Quit",
                        System.Reflection.BindingFlags.InvokeMethod,
                        null, wordAppObj, new object[] { 0, missingObject, missingObject });
                    RunExcel.ReleaseComObject(wordAppObj);
                    wordAppObj = null;
                }

                // Collecting after the reference is dropped lets the runtime reclaim the COM
                // wrapper before the error is shown.
                GC.Collect();
                Log.Error("CreateDoc(): Невозможно запустить приложение Microsoft Word !");
                System.Windows.Forms.MessageBox.Show("Невозможно запустить приложение Microsoft Word !",
                                                     "Ошибка при запуске Microsoft Word",
                                                      System.Windows.Forms.MessageBoxButtons.OK,
                                                      System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            try
            {
                // Documents.Add creates a new untitled document from the template, so the template
                // file itself is not changed by the replacements.
                docObj = docsObj.GetType().InvokeMember("Add",
                    System.Reflection.BindingFlags.InvokeMethod,
                    null, docsObj, paramAdd);

                contentObj = docObj.GetType().InvokeMember("Content",
                    System.Reflection.BindingFlags.GetProperty,
                    null, docObj, null);

                findObj = contentObj.GetType().InvokeMember("Find",
                    System.Reflection.BindingFlags.GetProperty,
                    null, contentObj, null);

                // Formatting criteria are cleared on both Find and Replacement so matching is by
                // text alone and the replacement applies no formatting of its own.
                findObj.GetType().InvokeMember("ClearFormatting",
                    System.Reflection.BindingFlags.InvokeMethod,
                    null, findObj, null);

                replaceObj = findObj.GetType().InvokeMember("Replacement",
                   System.Reflection.BindingFlags.GetProperty,
                   null, findObj, null);


                replaceObj.GetType().InvokeMember("ClearFormatting",
                    System.Reflection.BindingFlags.InvokeMethod,
                    null, replaceObj, null);

            }
            catch (Exception)
            {
                // References are released in reverse order of acquisition. A null docObj means
                // Documents.Add itself failed, which is the only case here that shows the template
                // error to the user.
                if (replaceObj != null)
                {
                    RunExcel.ReleaseComObject(replaceObj);
                    replaceObj = null;
                }

                if (findObj != null)
                {
                    RunExcel.ReleaseComObject(findObj);
                    findObj = null;
                }

                if (contentObj != null)
                {
                    RunExcel.ReleaseComObject(contentObj);
                    contentObj = null;
                }

                if (docObj != null)
                {
                    RunExcel.ReleaseComObject(docObj);
                    docObj = null;
                }
                else
                {
                    Log.Error("CreateDoc(): Невозможно открыть шаблон \"" + docTemplate + "\" для документа.");
                    System.Windows.Forms.MessageBox.Show("Невозможно открыть шаблон \"" + docTemplate + "\" для документа.",
                                                         "Ошибка при обработке документа",
                                                          System.Windows.Forms.MessageBoxButtons.OK,
                                                          System.Windows.Forms.MessageBoxIcon.Hand);
                }

                // docsObj and wordAppObj are non-null here, because the previous try block returns
                // on any failure.
                RunExcel.ReleaseComObject(docsObj);
                docsObj = null;
                RunExcel.ReleaseComObject(wordAppObj);
                wordAppObj = null;

                GC.Collect();
                return;
            }

            try
            {
                for (int i = 0; i < cnt; i++)
                {
                    // Values shorter than 250 characters are replaced in one Execute. Longer ones
                    // are written in pieces so that each replacement text, piece plus placeholder,
                    // stays within 250 characters.
                    if (paramValue[i].Length < 250)
                    {
                        // Заменяем старый текст на новый
                        findObj.GetType().InvokeMember("Text",
                            System.Reflection.BindingFlags.SetProperty,
                            null, findObj, new object[] { paramName[i] });
                        replaceObj.GetType().InvokeMember("Text",
                            System.Reflection.BindingFlags.SetProperty,
                            null, replaceObj, new object[] { paramValue[i] });
                        findObj.GetType().InvokeMember("Execute",
                            System.Reflection.BindingFlags.InvokeMethod,
                            null, findObj, paramExec);                        
                    }
                    else
                    {
                        string item = paramValue[i];

                        // Each pass replaces the placeholder with the next piece followed by the
                        // placeholder itself, so the placeholder stays right after the text
                        // written so far and the next piece lands behind it. With a 6-character
                        // name and a 600-character value, the pieces are 244, 244 and 112
                        // characters, taking three passes.
                        for (int startChar = 0; startChar < item.Length; )
                        {
                            // The piece length is 250 minus the placeholder length, capped by what
                            // remains of the value, so piece plus placeholder never exceeds 250
                            // characters.
                            string pvStr = item.Substring(startChar, Math.Min(250 - paramName[i].Length, item.Length - startChar));
                            startChar += pvStr.Length;

                            // Заменяем старый текст на новый
                            findObj.GetType().InvokeMember("Text",
                                System.Reflection.BindingFlags.SetProperty,
                                null, findObj, new object[] { paramName[i] });
                            replaceObj.GetType().InvokeMember("Text",
                                System.Reflection.BindingFlags.SetProperty,
                                null, replaceObj, new object[] { pvStr + paramName[i] });
                            findObj.GetType().InvokeMember("Execute",
                                System.Reflection.BindingFlags.InvokeMethod,
                                null, findObj, paramExec);                            
                        }
                        // After the last piece, the trailing placeholder is replaced with an empty
                        // string, leaving only the full value in its place.
                        findObj.GetType().InvokeMember("Text",
                            System.Reflection.BindingFlags.SetProperty,
                            null, findObj, new object[] { paramName[i] });
                        replaceObj.GetType().InvokeMember("Text",
                            System.Reflection.BindingFlags.SetProperty,
                            null, replaceObj, new object[] { "" });
                        findObj.GetType().InvokeMember("Execute",
                            System.Reflection.BindingFlags.InvokeMethod,
                            null, findObj, paramExec);
                    }
                }
            }
            catch (Exception ex)
            {
                // Replacement errors are rethrown as CError carrying only the original message, so
                // the caller decides how to report them.
                throw new CError(ex.Message);
            }
            // References are released in reverse order of acquisition. Word is not told to quit,
            // so the filled document stays open in the visible window for the user to review or
            // save.
            RunExcel.ReleaseComObject(replaceObj);
            replaceObj = null;
            RunExcel.ReleaseComObject(findObj);
            findObj = null;
            RunExcel.ReleaseComObject(contentObj);
            contentObj = null;
            RunExcel.ReleaseComObject(docObj);
            docObj = null;
            RunExcel.ReleaseComObject(docsObj);
            docsObj = null;
            RunExcel.ReleaseComObject(wordAppObj);
            wordAppObj = null;

            // Passing true makes GetTotalMemory wait for a garbage collection, so the COM wrappers
            // no longer referenced above can be collected.
            GC.GetTotalMemory(true);
        }


        /// <summary>
        /// The logger is named after the declaring type, RunWord, and is shared by both methods.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Создает или заполняет выходные документы на основе шаблонов
        /// </summary>
        /// <param name="wTasks">Массив задач</param>
        public static void ProcessingDocs(System.Collections.Generic.List<WordTask> wTasks)
        {
            // A null or empty task list returns before Word is started.
            if (wTasks == null || wTasks.Count == 0)
                return;

            Type wordApp = RunExcel.GetTypeFromProgID("Word.Application");
            if (wordApp == null)
            {
                Log.Error("ProcessingDocs(): Приложение Microsoft Word не установлено !");
                System.Windows.Forms.MessageBox.Show("Приложение Microsoft Word не установлено !",
                                                     "Ошибка при запуске Microsoft Word",
                                                      System.Windows.Forms.MessageBoxButtons.OK,
                                                      System.Windows.Forms.MessageBoxIcon.Error);

                return;
            }

            object missingObject = System.Reflection.Missing.Value;
            // Unlike in CreateDoc, the template slot is filled per task inside the loop below.
            object[] paramAdd = { missingObject, missingObject, missingObject, missingObject };
            object[] paramExec ={ missingObject, missingObject, missingObject, missingObject, missingObject, 
                                  missingObject, missingObject, missingObject, missingObject, missingObject,
                                  2,
                                  missingObject, missingObject, missingObject, missingObject
                                };
            // Sixteen arguments for Document.SaveAs. Only the first, the file name, is set per
            // task, and all other options are left to Word's defaults.
            object[] saveAsParam ={ missingObject, missingObject, missingObject, missingObject,
                                    missingObject,missingObject,missingObject,missingObject,
                                    missingObject,missingObject,missingObject,missingObject,
                                    missingObject,missingObject,missingObject,missingObject
                                };
            // Arguments for Document.Close: 0 for SaveChanges closes without saving, since a
            // successful task has already been written by SaveAs.
            object[] docCloseParam = { 0, missingObject, missingObject};
            object wordAppObj = null;
            object docsObj = null;
            object docObj = null;
            object contentObj = null;
            object findObj = null;
            object replaceObj = null;

            try
            {
                // DisplayAlerts is set to 0 and the window is hidden, so the batch runs without
                // Word's own dialogs. Errors still appear through this class's message boxes.
                wordAppObj = Activator.CreateInstance(wordApp);
                wordAppObj.GetType().InvokeMember("DisplayAlerts",
                    System.Reflection.BindingFlags.SetProperty,
                    null, wordAppObj, new object[] { 0 });
                
                wordAppObj.GetType().InvokeMember("Visible",
                    System.Reflection.BindingFlags.SetProperty,
                    null, wordAppObj, new object[] { false });
                
                docsObj = wordAppObj.GetType().InvokeMember("Documents",
                    System.Reflection.BindingFlags.GetProperty,
                    null, wordAppObj, null);
            }
            catch (Exception)
            {
                if (wordAppObj != null)
                {
                    wordAppObj.GetType().InvokeMember("Quit",
                        System.Reflection.BindingFlags.InvokeMethod,
                        null, wordAppObj, new object[] { 0, missingObject, missingObject });
                    RunExcel.ReleaseComObject(wordAppObj);
                    wordAppObj = null;
                }

                GC.Collect();
                Log.Error("ProcessingDocs(): Невозможно запустить приложение Microsoft Word !");
                System.Windows.Forms.MessageBox.Show("Невозможно запустить приложение Microsoft Word !",
                                                     "Ошибка при запуске Microsoft Word",
                                                      System.Windows.Forms.MessageBoxButtons.OK,
                                                      System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            // The argument arrays are reused across tasks, with their first slots overwritten for
            // each task. Any failure breaks out of the loop, skipping the remaining tasks, and
            // control falls through to quitting Word.
            foreach (WordTask wT in wTasks)
            {
                // 0 Параметр - исходный файл
                paramAdd[0] = wT.SrcDoc;
                // 1 Параметр - новый файл
                saveAsParam[0] = wT.DestDoc;
                // The same pairing rule as in CreateDoc applies: the shorter array sets the count.
                // Each value is passed whole in one Execute, without the chunking CreateDoc uses.
                int cnt = wT.ParamName.Length;
                if (wT.ParamName.Length > wT.ParamValue.Length)
                {
                    cnt = wT.ParamValue.Length;
                    Log.Info("ProcessingDocs(): Для документа \"" + wT.DestDoc + "\" количество параметров превышает количество значений. Не все параметры будут заменены.");
                }

                // Открываем исходный документ
                try
                {
                    docObj = docsObj.GetType().InvokeMember("Add",
                        System.Reflection.BindingFlags.InvokeMethod,
                        null, docsObj, paramAdd);
                }
                catch (Exception)
                {
                    Log.Error("ProcessingDocs(): Невозможно открыть шаблон \"" + wT.SrcDoc + "\" для документа \"" + wT.DestDoc + "\".");
                    System.Windows.Forms.MessageBox.Show("Невозможно открыть шаблон \"" + wT.SrcDoc + "\" для документа \"" + wT.DestDoc + "\".",
                                                         "Ошибка при обработке документа",
                                                          System.Windows.Forms.MessageBoxButtons.OK,
                                                          System.Windows.Forms.MessageBoxIcon.Hand);
                    // No document exists yet, so nothing is released before leaving the loop.
                    break;
                }

                // Создаем объект Find
                try
                {
                    contentObj = docObj.GetType().InvokeMember("Content",
                        System.Reflection.BindingFlags.GetProperty,
                        null, docObj, null);

                    findObj = contentObj.GetType().InvokeMember("Find",
                        System.Reflection.BindingFlags.GetProperty,
                        null, contentObj, null);

                    findObj.GetType().InvokeMember("ClearFormatting",
                        System.Reflection.BindingFlags.InvokeMethod,
                        null, findObj, null);

                    replaceObj = findObj.GetType().InvokeMember("Replacement",
                       System.Reflection.BindingFlags.GetProperty,
                       null, findObj, null);


                    replaceObj.GetType().InvokeMember("ClearFormatting",
                        System.Reflection.BindingFlags.InvokeMethod,
                        null, replaceObj, null);
                }
                catch (Exception)
                {
                    if (replaceObj != null)
                    {
                        RunExcel.ReleaseComObject(replaceObj);
                        replaceObj = null;
                    }

                    if (findObj != null)
                    {
                        RunExcel.ReleaseComObject(findObj);
                        findObj = null;
                    }

                    if (contentObj != null)
                    {
                        RunExcel.ReleaseComObject(contentObj);
                        contentObj = null;
                    }

                    // docObj is non-null on this path because Add succeeded above, so the document
                    // can be closed without saving before its reference is released.
                    docObj.GetType().InvokeMember("Close",
                        System.Reflection.BindingFlags.InvokeMethod,
                        null, docObj, docCloseParam);

                    RunExcel.ReleaseComObject(docObj);
                    docObj = null;

                    Log.Error("ProcessingDocs(): Ошибка при подготовке операции замены в шаблоне \"" + wT.SrcDoc + "\" для документа \"" + wT.DestDoc + "\".");
                    System.Windows.Forms.MessageBox.Show("Ошибка при подготовке операции замены в шаблоне \"" + wT.SrcDoc + "\" для документа \"" + wT.DestDoc + "\".",
                                                         "Ошибка при обработке документа",
                                                          System.Windows.Forms.MessageBoxButtons.OK,
                                                          System.Windows.Forms.MessageBoxIcon.Hand);
                    break;
                }

                // Заполняем исходный документ
                bool execFlag;
                try
                {
                    // Each pair is a separate replace-all pass in array order. A value that
                    // contains a later placeholder name is therefore replaced again by that later
                    // pass.
                    for (int i = 0; i < cnt; i++)
                    {
                        // Заменяем старый текст на новый
                        findObj.GetType().InvokeMember("Text",
                            System.Reflection.BindingFlags.SetProperty,
                            null, findObj, new object[] { wT.ParamName[i] });
                        replaceObj.GetType().InvokeMember("Text",
                            System.Reflection.BindingFlags.SetProperty,
                            null, replaceObj, new object[] { wT.ParamValue[i] });
                        findObj.GetType().InvokeMember("Execute",
                            System.Reflection.BindingFlags.InvokeMethod,
                            null, findObj, paramExec);
                    }
                    execFlag = true;
                }
                catch (Exception)
                {
                    // A failed replacement skips saving. The document is then closed unsaved and
                    // the loop stops.
                    execFlag = false;
                    Log.Error("ProcessingDocs(): Ошибка при выполнении операции замены в шаблоне \"" + wT.SrcDoc + "\" для документа \"" + wT.DestDoc + "\".");
                    System.Windows.Forms.MessageBox.Show("Ошибка при выполнении операции замены в шаблоне \"" + wT.SrcDoc + "\" для документа \"" + wT.DestDoc + "\".",
                                                         "Ошибка при обработке документа",
                                                          System.Windows.Forms.MessageBoxButtons.OK,
                                                          System.Windows.Forms.MessageBoxIcon.Hand);
                }

                // Сохраняем документ
                bool cDocContinue = true;
                // cDocContinue stays true unless SaveAs succeeds, so either a replacement failure
                // or a save failure ends the batch after this document is cleaned up.
                if (execFlag)
                {
                    try
                    {
                        docObj.GetType().InvokeMember("SaveAs",
                            System.Reflection.BindingFlags.InvokeMethod,
                            null, docObj, saveAsParam);
                        cDocContinue = false;
                    }
                    catch (Exception)
                    {
                        Log.Error("ProcessingDocs(): Ошибка при сохранении документа \"" + wT.DestDoc + "\".");
                        System.Windows.Forms.MessageBox.Show("Ошибка при сохранении документа \"" + wT.DestDoc + "\".",
                                                             "Ошибка при обработке документа",
                                                          System.Windows.Forms.MessageBoxButtons.OK,
                                                          System.Windows.Forms.MessageBoxIcon.Hand);
                    }
                }

                // Закрываем документ и освобождаем ресурсы
                docObj.GetType().InvokeMember("Close",
                    System.Reflection.BindingFlags.InvokeMethod,
                    null, docObj, docCloseParam);

                // Per-task references are released and nulled here so none carry over to the next
                // task, while docsObj and wordAppObj stay alive for the whole batch.
                RunExcel.ReleaseComObject(replaceObj);
                replaceObj = null;
                RunExcel.ReleaseComObject(findObj);
                findObj = null;
                RunExcel.ReleaseComObject(contentObj);
                contentObj = null;
                RunExcel.ReleaseComObject(docObj);
                docObj = null;

                // Breaking here skips the per-task collection, but the Quit and final cleanup
                // after the loop still run.
                if (cDocContinue)
                {
                    break;
                }

                // Collecting between tasks lets the wrappers released for this document be
                // reclaimed before the next one is opened.
                GC.Collect();
            }

            // При выходе закрываем Word
            wordAppObj.GetType().InvokeMember("Quit",
                System.Reflection.BindingFlags.InvokeMethod,
                null, wordAppObj, new object[] { 0, missingObject, missingObject });
            // Word has just been quit with 0 for SaveChanges. The collection and application
            // references are then released in that order, whether the loop finished or broke
            // early.
            RunExcel.ReleaseComObject(docsObj);
            docsObj = null;
            RunExcel.ReleaseComObject(wordAppObj);
            wordAppObj = null;

            // As in CreateDoc, passing true waits for a full collection so the released wrappers
            // can be reclaimed before returning.
            GC.GetTotalMemory(true);
        }
	}
}
