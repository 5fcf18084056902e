/*
 * Defines one node of a serializable tree that describes a monitoring workspace: each node carries
 * a name, an icon index, parameters and the names of a data type and a viewer type, and may hold
 * child nodes. After XML loading, Initialize walks the tree, builds each node's data object by
 * reflection from its type name and prunes table children with no data columns. FillVisualNode
 * mirrors visible nodes into WinForms TreeNodes, and later additions and removals are pushed to
 * the on-screen tree through the panel tree's Invoke. Task-specific builders query the database
 * for table and metric metadata and assemble signal, table and chart nodes whose SQL and column
 * descriptions come from those answers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Branelix.Auxiliary;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Pelvono.GUI.Container.Viewers;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.SystemStateTree.Data;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Tools.Components.TableControl;
using log4net;

namespace Branelix.Pelvono.GUI.SystemStateTree
{
    /// <summary>
    /// Saved and loaded with XmlSerializer; members marked XmlIgnore (the state tree, the parent
    /// and the data object) are rebuilt at run time, the parent by Initialize and AddNode.
    /// </summary>
    [Serializable]
    public class SystemStateNode
    {
        /// <summary>
        /// Set only by PutDataToVisualNode; stays null while the node is not shown, and several
        /// methods use that null to skip UI updates.
        /// </summary>
        private TreeNode _mVisualNode;

        private int _mRefreshTime;

        /// <summary>
        /// на всякий случай генерим guid тут, 
        /// а вообще в XmlDeserialize (в SystemState) он гарантированно заново генерится
        /// </summary>
        [XmlElement("ID")]
        public Guid Id;

        /// <summary>
        /// Shared by the whole tree: AddNode copies the parent's value into each new child, and
        /// DeleteNode uses it to clear workspace views.
        /// </summary>
        private SystemState _stateTree;

        public TreeNode VisualNode => _mVisualNode;

        /// <summary>
        /// Links both ways, since Tag points back to this node and the node remembers the TreeNode;
        /// a negative ImageIndex leaves the TreeNode's own image untouched.
        /// </summary>
        private void PutDataToVisualNode(TreeNode visualNode)
        {
            visualNode.Text = Name;
            if (ImageIndex >= 0)
            {
                visualNode.ImageIndex = ImageIndex;
                visualNode.SelectedImageIndex = ImageIndex;
            }
            visualNode.Tag = this;

            _mVisualNode = visualNode;
        }

        public void SetImageIndex(int newImageIndex)
        {
            ImageIndex = newImageIndex;
            // A node not shown yet takes the index when its visual node is filled.
            if (ImageIndex < 0 || VisualNode == null) return;
            // When the tree's handle exists and the caller is on another thread, the change is
            // marshalled to the UI thread; otherwise it is applied directly.
            if (VisualNode.TreeView.IsHandleCreated && VisualNode.TreeView.InvokeRequired)
            {
                VisualNode.TreeView.Invoke(new MethodInvoker(
                                             () =>
                                             {
                                                 VisualNode.ImageIndex = ImageIndex;
                                                 VisualNode.SelectedImageIndex = ImageIndex;
                                             }));
            }
            else
            {
                VisualNode.ImageIndex = ImageIndex;
                VisualNode.SelectedImageIndex = ImageIndex;
            }
        }
        
        /// <summary>
        /// Builds the visual subtree depth first; a hidden child is skipped along with all of its
        /// descendants, which therefore keep a null VisualNode.
        /// </summary>
        public void FillVisualNode(TreeNode visualNode)
        {
            PutDataToVisualNode(visualNode);

            if (_mNodes == null) return;
            foreach (SystemStateNode curNode in _mNodes)
            {
                if (curNode != null && curNode.Visible)
                {
                    TreeNode newNode = new TreeNode();
                    curNode.FillVisualNode(newNode);

                    visualNode.Nodes.Add(newNode);
                }
            }
        }

        [XmlAttribute]
        public int RefreshTime
        {
            get { return _mRefreshTime; }
            // During XML loading Data is still null, so the value is only stored; Initialize later
            // copies it into a newly created updatable data object.
            set
            {
                _mRefreshTime = value;
                if (Data != null)
                    if (_mData is Data.BaseUpdatableData) (_mData as Data.BaseUpdatableData).RefreshTime = value;
            }
        }

        private string _viewerTypeFullName = "";
        [XmlElement]
        public string ViewerTypeFullName
        {
            get
            {
                // Remapping on read as well as on write means a value stored under an old name is
                // still returned under the current name.
                string res = RemapTypeName(_viewerTypeFullName);
                return res;
            }
            set
            {
                _viewerTypeFullName = RemapTypeName(value);
            }
        }

        private string _baseDataTypeFullName = "";
        /// <summary>
        /// Translates type names that older configurations may contain into the full names of the
        /// current types, for example "Branelix.Pelvono.GUI.Container.TableView2" becomes the full
        /// name of Container.Viewers.TableView; any name not listed passes through unchanged.
        /// </summary>
        static string RemapTypeName(string name)
        {
            switch(name)
            {
                    // хак. для старых конфигов, используем дефолтное имя TableView, а не TableView2
                case "Branelix.Pelvono.GUI.Container.Viewers.TableView2":
                    return typeof (Container.Viewers.TableView).FullName;
                case "Branelix.Pelvono.GUI.Container.TableView":
                    return typeof (Container.Viewers.TableView).FullName;
                case "Branelix.Pelvono.GUI.Container.TableView2":
                    return typeof (Container.Viewers.TableView).FullName;
                case "Branelix.Pelvono.GUI.Container.ChartView":
                    return typeof (Container.Viewers.ChartView).FullName;
                case "Branelix.Pelvono.GUI.SystemStateTree.UpdatableTableData":
                    return typeof (Data.UpdatableTableData).FullName;
                case "Branelix.Pelvono.GUI.SystemStateTree.TasksTableData":
                    return typeof (Data.TasksTableData).FullName;
                case "Branelix.Pelvono.GUI.SystemStateTree.SignalTableData":
                    return typeof (Data.SignalTableData).FullName;
                case "Branelix.Pelvono.GUI.SystemStateTree.UpdatableChartData":
                    return typeof (Data.UpdatableChartData).FullName;
                case "Branelix.Pelvono.GUI.SystemStateTree.ChartData":
                    return typeof(Data.ChartData).FullName;
                default:
                    return name;
            }
        }
        [XmlElement]
        public string BaseDataTypeFullName
        {
            get
            {
                string res = RemapTypeName(_baseDataTypeFullName);
                return res;
            }
            set { _baseDataTypeFullName = RemapTypeName(value); }
        }

        /// <summary>
        /// -1 means no icon: PutDataToVisualNode and SetImageIndex only copy non-negative values
        /// onto the TreeNode.
        /// </summary>
        [XmlAttribute] public int ImageIndex = -1;
        [XmlAttribute] public string Name = "";
        [XmlAttribute] public bool Visible = true;        

        [XmlIgnore]
        public SystemState StateTree
        {
            get { return _stateTree; }
            set { _stateTree = value; }
        }

        [XmlIgnore]
        public BaseData Data
        {
            get { return _mData; }
        }

        /// <summary>
        /// Each XmlElement line lets the serializer write and read the concrete params subclass
        /// under its own element name.
        /// </summary>
        [XmlElement(typeof(BaseParams))]
        [XmlElement(typeof(TableParams))]
        [XmlElement(typeof(ChartParams))]
        [XmlElement(typeof(ScalarParams))]
        [XmlElement(typeof(SecTradeTableParams))]
        [XmlElement(typeof(SecSpreadParams))]
        [XmlElement(typeof(WorkspaceParams))]
        public BaseParams EtalonParams;

        /// <summary>
        /// GetTaskId, Initialize and ClearBadNodes read the parameters through this alias.
        /// </summary>
        public BaseParams Params { get { return EtalonParams; } }

        [XmlIgnore] public SystemStateNode ParentNode;

        //Дочерние узлы
        private readonly ArrayList _mNodes;
        /// <summary>
        /// Static, so shared by every node and usable from the static MakeTable and MakeGraph
        /// builders.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created once by Initialize from BaseDataTypeFullName; stays null if that name is empty
        /// or no parameterless constructor is found.
        /// </summary>
        private BaseData _mData;

        public SystemStateNode()
        {
            _mNodes = new ArrayList();
            Id = Guid.NewGuid();
        }

        public SystemStateNode(string inName)
        {
            Name = inName;
            _mNodes = new ArrayList();
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Both names go through the property setters, so the old-style names passed by
        /// AddSignalsNodes, MakeTable and MakeGraph are stored as the current type names.
        /// </summary>
        public SystemStateNode(string inName, string dataClassName,
            string viewerClassName)
            : this(inName)
        {
            BaseDataTypeFullName = dataClassName;
            ViewerTypeFullName = viewerClassName;
        }

        /// <summary>
        /// Get-only: XmlSerializer adds the loaded "Element" items to the list this getter returns.
        /// </summary>
        [XmlArrayItem(typeof (SystemStateNode), ElementName = "Element")]
        public ArrayList Nodes
        {
            get { return _mNodes; }
        }

        /// <summary>
        /// Pre-order depth-first search that returns the first node whose Id matches, starting with
        /// this node; null entries are skipped.
        /// </summary>
        public SystemStateNode FindByGuid(Guid sId)
        {
            if (Id == sId) return this;
            if (_mNodes != null)
                foreach (SystemStateNode curNode in _mNodes)
                    {
                        if (curNode != null)
                        {
                            SystemStateNode resultNode = curNode.FindByGuid(sId);
                            if (resultNode != null) return resultNode;
                        }
                    }
            return null;
        }

        /// <summary>
        /// Looks at this node and then its direct children only, without going deeper; a node whose
        /// task id cannot be read yields -1, so it never matches a real task id.
        /// </summary>
        public SystemStateNode FindTaskNodeByTaskId(int id)
        {
            int ownerId = GetTaskId();
            if (ownerId == id) return this;
            if (_mNodes != null)
                foreach (SystemStateNode curNode in _mNodes)
                {
                    if (curNode != null)
                    {
                        ownerId = curNode.GetTaskId();
                        if (ownerId == id) return curNode;
                    }
                }
            return null;
        }

        /// <summary>
        /// The child first takes the shared state tree and its parent link, so code run during its
        /// own Initialize can reach both.
        /// </summary>
        public void AddNode(SystemStateNode node)
        {
            node._stateTree = _stateTree;
            _mNodes.Add(node);
            node.ParentNode = this;
            // Only when this node is already shown and the child is visible is the child given a
            // TreeNode (added on the panel tree's UI thread) and initialized here.
            if (VisualNode != null)
            {
                if (node.Visible)
                {
                    TreeNode newNode = new TreeNode();
                    node.FillVisualNode(newNode);
                    GlobalSettings.PanelTree.Invoke(new MethodInvoker(() => VisualNode.Nodes.Add(newNode)));
                    node.Initialize();
                }
            }
        }

        public void DeleteNode(SystemStateNode nodeToDelete)
        {
            if (_mNodes == null) return;
            // A node deleting itself first clears its whole subtree, each child recursing into
            // itself. A signals table of the node takes its signals out of the new signals dialog.
            // It then removes views of this node from the workspaces. The node is not
            // detached from its parent's list here; the parent's branch below does that.
            if (this == nodeToDelete)
            {
                // The parent node is gone
                // drop all its children.
                foreach (var currentNode in _mNodes.OfType<SystemStateNode>())
                {
                    // Each child is passed itself, so it takes the self-deleting branch and clears
                    // its own subtree before the list is cleared.
                    currentNode?.DeleteNode(currentNode);
                }
                Nodes.Clear();
                (_mData as Data.SignalTableData)?.Remove();

                //Чистим состояния рабочего поля
                _stateTree?.DeleteNodeViewsFromWorkspaces(nodeToDelete);

                //Собираем оставшийся мусор, ибо иначе рискуем получить мы
                // не получить выгрузку графика
                GC.Collect();
            }
            else
            {
                // A child equal to the target clears itself, is detached from this list and from
                // the visual tree, and the loop stops; otherwise the search recurses into the
                // child.
                foreach (SystemStateNode curSystemNode in _mNodes)
                {
                    if (curSystemNode == nodeToDelete)
                    {
                        if (curSystemNode != null)
                        {
                            curSystemNode.DeleteNode(nodeToDelete);
                            Nodes.Remove(curSystemNode);
                            if (VisualNode != null)
                                GlobalSettings.PanelTree.Invoke(
                                    new MethodInvoker(() => VisualNode.Nodes.Remove(curSystemNode.VisualNode)));
                        }
                        // Leaving the loop right after Nodes.Remove keeps foreach from moving on
                        // through the list it just changed.
                        break;
                    }
                    curSystemNode?.DeleteNode(nodeToDelete);
                }
            }
        }

        public void DeleteChildNodes()
        {
            // Walks from the end because each DeleteNode call removes an entry from Nodes; with
            // three children the indices 2, 1, 0 stay valid as the list shrinks.
            for (int i = Nodes.Count - 1; i >= 0; i--)
                DeleteNode((SystemStateNode) Nodes[i]);
        }

        /// <summary>
        /// Checks descendants at every depth but not this node itself, so a node does not count as
        /// containing itself.
        /// </summary>
        public bool ContainsNode(SystemStateNode inNode)
        {
            if (_mNodes == null) return false;
            foreach (SystemStateNode curNode in _mNodes)
            {
                if (inNode == curNode) return true;
                if (curNode != null && curNode.ContainsNode(inNode)) return true;
            }
            return false;
        }

        public void Rename(string newName)
        {
            Name = newName;
            // A node under a hidden folder has no visual node.
            if (VisualNode != null) VisualNode.Text = newName;
        }

        /// <summary>
        /// Возвращает Id задачи, к которой относится данный узел дерева
        /// </summary>
        /// <returns>Id задачи или -1</returns>
        public int GetTaskId()
        {
            // Expects ScalarParams whose Data is an integer string; other params types, null
            // params or text such as "Table_7" set by AddTablesNodes make the cast or parse throw
            // and give -1.
            try
            {
                BaseParams parameters = Params;
                int res = int.Parse(((ScalarParams) parameters).Data);
                return res;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Collects the direct children with table params whose description has no data columns,
        /// then deletes them in a second pass so that _mNodes is not changed while the query over
        /// it is enumerated.
        /// </summary>
        private void ClearBadNodes()
        {
            ArrayList badNodes = new ArrayList();
            foreach (var curNode in
                from SystemStateNode curNode in _mNodes where curNode.Params is TableParams select curNode)
            {
                TableParams tableParams = (TableParams) curNode.Params;
                if (tableParams.TableDescription.DataColumnCount == 0)
                    badNodes.Add(curNode);
            }
            foreach (SystemStateNode curNodeToDelete in badNodes)
            {
                Log.Debug($"Node <{curNodeToDelete.Name}> deleted due to poor table description");
                DeleteNode(curNodeToDelete);
            }
        }

        /// <summary>
        /// The _mData null check makes the data object be built at most once, so calling Initialize
        /// again, as AddNode does, only repeats the pruning and the walk over the children.
        /// </summary>
        public void Initialize()
        {
            if (BaseDataTypeFullName != "" && _mData==null)
            {
                // Type.GetType with a plain full name resolves the type only from the calling
                // assembly or mscorlib; when it fails, no data object is made and SetParams is
                // skipped.
                Type type = Type.GetType(BaseDataTypeFullName);
                var constructor = type?.GetConstructor(Type.EmptyTypes);
                if (constructor != null)
                    _mData = (BaseData) constructor.Invoke(Type.EmptyTypes);
                if (_mData is Data.BaseUpdatableData) (_mData as Data.BaseUpdatableData).RefreshTime = RefreshTime;
                Log?.Debug("Инициализируем " + Name);
                _mData?.SetParams(Params);
            }
            // Pruning runs before the children are initialized, so a deleted table node never gets
            // a data object from this pass.
            ClearBadNodes();
            foreach (SystemStateNode curNode in _mNodes)
            {
                // Restores the parent link, which is not serialized, for every child after XML
                // loading.
                curNode.ParentNode = this;
                curNode.Initialize();
            }
        }

        /// <summary>
        /// Drops references to the children and the data object when the node is finalized.
        /// </summary>
        ~SystemStateNode()
        {
            for (int i = 0; i <= _mNodes.Count - 1; i++)
            {
                _mNodes[i] = null;
            }

            _mData = null;
        }
        /// <summary>
        /// Создает и добавляет ноду для сигналов данной задачи.
        /// </summary>
        public void AddSignalsNodes(int taskId, TaskData mTask)
        {
            // A task with no criteria gets no signals node at all.
            if (mTask.Critereas.Count == 0) return;            
            // The data type name is an old form that RemapTypeName turns into the full name of
            // Data.SignalTableData.
            SystemStateNode signalsNode = new SystemStateNode("Сигналы", "Branelix.Pelvono.GUI.SystemStateTree.SignalTableData", "Branelix.Pelvono.GUI.Container.Viewers.TableView")
            {
                ImageIndex = 12,
                RefreshTime = GlobalSettings.DefaultTableRefreshTime
            };
            TableParams signalParams = new TableParams();            
            // The table reads the signals view filtered by the given task id; EvTime adds the
            // microseconds scaled by 1e-6, so EvTime 100 with 250000 microseconds gives 100.25.
            signalParams.SqlAll = $"SELECT CUSTOMSIGNALS_ID, SignalType, CritName, Priority, CATEGORY, EvDate, EvTime + 1e-6*coalesce(Microseconds,0) as EvTime,EvNo, TransName, TsNo, Message, Status, CriteriaGroupID, SecCode, SecBoard, FirmCode, SpecialCode, TrdAcc, ClientCode, ACEPTDATE, ACEPTTIME FROM frc_signalsview WHERE TaskID = {taskId}";
            ArrayList al = new ArrayList
            {
                new Column("CUSTOMSIGNALS_ID", "CUSTOMSIGNALS_ID", "System.Int32", true, false),
                new Column("SignalType", "SignalType", "System.String", true, false),
                new Column("Дата", "EvDate", "System.Int32", false, true),
                new Column("Время", "EvTime", "System.String", false, true),
                new Column("Порядковый номер", "EvNo", "System.Int64", false, false),
                new Column("Критерий", "CritName", "System.String", false, false),
                new Column("Транзакция", "TransName", "System.String", false, false),
                new Column("Номер транзакции", "TsNo", "System.Int64", false, false),
                new Column("Сообщение", "Message", "System.String", false, false),
                new Column("Инструмент", "SecCode", "System.String", false, false),
                new Column("Режим", "SecBoard", "System.String", false, false),
                new Column("Фирма", "FirmCode", "System.String", false, false),
                new Column("Участник", "SpecialCode", "System.String", false, false),
                new Column("Счет", "TrdAcc", "System.String", false, false),
                new Column("Клиент", "ClientCode", "System.String", false, false),
                new Column("Статус", "Status", "System.Int32", false, false),
                new Column("Приоритет", "Priority", "System.Int32", false, false),
                new Column("Категория", "CATEGORY", "System.String", false, false),
                new Column("Группа", "CriteriaGroupID", "System.Int32", false, false),
                new Column("ACEPTDATE", "ACEPTDATE", "System.Int32", false, true),
                new Column("ACEPTTIME", "ACEPTTIME", "System.Int32", false, true)
            };
            // These column descriptions become the table's data columns, which also keeps the node
            // out of ClearBadNodes' zero-column check.
            signalParams.TableDescription.DataColumns = (Column[])al.ToArray(typeof(Column));
            signalsNode.EtalonParams = signalParams;
            signalsNode.RefreshTime = GlobalSettings.DefaultTableRefreshTime;
            // Added through AddNode so it gets this node's state tree and, when this node is
            // shown, a TreeNode.
            AddNode(signalsNode);
        }

        public void AddTablesNodes(TaskData mTask)
        {
            if (mTask.Tables.Count == 0) return;
            // A grouping node for the task's tables; its ScalarParams Data "Table_<task id>" does
            // not parse as an integer, so GetTaskId returns -1 for it.
            SystemStateNode tablesRootNode = new SystemStateNode("Таблицы")
            {
                ImageIndex = 14,
                EtalonParams = new ScalarParams()
            };
            ScalarParams rootScalarParams = tablesRootNode.EtalonParams as ScalarParams;
            if (rootScalarParams != null)
                rootScalarParams.Data = $"Table_{mTask.TaskId}";
            // The root is attached before any tables, so it already has the state tree and, if
            // shown, a visual node when each table is added under it.
            AddNode(tablesRootNode);

            for (int i = 0; i < mTask.Tables.Count; i++)
            {
                SystemStateNode tableNode = MakeTable(mTask, (TableInfo)mTask.Tables[i]);
                if (tableNode != null)
                {
                    tablesRootNode.AddNode(tableNode);
                }
            }
        }

        /// <summary>
        /// Builds a table node from database metadata: first the table's display name and view
        /// name, then its built-in metric columns, then the task's selected user metrics; returns
        /// null for table id 0.
        /// </summary>
        static SystemStateNode MakeTable(TaskData mTask, TableInfo tableInfo)
        {
            if (tableInfo.TableId == 0) return null;
            IDbConnector sdb = GlobalSettings.Sdbc;
            DbResponse dbRes = null;
            SqlBranch sqlBranch1 = null;
            SqlBranch sqlBranch2 = null;
            string tableViewName = "";
            string tableName = "";
            try
            {
                sqlBranch1 = new SqlBranch($"SELECT uName, ViewName FROM FRC_INNERTABLES WHERE Table_ID = {tableInfo.TableId}", new[] { "uName", "ViewName" }, new[] { typeof(string), typeof(string) });
                dbRes = sdb.SendRequest(new XmlRequest(new[] { sqlBranch1 }, GlobalSettings.UniversalFormId, "0"));
                // The single-row answer comes back as an object array in the order of the
                // requested columns; on a request error the name and view name stay empty strings.
                tableName = (string)((object[])dbRes.Array)[0];
                tableViewName = (string)((object[])dbRes.Array)[1];
            }
            catch (DbXmlRequestError exDb)
            {
                Log.Error(exDb);
            }
            ArrayList colList = new ArrayList();
            string curTableRequest = "SELECT ";
            try
            {
                sqlBranch1 = new SqlBranch($"SELECT frc_bim.ColMetricName as ColName, frc_bim.MetricName as mName, frc_vt.CS_Type as TypeName FROM FRC_BUILTINMETRICS frc_bim INNER JOIN FRC_VALUETYPES frc_vt ON frc_vt.Type_ID= frc_bim.ResultType WHERE frc_bim.TableID = {tableInfo.TableId}", new[] { "ColName", "mName", "TypeName" }, new[] { typeof(string), typeof(string), typeof(string) });
                dbRes = sdb.SendRequest(new XmlRequest(sqlBranch1, GlobalSettings.UniversalFormId));
            }
            catch (DbXmlRequestError exDb)
            {
                Log.Error(exDb);
                if (sqlBranch1 != null) throw new CError(
                    $"Неудачная попытка формирование части запроса нода таблицы (по таблице ID:{tableInfo.TableId}). <SQL>{sqlBranch1.Sql}</SQL>");
            }
            // Each built-in metric row becomes a column description and a select item followed by
            // ", ".
            for (int i = 0; i < dbRes.Table.Rows.Count; i++)
            {
                DataRow row = dbRes.Table.Rows[i];                
                colList.Add(new Column((string) row["mName"], (string) row["ColName"], (string) row["TypeName"],
                    false, false));                
                curTableRequest += (string)row["ColName"];
                curTableRequest += ", ";
            }

            // Sorting fixes the order, so the same metric set always gets the same UserMetric_i
            // column names.
            tableInfo.Metrics.Sort();
            IEnumerator myEnumerator = tableInfo.Metrics.GetEnumerator();
            // i counts every enumerated metric, nulls included, so with metrics [null, 5] the id 5
            // gets the column UserMetric_1.
            for (int i = 0; myEnumerator.MoveNext(); i++)
            {
                if (myEnumerator.Current == null) continue;
                int metricId = (int)myEnumerator.Current;                
                try
                {
                    sqlBranch1 =
                        new SqlBranch(
                            $"SELECT 'UserMetric_{i}' as ColName, FRC_METRICS.MetricName as mName, FRC_VALUETYPES.CS_Type as TypeName FROM FRC_METRICS JOIN FRC_VALUETYPES ON FRC_VALUETYPES.Type_ID= FRC_METRICS.ResultType WHERE FRC_METRICS.Metrics_ID = {metricId}",
                            new[] { "ColName", "mName", "TypeName" }, new[] { typeof(string), typeof(string), typeof(string) });
                    dbRes = sdb.SendRequest(new XmlRequest(new[] { sqlBranch1 }, GlobalSettings.UniversalFormId, "0"));
                    string colName = (string)((object[])dbRes.Array)[0];
                    string mName = (string)((object[])dbRes.Array)[1];
                    string csType = (string)((object[])dbRes.Array)[2];
                    colList.Add(new Column(mName, colName,csType, false, false));

                    curTableRequest = curTableRequest + colName + ", ";
                    Log.Debug($"Метрика с именем {mName} находится в столбце {colName}");
                }
                catch (DbXmlRequestError exDb)
                {
                    // A failed metric request is logged and that metric is left out of the table.
                    Log.Error(exDb);
                    if (sqlBranch1 != null)
                        if (sqlBranch2 != null)
                            throw new CError("формирование части запроса нода (по выбранным метрикам) " +
                                            $"и добавление записи в FRC_TASKS_METRICS. TableID:{tableInfo.TableId}, MetricID:{metricId} <SQL>{sqlBranch1.Sql + "; " + sqlBranch2.Sql}</SQL>");
                }
            }

            // The data type name is remapped to Data.UpdatableTableData by the constructor.
            SystemStateNode curTableNode = new SystemStateNode(tableName,
                "Branelix.Pelvono.GUI.SystemStateTree.UpdatableTableData", "Branelix.Pelvono.GUI.Container.Viewers.TableView")
            {
                ImageIndex = 13,
                RefreshTime = GlobalSettings.DefaultTableRefreshTime,
                Id = GuidHelper.GiveOrNew1(tableInfo.NodeId)
            };

            TableParams curTableNodeParams = new TableParams();
            // Cuts the trailing ", " when at least one column was added: "SELECT a, b, " has its
            // last comma at index 11, which is greater than 7, so it becomes "SELECT a, b"; with
            // no columns there is no comma and the text is left as is.
            if (curTableRequest.LastIndexOf(',') > "Select ".Length)
                curTableRequest = curTableRequest.Substring(0, curTableRequest.LastIndexOf(','));
            // The final query selects the collected columns from the table's view for this task
            // only.
            curTableNodeParams.SqlAll = curTableRequest + " FROM " + tableViewName + " WHERE TaskID = " + mTask.TaskId;
            curTableNodeParams.TableDescription.DataColumns = (Column[])colList.ToArray(typeof(Column));
            curTableNode.EtalonParams = curTableNodeParams;

            Log.Debug($"MakeTable(TaskID={mTask.TaskId}) curTableNode.EtalonParams.SqlAll={{\n{curTableNodeParams.SqlAll}}}\n");
            return curTableNode;
        }

        /// <summary>
        /// RemoveUselessGraphs runs first, so the early return also covers a task whose graphs were
        /// all dropped by it.
        /// </summary>
        public void AddGraphNodes(TaskData mTask)
        {
            mTask.RemoveUselessGraphs();
            if (mTask.Graphs.Count == 0) return;

            //Создаём корневую ноду для графиков, т.е. группируем их
            var graphsRootNode = new SystemStateNode("Графики")
                {
                    ImageIndex = 1
                };
            //And so it to the task tree
            AddNode(graphsRootNode);

            //Вставляем графики в дерево
            for (var i = 0; i < mTask.Graphs.Count; i++)
                try
                {
                    object graph = mTask.Graphs[i];
                    SystemStateNode graphNode = MakeGraph((GraphInfo) graph);
                    if (graphNode != null) graphsRootNode.AddNode(graphNode);
                }
                catch (Exception e)
                {
                    Log.Error("SystemStateNode.AddGraphNodes:" + e.Message);
                    Log.Error(e);
                    continue;
                }
        }

        /// <summary>
        /// Builds a chart node whose single table query returns one DATETIME column plus one column
        /// per metric, each shown as its own series; returns null when Instrument is 0.
        /// </summary>
        private static SystemStateNode MakeGraph(GraphInfo graphInfo)
        {
            var sdb = GlobalSettings.Sdbc;
            // Какой инструмент выбран
            if (graphInfo.Instrument == 0) return null;
            SqlBranch sqlBranch = null;
            // строка запроса
            // инфо соответствующая запросу
            var requestString =
                "SELECT Cast(RECDATE*1000000 + EVTIME as varchar(14)) as DATETIME";
            var requestInfo = new ArrayList();
            requestInfo.Add(new Column("Время", "DATETIME", "System.String", true,false));
            // список серий для графика
            var seriesList = new ArrayList();
            for (int i = 0; i < graphInfo.Metrics.Count; i++)
            {
                int metricId = (int) graphInfo.Metrics[i];
                try
                {
                    // Each metric's column is named after its position, so the second metric is
                    // read from UserMetric_1.
                    sqlBranch =
                        new SqlBranch(
                            $"SELECT 'UserMetric_{i}' as ColName, frc_m.MetricName as mName, frc_vt.CS_Type as TypeName FROM FRC_METRICS frc_m JOIN FRC_VALUETYPES frc_vt ON frc_vt.Type_ID= frc_m.ResultType WHERE frc_m.Metrics_ID = {metricId}",
                            new[] { "ColName", "mName", "TypeName" }, new[] { typeof(string), typeof(string), typeof(string) });
                    var dbRes= sdb.SendRequest(new XmlRequest(new[] { sqlBranch }, GlobalSettings.UniversalFormId, "0"));
                    string colName = (string)((object[])dbRes.Array)[0];
                    string mName = (string)((object[])dbRes.Array)[1];
                    string csType = (string)((object[])dbRes.Array)[2];
                    requestInfo.Add(new Column(mName, colName, csType, false, false));
                    // Every series uses DATETIME as X and the metric column as Y, all in table 0;
                    // the color indices i + 1 give each series its own color index starting at 1.
                    var newSeries = new Series("DATETIME", colName, 0, true)
                    {
                        ColorC = i + 1,
                        ColorF = i + 1,
                        ColorFc = i + 1,
                        ColorLc = i + 1,
                        ColorBc = i + 1,
                        Table = 0
                    };
                    // Добавляем серию в нужные таблицы
                    seriesList.Add(newSeries);
                    requestString = requestString + ", " + colName;
                }
                catch (DbXmlRequestError exDb)
                {
                    Log.Error(exDb);
                    if (sqlBranch != null)
                        throw new CError(
                            "формирование части запроса нода ( по выбранным метрикам ) и добавление записи в FRC_TASKS_CHARTS. ChartID:" +
                            $"{graphInfo.Id} MetricID:{metricId} <SQL>{(sqlBranch.Sql + "; " + sqlBranch.Sql)}</SQL>");
                }
            }
            // Создаем ноду для графика.
            var chartNode = new SystemStateNode(graphInfo.Name,
                "Branelix.Pelvono.GUI.SystemStateTree.UpdatableChartData", "Branelix.Pelvono.GUI.Container.ChartView")
            {
                RefreshTime = GlobalSettings.DefaultGraphRefreshTime,
                ImageIndex = 0,
                Id = GuidHelper.GiveOrNew1(graphInfo.NodeId)
            };

            var chartParams = new ChartParams();
            chartParams.FormId = GlobalSettings.UniversalFormId;
            chartParams.SeriesArr = (Series[]) seriesList.ToArray(typeof (Series));
            chartParams.TargetId = graphInfo.SecCode;
            chartParams.Tables = new[] {new TableParamsDesc()};
            chartParams.Tables[0].Columns=(Column[])requestInfo.ToArray(typeof (Column));
            // The WHERE clause keeps a literal {0} placeholder ahead of the chart id filter; it is
            // not formatted here, and rows are ordered by date and then time.
            chartParams.Tables[0].SqlAll = requestString
                                           +
                                           " FROM FRC_USERMONITORCHARTS WHERE {0} and ChartID = " +
                                           $"{graphInfo.Id}" + " ORDER BY RecDate, EvTime";
            chartParams.Tables[0].TableName = "Данные графика";
            chartParams.Panels = new[] {new PanelDesc()};
            // The panel name carries the graph id, so each chart gets its own panel name, and the
            // X axis is shown as date-time values.
            chartParams.Panels[0].Name = "Graph_" + graphInfo.Id;
            chartParams.Panels[0].Title = graphInfo.Name;
            chartParams.Panels[0].XAxis.IsDateTime = true;
            chartParams.Panels[0].XAxis.Visible = true;
            chartParams.Panels[0].YAxis.Title = "";
            chartNode.EtalonParams = chartParams;
            return chartNode;
        }
    }
}
