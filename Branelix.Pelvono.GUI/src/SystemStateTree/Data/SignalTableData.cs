using System;
using System.Collections;
using System.Data;
using System.Threading;
using Branelix.Auxiliary;
using Branelix.Zalsazo.GUI.Data;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Dialogs;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.SystemStateTree.Data
{
    /// <summary>
    /// Gathers signal rows from several TableData sources into one table shown in SignalsDialog.
    /// Tables, RowsList and ShowedTime are parallel lists and must be added to and removed from
    /// together.
    /// </summary>
    public class SeveralTablesData
    {
        protected ArrayList Tables;
        protected ArrayList RowsList;
        protected ArrayList ShowedTime;
        SignalsDialog _sDialog = new SignalsDialog();
        public SeveralTablesData()
        {
            Tables = new ArrayList();
            RowsList = new ArrayList();
            ShowedTime = new ArrayList();
        }

        private delegate void SetRowsDelegate(TableData dt, ArrayList rows);

        public void SetRows(TableData td, ArrayList rows)
        {
                var del = new SetRowsDelegate(PSetRows);
                // PSetRows works on UI objects, so it runs through Invoke on the main form. When
                // MUserInterface is null the update is dropped.
                if (GlobalSettings.MUserInterface != null) GlobalSettings.MUserInterface.Invoke(del, new object[] { td, rows});
        }

        private void PSetRows(TableData td, ArrayList Rows)
        {
            DataTable dt;
            int ind;
            bool show = true;

            // An empty rows list removes that source. When the source was not listed, the dialog
            // is not refreshed.
            ind = Tables.LastIndexOf(td);

            if (Rows.Count > 0)
            {
                if (ind >= 0)
                {
                    RowsList[ind] = Rows;
                }
                else
                {
                    Tables.Add(td);
                    RowsList.Add(Rows);
                    ShowedTime.Add(new Hashtable());
                }
            }
            else
            {
                if (ind >= 0)
                {
                    Tables.RemoveAt(ind);
                    RowsList.RemoveAt(ind);
                    ShowedTime.RemoveAt(ind);
                }
                else
                    show = false;
            }

            if (show)
            {
                dt = new DataTable();
                dt.Columns.Add("ShowedTime", typeof(string));
                for (int i = 0; i < ((DataTable)td.Data).Columns.Count; i++)
                {
                    DataColumn column = ((DataTable)td.Data).Columns[i];
                    dt.Columns.Add(column.ColumnName, column.DataType);
                }
                for (int i = 0; i < Tables.Count; i++)
                {
                    DataTable tab = (DataTable)((TableData)Tables[i]).Data;
                    ArrayList rws = (ArrayList)RowsList[i];
                    Hashtable showedT = (Hashtable)ShowedTime[i];
                    for (int j = 0; j < rws.Count; j++)
                    {
                        // Rows are row indexes into the source table. ShowedTime keeps the first
                        // time each index was shown, so a row keeps its time when the list is
                        // refreshed.
                        ind = (int)rws[j];
                        DateTime showTime;
                        if (showedT.Contains(ind))
                            showTime = (DateTime)showedT[ind];
                        else
                        {
                            showTime = DateTime.Now;
                            showedT.Add(ind, showTime);
                        }
                        object[] itemArray = new object[tab.Rows[ind].ItemArray.Length + 1];
                        itemArray[0] = showTime;
                        for (int k = 0; k < tab.Rows[ind].ItemArray.Length; k++)
                        {
                            itemArray[k + 1] = tab.Rows[ind].ItemArray[k];
                        }
                        dt.Rows.Add(itemArray);
                    }
                }
                _sDialog.SetNewSource(dt);
            }
        }

        /// <summary>
        /// Установка стаутса "Прочитан" для всех сообщений в таблице
        /// </summary>
        public void AcceptAll()
        {
            try
            {
                // STATUS is set to the user ID. The date and time are stored as numbers YYYYMMDD
                // and HHMMSS; for example 2 h 5 min 9 s gives 20509. Only signals still at 0 or
                // NULL are changed.
                string sql = @"UPDATE FRC_OFFICIALMONITORSIGNALS SET STATUS="+GlobalSettings.UserId+@", ACEPTDATE= EXTRACT (day from current_date)+EXTRACT (month from current_date)*100+EXTRACT (year from current_date)*10000, ACEPTTIME= EXTRACT (second from LOCALTIMESTAMP)+EXTRACT (minute from LOCALTIMESTAMP)*100+EXTRACT (hour from LOCALTIMESTAMP)*10000 where ((STATUS=0)or(STATUS is NULL)) and USERMONITORSIGNALS_ID in ";
                string values="";
                for (int i = 0; i < Tables.Count; i++)
                {
                    DataTable tab = (DataTable)((TableData)Tables[i]).Data;
                    ArrayList rws = (ArrayList)RowsList[i];
                    for (int j = 0; j < rws.Count; j++)
                    {
                        if (values.Equals(""))
                            values += tab.Rows[(int)rws[j]]["CUSTOMSIGNALS_ID"].ToString();
                        else
                            values += ", " + tab.Rows[(int)rws[j]]["CUSTOMSIGNALS_ID"];
                    }
                }
                // With no signals selected, nothing is sent and the lists are kept.
                if (values.Equals(""))
                    return;
                sql += "(" + values + ")";
                var sqlBranch = new SqlBranch(sql);
                var request = new XmlRequest(new[] { sqlBranch }, GlobalSettings.UniversalFormId, "0");
                ZalsazoDbConnector.GetInstance().SendRequest(request);
                // Local lists are cleared only after the update was sent without an exception.
                Tables.Clear();
                RowsList.Clear();
                ShowedTime.Clear();
            }catch(DbXmlRequestError)
            {
                throw;
            }catch (Exception e)
            {
                throw new CError(e.Message);
            }
        }
        
    }

    /// <summary>
    /// Signal table that can be started and stopped. _allSignalTables is the shared list that
    /// StartAll and StopAll go through while holding its lock.
    /// </summary>
    public class SignalTableData : UpdatableTableData
    {
        private readonly object _objectForLock = new object();
        
        public static SeveralTablesData Signals = new SeveralTablesData();
        static readonly ArrayList _allSignalTables = new ArrayList();
        private bool _started;
        event OnUpdateHandler OnUpdateDataEvent;

        /// <summary>
        /// Every signals table is registered, and started once its request is set, so new
        /// official signals reach the dialog while their table refreshes.
        /// </summary>
        public SignalTableData()
        {
            OnUpdateDataEvent = NewSignals;
            Monitor.Enter(_allSignalTables);
            try { _allSignalTables.Add(this); }
            finally { Monitor.Exit(_allSignalTables); }
        }

        public override void SetParams(Zalsazo.LogicalRepresentation.Parameters.BaseParams Params)
        {
            base.SetParams(Params);
            Start();
        }

        /// <summary>
        /// Hands the rows of the official signals not yet accepted (STATUS 0 or empty) to the new
        /// signals dialog; the signals view gives them CUSTOMSIGNALS_ID = USERMONITORSIGNALS_ID.
        /// </summary>
        private void NewSignals()
        {
            var rows = new ArrayList();
            for (int i = 0; i < MData.Rows.Count; i++)
            {
                object status = MData.Rows[i]["Status"];
                if ("O".Equals(MData.Rows[i]["SignalType"]) && (status == DBNull.Value || Convert.ToInt32(status) == 0))
                    rows.Add(i);
            }
            Signals.SetRows(this, rows);
        }
        public static void StartAll()
        {
            Monitor.Enter(_allSignalTables);
            try
            {
                for (int i = 0; i < _allSignalTables.Count; ++i)
                    ((SignalTableData)_allSignalTables[i]).Start();
            }
            finally { Monitor.Exit(_allSignalTables); }
        }

        public static void StopAll()
        {
            Monitor.Enter(_allSignalTables);
            try
            {
                for (int i = 0; i < _allSignalTables.Count; ++i)
                    ((SignalTableData)_allSignalTables[i]).Stop();
            }
            finally { Monitor.Exit(_allSignalTables); }
        }

        /// <summary>
        /// The node of this table is gone (the tree was rebuilt): the table is no longer started
        /// and its signals leave the new signals dialog, queued behind rows it may have sent
        /// already, so that those do not bring it back.
        /// </summary>
        public void Remove()
        {
            Monitor.Enter(_allSignalTables);
            try { _allSignalTables.Remove(this); }
            finally { Monitor.Exit(_allSignalTables); }
            Stop();
            GlobalSettings.MUserInterface?.BeginInvoke(new MethodInvoker(() => Signals.SetRows(this, new ArrayList())));
        }

        public void Start()
        {
            Monitor.Enter(_objectForLock);
            try
            {
                // Start does nothing while already started, so the handler is not subscribed
                // twice. With RefreshTime 0 it updates once at once; otherwise it asks for data to
                // be loaded.
                if (!_started)
                {
                    OnUpdate += OnUpdateDataEvent;
                    if (RefreshTime == 0)
                    {
                        ForceUpdate();
                    }
                    else
                    {
                        DataNeeded();
                    }
                    _started = true;
                }
            }
            finally { Monitor.Exit(_objectForLock); }
        }

        public void Stop()
        {
            Monitor.Enter(_objectForLock);
            try
            {
                if (_started)
                {
                    OnUpdate -= OnUpdateDataEvent;
                    _started = false;
                }
            }
            finally { Monitor.Exit(_objectForLock); }
        }
    }
}
