/*
 * Keeps the application's navigation tree together with the offline flag, the last workspace id
 * and the current filter settings, and persists all of it through XmlSerializer. Save serializes
 * once, zips the XML into a string, and writes that string to a local data file and then to the
 * user's row in FRC_UserSettings. Load reads from the file or from the database according to the
 * login settings, and falls back to the plain default config file. Each deserialized instance then
 * has its tasks folder rebuilt from the database, its instrument and metric children hidden and
 * its nodes initialized, in that order. A linked WinForms TreeView shows the visible top-level
 * nodes and supplies the selection used by the task lookups.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Branelix.Auxiliary;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using static Branelix.Pelvono.GUI.ClientViews.DataManager;
using Branelix.Pelvono.GUI.Container;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Pelvono.GUI.Tools;
using log4net;
using System.Windows.Forms;
using System.Collections.Generic;
using std = System.Collections;

namespace Branelix.Pelvono.GUI.SystemStateTree
{
    [Serializable]
    public class SystemState
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set through TreeRoot, which also gives the root a back-reference to this state; most
        /// methods here use it without a null check.
        /// </summary>
        private SystemStateNode _mRoot = null;

        [XmlElement]
        public bool IsOffLine = false;

        [XmlElement]
        public Guid LastWorkspaceGuid = Guid.Empty;

        [XmlIgnore]
        private TreeView _visualTree = null;

        [XmlElement]
        public CurrentSettings CurrentSettings = new CurrentSettings();

        public static SystemState Load()
        {
            SystemState res = null;

            try
            {
                // Any exception from the chosen source is swallowed; below, it is handled the same
                // way as a null result from either source.
                if (GlobalSettings.LoadMethod == Dialogs.LoginSettings.LoadMethodEnum.LocalFile)
                    //если загружать дерево из файла 
                    res = LoadFromXml();
                else
                    //иначе загружать дерево из БД 
                    res = LoadFromDb();
            }
            catch (Exception)
            {
            }
            // The default config is read as plain, unzipped XML; because LoadFromXml returns null
            // on failure, Load can still return null if this file also fails.
            if (res == null)
            {
                res = LoadFromXml(GlobalSettings.DefaultConfigFile, false);
            }

            return res;
        }

        public void Save()
        {
            try
            {
                // Serialized once, so the file and the database receive identical content; if
                // writing the file throws, the database save is skipped and the error is only
                // logged.
                string serialized = ToZip();
                SaveToXml(serialized);
                SaveToDB(serialized);
            }
            catch (Exception e)
            {
                Log.Error("SystemState.Save: " + e.Message);
                Log.Error(e);
            }
        }

        private static SystemState LoadFromXml()
        {
            // The working data file holds the zipped form that SaveToXml writes.
            return LoadFromXml(GlobalSettings.DataFileFull, true);
        }

        private static SystemState LoadFromXml(string aFile, bool isZiped)
        {
            try
            {
                Log.Debug("SystemState.LoadFromXml: " + aFile);
                // The whole file is read as text; any read or parse failure is logged and turned
                // into a null result.
                TextReader r = new StreamReader(aFile);
                var content = r.ReadToEnd();
                r.Close();
                if (isZiped)
                    return FromZip(content);
                return FromXml(content);
            }
            catch (Exception e)
            {
                String msg = "SystemState.LoadFromXml: " + e.Message;
                Log.Error(msg);
            }
            return null;

        }

        private static SystemState LoadFromDb()
        {
            // Rows for the current user are ordered newest first by the integer date and time
            // columns that SaveToDB writes.
            var alreadyXMLSelected = new SqlBranch(
                $"SELECT UserID, UserXML FROM FRC_UserSettings WHERE USERID = {GlobalSettings.UserId} ORDER BY updDate DESC, updTime DESC, USERID DESC",
                new[] {"UserID", "UserXML"},
                new[] {typeof (int), typeof (string)});

            Log.Debug("(!alreadyXMLSelected): " + alreadyXMLSelected.Sql);
            var result = ZalsazoDbConnector.GetInstance().SendRequest(new XmlRequest(
                new[] {alreadyXMLSelected},
                GlobalSettings.UniversalFormId));
            // The stored value is unwrapped from its CLOB form before unzipping; an empty result
            // means nothing usable was stored, so null is returned and Load falls back.
            string content = DumpProvider.UnWrapFromClob((string) result.HashTable["UserXML"]);

            if (content == "")
            {
                Log.Error("В БД нет данных или данные повреждены! DumpProvider.UnWrapFromClob вернул пустую строку.");
                return null;
            }
            return FromZip(content);
        }

        private string ToZip()
        {
            // The raw XML bytes are also dumped to a file in the startup folder before being
            // zipped into the string that both save targets receive.
            XmlSerializer serializer = new XmlSerializer(typeof (SystemState));
            var mszXml = new MemoryStream();
            serializer.Serialize(mszXml, this);
            Dump(mszXml.ToArray());
            string result = DumpProvider.Zip(mszXml.ToArray());
            mszXml.Close();
            return result;
        }



        private static Stream GenerateStreamFromString(string s)
        {
            // The writer is flushed but not disposed, because disposing it would close the stream;
            // the position is reset to 0 so the deserializer reads from the start.
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        private static SystemState FromXml(string xml)
        {
            Stream xmlStream = GenerateStreamFromString(xml);
            var serializer = new XmlSerializer(typeof (SystemState));
            var res = (SystemState) serializer.Deserialize(xmlStream);
            // Tasks are rebuilt from the database before PreprocessTree and Initialize run, so
            // both see the fresh task nodes rather than the serialized ones; FromZip uses the same
            // order.
            res.TasksFromDb();
            PreprocessTree(res);
            res.Initialize();
            return res;
        }

        private static SystemState FromZip(string zipped)
        {
            // The unzipped bytes are also dumped to the startup folder, so that file holds the
            // last XML loaded or saved.
            byte[] unzipped = DumpProvider.UnZip(zipped);
            var memStream = new MemoryStream(unzipped);
            Dump(unzipped);
            var serializer = new XmlSerializer(typeof (SystemState));
            var collection = (SystemState) serializer.Deserialize(memStream);
            collection.TasksFromDb();
            PreprocessTree(collection);
            collection.Initialize();
            return collection;
        }

        private void SaveToXml(string zipped)
        {
            // Overwrites the data file with the zipped text on every call.
            TextWriter w = new StreamWriter(GlobalSettings.DataFileFull);
            w.Write(zipped);
            w.Close();
            Log.Info("cохранили в файл: " + GlobalSettings.DataFileFull);
        }

        private void SaveToDB(string zipped)
        {
            DateTime moment = DateTime.Now;
            // Time and date are packed as decimal digits: 14:05:09 gives 140509, and the date
            // becomes YYYYMMDD. This matches the ordering used in LoadFromDb.
            int time = moment.Hour*10000 + moment.Minute*100 + moment.Second;
            int day = moment.Year*10000 + moment.Month*100 + moment.Day;

            try
            {
                // The insert covers a user who has no row yet; a DbXmlRequestError, such as one
                // caused by an existing row, is logged and ignored.
                ZalsazoDbConnector.GetInstance().ExecuteQueries(new[]
                {
                    "INSERT INTO FRC_UserSettings (UserID, UserXML, updDate, updTime) " +
                    string.Format("VALUES ({0}, {1}, {2}, {3})", GlobalSettings.UserId, DumpProvider.WrapIntoClob(zipped), day, time)
                });
            }
            catch (DbXmlRequestError dbReqError)
            {
                //skip first insert error
                Log.Error(dbReqError);
            }

            // The update runs in every case and sets all rows of this user to the new content, so
            // the end result is the same whether or not the insert succeeded.
            var xmlSelected = new SqlBranch(
                string.Format(
                    "UPDATE FRC_UserSettings SET UserXML = {0}, updTime = {1}, updDate = {2} ",
                    DumpProvider.WrapIntoClob(zipped), time, day) +
                string.Format("WHERE UserID = {0}",GlobalSettings.UserId));
            Log.Info("Посылаем настройки на сервер БД");
            var sdbc = ZalsazoDbConnector.GetInstance();
            try
            {
                sdbc.SendSilentRequest(new XmlRequest(xmlSelected, GlobalSettings.UniversalFormId));
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        private static void Dump(byte[] xmlBytes)
        {
            // The file name is always the same, so the file is overwritten on each call.
            string fileToSave = Path.Combine(GlobalSettings.StartupPath, "@state.xml");
            Log.Debug("[savefile] StateTree XML is dumped to " + fileToSave);
            var fs = File.Create(fileToSave);
            fs.Write(xmlBytes, 0, xmlBytes.GetLength(0));
            fs.Close();
        }

        private void TasksFromDb()
        {
            // The tasks folder is created under the root when missing and then emptied, so this
            // method replaces all serialized task nodes with the database's current list.
            SystemStateNode sourceNode = FindByGuid(GlobalSettings.TasksGuid);
            if (sourceNode == null)
            {
                sourceNode = new SystemStateNode("Задания")
                {
                    Id = GlobalSettings.TasksGuid
                };
                TreeRoot.AddNode(sourceNode);
            }
            sourceNode.DeleteChildNodes();

            // A failure to read the tasks table is not caught here and propagates to the caller.
            DataTable clientTasks = ClientViews.DataManager.DataFactory.GetTasksTable(GlobalSettings.UserId);

            var allIds = new List<int>();
            for (int i = 0; i < clientTasks.Rows.Count; i++)
                allIds.Add((int)clientTasks.Rows[i]["TASKID"]);
            // Ids are sorted ascending, so task nodes appear in id order whatever the row order of
            // the table.
            allIds.Sort();

            foreach (int id in allIds)
            {
                try
                {
                    var taskData = new TaskData(id);

                    // An empty task name falls back to the caption "Name"; the scalar params keep
                    // the task id as an invariant-culture string.
                    var taskNode = new SystemStateNode(taskData.Name.Length > 0 ? taskData.Name : "Name")
                    {
                        Visible = true,
                        EtalonParams = new ScalarParams(id.ToString(CultureInfo.InvariantCulture)),
                        ImageIndex = 18,
                        Id = taskData.NodeId
                    };

                    // Graph, table and signal children are attached before the task node is added
                    // to the folder.
                    taskNode.AddGraphNodes(taskData);
                    taskNode.AddTablesNodes(taskData);

                    taskNode.AddSignalsNodes(id, taskData);

                    sourceNode.AddNode(taskNode);
                }
                catch (Exception e)
                {
                    // A failure for one task is logged and that task is left out; the remaining
                    // ids are still processed.
                    Log.Error("SystemState.TasksFromDb" + e.Message);
                    Log.Error(e);
                } 
            }
        }

        public void TasksOnChanges()
        {
            // Because the rebuild clears the folder first, tasks removed from the database also
            // disappear from the tree.
            TasksFromDb();
        }

        public void TasksOnSelect(int taskId)
        {
            // Needs LinkToTreeViewAdv to have been called first; the first task whose id matches
            // becomes the selected visual node, and no match leaves the selection unchanged.
            SystemStateNode sourceNode = TreeRoot.FindByGuid(GlobalSettings.TasksGuid);

            foreach (SystemStateNode taskNode in sourceNode.Nodes)
            {
                if (taskNode.GetTaskId() == taskId)
                {
                    _visualTree.SelectedNode = taskNode.VisualNode;
                    break;
                }
            }
        }

        static void PreprocessTree(SystemState tree)
        {
            // Only top-level folders are checked; the children of the instruments and metrics
            // folders are hidden, not removed.
            foreach (SystemStateNode node in tree.TreeRoot.Nodes)
            {
                if(node.Id == GlobalSettings.InsrumentsGuid  || node.Id == GlobalSettings.MetricsGuid)
                {
                    foreach(SystemStateNode childNode in node.Nodes)
                        childNode.Visible = false;
                }
            }
        }

        [XmlElement(typeof (SystemStateNode))]
        public SystemStateNode TreeRoot
        {
            get { return _mRoot; }
            set
            {
                // XmlSerializer calls this setter during deserialization, so the loaded root is
                // linked back to this instance before the post-processing steps run; a null value
                // throws here.
                _mRoot = value;
                _mRoot.StateTree = this;
            }
        }

        /// <summary>
        /// перевод в отображаемый вид после загрузки
        /// </summary>

        public void Initialize()
        {
            // Delegates to the root; FromXml and FromZip call it as the last step, after the task
            // rebuild and the hiding step.
            _mRoot.Initialize();
        }

        ~SystemState()
        {
            _mRoot = null;
        }

        public SystemStateNode FindByGuid(Guid nodeGuid)
        {
            // Searches from the root; callers such as ClientGroupsLoaderAuxiliary treat a null
            // result as a missing node.
            return _mRoot.FindByGuid(nodeGuid);

        }

        public void DeleteNode(SystemStateNode nodeToDelete)
        {
            _mRoot.DeleteNode(nodeToDelete);
        }

        public void LinkToTreeViewAdv(TreeView tree)
        {
             _visualTree = tree;
            // The view is filled right away, so linking again simply rebuilds it.
            SynchonizeToTreeViewAdv();
        }

        public void SynchonizeToTreeViewAdv()
        {
            if (_visualTree == null) return;

            // The view is cleared first, so when there is no root it is left empty.
            _visualTree.Nodes.Clear();

            if (_mRoot == null) return;

            std.IEnumerator sNode = _mRoot.Nodes.GetEnumerator();

            while (sNode.MoveNext())
            {
                SystemStateNode nextNode = (SystemStateNode) sNode.Current;

                if (nextNode == null) continue;
                // Hidden top-level nodes get no TreeNode; each visible node fills its own
                // TreeNode, including any children that FillVisualNode adds.
                if (!nextNode.Visible) continue;

                TreeNode VisNode = new TreeNode();
                nextNode.FillVisualNode(VisNode);
                _visualTree.Nodes.Add(VisNode);
            }
        }

        /// <summary>
        /// Определяет выбранный в дереве узел.
        /// </summary>
        private SystemStateNode GetCurrentNode()
        {
            TreeNode visNode = _visualTree.SelectedNode;
            if (visNode == null)
                return null;

            // Expects each TreeNode's Tag to hold its SystemStateNode; a Tag of another type
            // throws InvalidCastException.
            return (SystemStateNode) visNode.Tag;
        }

        /// <summary>
        /// Определяет выбранное задание в дереве
        /// или null, если не выбран
        /// null передавать не стоит.
        /// Возвращает null, если NOT OK!!
        /// </summary>
        public SystemStateNode GetCurrentTaskNode(SystemStateNode curNode)
        {
            if (curNode == null)
                return null;

            try
            {
                // Only direct children of the tasks folder count as tasks: the node passed in is
                // returned when it is a task itself, otherwise the task that contains it is
                // returned.
                SystemStateNode sourceNode = _mRoot.FindByGuid(GlobalSettings.TasksGuid);
                if (sourceNode.Nodes == null)
                    return null;
                std.IEnumerator sNode = sourceNode.Nodes.GetEnumerator();
                while (sNode.MoveNext())
                {
                    SystemStateNode taskNode = (SystemStateNode) sNode.Current;
                    if (taskNode == curNode)
                    {
                        return curNode;
                    }
                    if (taskNode != null && taskNode.ContainsNode(curNode))
                    {
                        return taskNode; // Нашли!
                    }
                }
            }
            catch
            {
                // Any exception, such as one from a missing tasks folder, yields null, the same as
                // a node that lies outside every task.
                return null;
            }
            return null;
        }

        public SystemStateNode GetCurrentTaskNodeById(int id)
        {
            try
            {
                SystemStateNode sourceNode = _mRoot.FindByGuid(GlobalSettings.TasksGuid);
                if (sourceNode.Nodes == null)
                    return null;
                std.IEnumerator sNode = sourceNode.Nodes.GetEnumerator();
                while (sNode.MoveNext())
                {
                    SystemStateNode taskNode = (SystemStateNode) sNode.Current;
                    // The first task whose id matches is returned, and the search stops there.
                    if (taskNode != null && taskNode.GetTaskId() == id)
                    {
                        return taskNode; // Нашли!
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Определяет выбранное задание в дереве
        /// или null, если не выбран
        /// </summary>
        public SystemStateNode GetCurrentTaskNode()
        {
                // Returns null both when nothing is selected and when the selection lies outside
                // the tasks folder; a linked view is required.
                SystemStateNode curNode = GetCurrentNode();
                return GetCurrentTaskNode(curNode);
        }

        /// <summary>
        /// Removes the node's views from all workspaces
        /// </summary>
        /// <param name="nodeToDelete">Node</param>
        public void DeleteNodeViewsFromWorkspaces(SystemStateNode nodeToDelete)
        {
            // The workspaces folder is required; without it the user sees an error message and a
            // CError is thrown.
            SystemStateNode ws = TreeRoot.FindByGuid(GlobalSettings.WorkspacesGuid);

            if (ws == null)
            {
                SystemMessage.ShowError("Возникла ошибка при работе с конфигурацией программы!");
                throw new CError("Логическая ошибка: отсутствует обязательное поле в дереве (WorkSpaceNode)");
            }
            //проходим по всем рабочим областям
            for (int wi = 0; wi < ws.Nodes.Count; wi++)
            {
                SystemStateNode workSpace = ((SystemStateNode) ws.Nodes[wi]);
                // The workspace whose Id equals LastWorkspaceGuid has the control removed from the
                // main container; every other workspace has it removed from its stored params,
                // which must be WorkspaceParams for the cast to succeed.
                if (workSpace.Id == LastWorkspaceGuid)
                    GlobalSettings.MUserInterface.MainContainer.DelControl(nodeToDelete.Id);
                else
                    ((WorkspaceParams) workSpace.Params).RemoveControl(nodeToDelete.Id, true);
            }
        }
    }
}
