/*
 * Holds a task definition. Its name, tables, graphs and criteria travel as XML in the task row's
 * XmlData column, while dates, mail and priority settings come from other columns and are marked
 * XmlIgnore. The id constructor selects the row, deserializes the XML into a temporary TaskData,
 * overlays the column values on it, and copies the result into this instance through CopyFrom.
 * TableInfo and GraphInfo carry metric lists, and their MustReCreate compares an edited copy with
 * an original. TranLogEntry turns a DataRow for an order, trade or withdrawal event into flags,
 * display text and a fixed-width object row.
 */
using System;
using System.Collections;
using System.Data.OracleClient;
using System.Xml.Serialization;
using Branelix.Auxiliary;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Zalsazo.LogicalRepresentation;
using log4net;

namespace Branelix.Pelvono.GUI.Objects
{
	//<TASKDATA>
	[Serializable]
	public class TaskData
	{
		[XmlElement("NAME")]
		public string Name = "Новое задание";
		public long LastTimeUpdate;
		/// <summary>
		/// These are untyped lists. Every reader below skips null entries, so a null item never
		/// fails a lookup or a copy.
		/// </summary>
		[XmlArrayItem(typeof(TableInfo), ElementName = "Table")]
		public ArrayList Tables = new ArrayList();
		[XmlArrayItem(typeof(GraphInfo), ElementName = "Graph")]
		public ArrayList Graphs = new ArrayList();
		[XmlArrayItem(typeof(int), ElementName = "CritereaID")]
		public ArrayList Critereas = new ArrayList();

		[XmlElement("AUTHORID")]
		public int Authorid;
		[XmlElement("TASKID")]
		public int TaskId;
		[XmlElement("NodeID")]
		public Guid NodeId;
		[XmlIgnore]
		public bool IsIntermediate
		{
			// A ChangeDate of 0 means no change date is set, which is also the constructors'
			// default when the column is DBNull.
			get { return ChangeDate > 0; }
		}
		[XmlIgnore]
		public int ChangeDate;
		[XmlIgnore]
		public DateTime DateChangeDate
		{
			// When no change date is set, the getter returns today's date rather than a converted
			// 0.
			get { return ChangeDate > 0 ? DateTimeFormat.IntToDate(ChangeDate) : DateTime.Now.Date; }
			set { ChangeDate = DateTimeFormat.DateToInt(value); }
		}
		[XmlIgnore]
		public DateTime BeginDate;
		[XmlIgnore]
		public DateTime EndDate;
		[XmlIgnore]
		public int IntStartTime 
		{
			get { return DateTimeFormat.DateToInt(BeginDate); }
			set { BeginDate = DateTimeFormat.IntToDate(value); }
		}
		[XmlIgnore]
		public int IntEndTime 
		{
			get { return DateTimeFormat.DateToInt(EndDate); }
			set { EndDate = DateTimeFormat.IntToDate(value); }
		}
		[XmlIgnore]
		public bool History;
		[XmlIgnore]
		public int NeedSend;
		[XmlIgnore]
		public int NeedMail;
		[XmlIgnore]
		public string EMail;
		[XmlIgnore]
		public int NeedAttach;
		[XmlIgnore]
		public string UserSeq;
		[XmlIgnore]
		public int MetricTypePriority;
		[XmlIgnore]
		public bool UseOfficialPriority
		{
			get
			{
				return MetricTypePriority > 0;
			}
		}

		/// <summary>
		/// The default window starts one business day before now and ends now, and the author is
		/// the current GlobalSettings user.
		/// </summary>
		public TaskData()
		{
			BeginDate = DateTimeFormat.AddBusinessDays(DateTime.Now, -1);
			EndDate = DateTime.Now;
			ChangeDate = 0;
			History = false;
			Authorid = GlobalSettings.UserId;
			NeedSend = 0;
			NeedMail = 0;
			EMail = "";
			NeedAttach = 0;
			UserSeq = "";
		}

		/// <summary>
		/// Builds the task from its stored row. The id is an int, so only digits reach the
		/// formatted SQL. Nullable int columns are detected by their DBNull type name and become 0.
		/// Any exception posts a message and is rethrown unchanged to the caller.
		/// </summary>
		public TaskData(int taskId)
		{
			try
			{
				// Получаем XML и запихиваем в объект
				SqlBranch sqlSelect = new SqlBranch(string.Format("SELECT XmlData, StartTime, EndTime, TaskType, NeedSend, ChangeDate, MetricTypePriority, NeedMail, Email, NeedAttach, UserSeq FROM FRC_Tasks WHERE TaskID = {0}", taskId),
					new string[] { "XmlData", "StartTime", "EndTime", "TaskType", "NeedSend", "ChangeDate", "MetricTypePriority", "NeedMail", "Email", "NeedAttach", "UserSeq" },
					new Type[] { typeof(string), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(string), typeof(int), typeof(string), typeof(int), typeof(string) });
				DbResponse sqlResult = GlobalSettings.Sdbc.SendRequest(new XmlRequest(sqlSelect, GlobalSettings.UniversalFormId));
				Hashtable hash = sqlResult.HashTable;
				string xml = (string)hash["XmlData"];
				var td = (TaskData) StringSerializer.DeSerialize(xml, typeof (TaskData),true);
				td.TaskId = taskId;
				td.IntStartTime = (int)hash["StartTime"];
				td.IntEndTime = (int)hash["EndTime"];
				if ("System.DBNull" == hash["NeedSend"].GetType().ToString())
					td.NeedSend = 0;
				else
					td.NeedSend = (int)hash["NeedSend"];
                if ("System.DBNull" == hash["NeedMail"].GetType().ToString())
					td.NeedMail = 0;
				else
                    td.NeedMail = (int)hash["NeedMail"];
                td.EMail = (string)hash["Email"];
                if ("System.DBNull" == hash["NeedAttach"].GetType().ToString())
                    td.NeedAttach = 0;
                else
                    td.NeedAttach = (int)hash["NeedAttach"];
                td.UserSeq = (string) hash["UserSeq"];
				if ("System.DBNull" == hash["ChangeDate"].GetType().ToString())
					td.ChangeDate = 0;
				else
					td.ChangeDate = (int)hash["ChangeDate"];
				// MetricTypePriority is requested as a string column, so it is parsed instead of
				// unboxed.
				if ("System.DBNull" == hash["MetricTypePriority"].GetType().ToString())
					td.MetricTypePriority = 0;
				else
					td.MetricTypePriority = int.Parse(hash["MetricTypePriority"].ToString());				
				// TaskType 1 clears History and 3 sets it; any other value leaves History as it
				// came from the XML.
				var historical = (int)hash["TaskType"];
				if (historical == 1)
					td.History = false;
				if (historical == 3)
					td.History = true;
				
				td.NodeId = GuidHelper.GiveOrNew1(td.NodeId);
				// This instance's lists are still empty here, so CopyFrom's appends leave exactly
				// the loaded items.
				CopyFrom(td);
			}
			catch (Exception)
			{
				SystemMessage.Post("Возникла ошибка при получении данных. Возможно отсутствует соединение.");
				throw;
			}            
		}

		/// <summary>
		/// Returns the first non-null entry with a matching id, or null when there is none.
		/// </summary>
		public TableInfo GetByTableId (int tableId)
		{
			if (Tables.Count == 0)
				return null;
			foreach (TableInfo ti in Tables) 
			{
				if (ti != null && ti.TableId == tableId)
					return ti;
			}
			return null;
		}

		public bool ContainsTableId (int tableId)
		{
			// Builds the whole id list on every call. Contains compares the boxed ints by value.
			return TableIDs.Contains(tableId);
		}

		public ArrayList TableIDs
		{
			get
			{
                ArrayList result = new ArrayList();
				foreach (TableInfo ti in Tables)
				{
					if (ti != null)
						result.Add(ti.TableId);
				}
				return result;
			}
		}

		/// <summary>
		/// Flattens the metrics of all tables without removing duplicates, so a metric used in two
		/// tables appears twice.
		/// </summary>
		public ArrayList MetricIDs
		{
			get
			{
				var result = new ArrayList();
                foreach (TableInfo ti in Tables)
				{
					if (ti == null)
						continue;
					foreach (int id in ti.Metrics)
					{
						result.Add(id);
					}
				}
				return result;
			}
		}

		public void RemoveUselessGraphs()
		{
			// Matches are collected first, because removing from Graphs inside its own foreach
			// would make the enumerator throw.
			var toRemove = new ArrayList();
			foreach (var o in Graphs)
			{
				var graph = o as GraphInfo;
				if (graph != null && graph.Instrument == 0)
					toRemove.Add(graph);
			}
			foreach (var o in toRemove)
			{
				var graph = o as GraphInfo;
				if(graph != null)
					Graphs.Remove(graph);
			}
		}

		/// <summary>
		/// Scalar fields are overwritten, but Critereas, Tables and Graphs are appended to rather
		/// than cleared, so calling this on a filled instance accumulates entries. Tables and
		/// graphs are rebuilt as new objects with their own Metrics lists, so later edits do not
		/// reach td's objects.
		/// </summary>
		public void CopyFrom(TaskData td)
		{
			Name = td.Name;
			Authorid = td.Authorid;
			TaskId = td.TaskId;
			NodeId = td.NodeId;
			LastTimeUpdate = td.LastTimeUpdate;

			IntEndTime = td.IntEndTime;
			IntStartTime = td.IntStartTime;
			History = td.History;
			NeedSend = td.NeedSend;
			NeedMail = td.NeedMail;
            EMail = td.EMail;
            NeedAttach = td.NeedAttach;
            UserSeq = td.UserSeq;
			MetricTypePriority = td.MetricTypePriority;
			ChangeDate = td.ChangeDate;

			Critereas.AddRange(td.Critereas);
			foreach (TableInfo ti in td.Tables)
			{
				if (ti == null)
					continue;
				var newInfo = new TableInfo(ti.TableId) { NodeId = ti.NodeId };
				newInfo.Metrics.AddRange(ti.Metrics);
				Tables.Add(newInfo);
			}
			foreach (GraphInfo gi in td.Graphs)
			{
				if (gi == null) continue;
				var newInfo = new GraphInfo(gi.Name);
				newInfo.Metrics.AddRange(gi.Metrics);
				newInfo.Instrument = gi.Instrument;
				newInfo.SecCode = gi.SecCode;
				newInfo.Id = gi.Id;
				newInfo.EvType = gi.EvType;
				newInfo.NodeId = gi.NodeId;
				Graphs.Add(newInfo);
			}
		}
	}
	//</TASKDATA>

	[Serializable]
	public class TableInfo
	{
		public int TableId;
		public Guid NodeId = Guid.Empty;
		[XmlArrayItem(typeof(int), ElementName = "MetricID")]
		public ArrayList Metrics = new ArrayList();

		public TableInfo ()
		{
		}

		public TableInfo(int tId)
		{
			TableId = tId;
		}

		/// <summary>
		/// Reports a change when the counts differ or when any original metric is missing here;
		/// order is ignored. For example, original [1,1] against this [1,2] has equal counts and
		/// contains 1, so it returns false.
		/// </summary>
		public bool MustReCreate (TableInfo original)
		{
			if (original.Metrics.Count != Metrics.Count)
				return true;
			for (int i = 0; i < original.Metrics.Count; i++)
				if (!Metrics.Contains(original.Metrics[i]))
					return true;
			return false;
		}
	}

	[Serializable]
	public class GraphInfo
	{
		public string Name;
		public int Instrument { get; set; }
		public string SecCode { get; set; }
		public int Id;
		public int EvType;
		public Guid NodeId = Guid.Empty;
		[XmlArrayItem(typeof(int), ElementName = "MetricID")]
		public ArrayList Metrics = new ArrayList();

		public GraphInfo (string inName)
		{
			Name = inName;
		}

		public GraphInfo ()
		{
		}

		/// <summary>
		/// Compares Instrument, SecCode, the metric set (the same way as TableInfo) and EvType;
		/// Name, Id and NodeId never force a re-create.
		/// </summary>
		public bool MustReCreate(GraphInfo original)
		{
			if (Instrument != original.Instrument)
				return true;
			if (!SecCode.Equals(original.SecCode))
				return true;
			if (original.Metrics.Count != Metrics.Count)
				return true;
			for (int i = 0; i < original.Metrics.Count; i++)
				if (!Metrics.Contains(original.Metrics[i]))
					return true;
			if (EvType != original.EvType)
				return true;

			return false;
		}

		public override string ToString()
		{
			// Lists and combo boxes display a graph by its name.
			return Name;
		}

	}

	//<TranLog>
	public class TranLogEntry
	{
		public long Id;
		public long OrderNo;
		public string Flags;
		public double Price;
		public long Quantity;
		public int Time;
		public int Evdate;
		public EventType EType;

		/// <summary>
		/// DBNull becomes 0.0; any other value must already be a boxed double, or the unboxing
		/// throws.
		/// </summary>
		protected double SafeDouble(object val)
		{
			if (val.GetType().FullName == "System.DBNull")
				return 0.0;
			else
				return (double) val;
		}

		public string FirmId = "";
		public string UserId = "";

		/// <summary>
		/// Columns are read per event type. A WithDraw keeps Price and Quantity at 0 and empty
		/// firm and user codes.
		/// </summary>
		public TranLogEntry(EventType t, System.Data.DataRow dr)
		{
			EType = t;
			Flags = GetFlags(t, dr);
			// OrderNo, ID and EVDATE are read for every event type, and each cast requires that
			// exact column type.
			OrderNo = (long)dr["OrderNo"];
			Id = (long)dr["ID"];
			Evdate = (int)dr["EVDATE"];
			// Each type reads its own time column. An EventType other than Order, Trade or
			// WithDraw leaves Time at 0.
			switch (EType)
			{
				case EventType.Order:
					Time = (int)dr["OrderTime"];
					Quantity = (long)dr["Quantity"];
					Price = SafeDouble(dr["Price"]);
					FirmId = (string)dr["FirmCode"];
					UserId = (string)dr["UserCode"];
					break;
				case EventType.Trade:
					Time = (int)dr["TradeTime"];
					Quantity = (long)dr["Quantity"];
					Price = SafeDouble(dr["Price"]);
					FirmId = (string)dr["FirmCode"];
					UserId = (string)dr["UserCode"];
					break;
				case EventType.WithDraw:
					Time = (int)dr["WithDrawTime"];
					break;
			}
		}

		public override string ToString()
		{
			string res = string.Format("{0}: {1}, ID:{2}, OrderNo:{3}", DateTimeFormat.IntToTime(Time).ToLongTimeString().Trim(), Flags, Id, OrderNo);
			// Price, quantity and firm are appended only for orders and trades.
			if (EType == EventType.Order || EType == EventType.Trade)
				res += string.Format(", {0} x {1}, {2}", Price, Quantity, FirmId);
			return res;
		}

		public object[] ToObjectArray()
		{
			object[] elems;
			// The array always has nine slots in the same order. Types other than Order and Trade
			// fill the last three with null so rows line up; UserId is never included.
			if (EType == EventType.Order || EType == EventType.Trade)
			{
				elems = new object[] { Evdate, EType, Time, Flags, Id, OrderNo, Price, Quantity, FirmId };
			}
			else
				elems = new object[] { Evdate, EType, Time, Flags, Id, OrderNo, null, null, null };
			return elems;
		}

		private static string SafeFlagConvert(object cell, char dbValue, string showValue1, string showValue2)
		{
			// DBNull gives an empty string. Otherwise the cell is unboxed as a char and picks
			// showValue1 on a match and showValue2 otherwise.
			if (cell.GetType().FullName == "System.DBNull")
				return "";
			else
				return (char)cell == dbValue ? showValue1 : showValue2;
		}

		/// <summary>
		/// Concatenates one code per column. For an order with BuySell 'B', NegDeal 'X', MktLimit
		/// DBNull, ImmCancel 'W' and SplitFlag '1', the result is "АРН". ImmCancel is tested
		/// against both 'N' and 'W', so at most one of those two adds text. A trade always starts
		/// with "C", a withdrawal is just "X", and any other type yields "".
		/// </summary>
		public static string GetFlags(EventType t, System.Data.DataRow dr)
		{
			var flags = "";
			if (t == EventType.Order)
			{
				flags += SafeFlagConvert(dr["BuySell"], 'B', "А", "Б");
				flags += SafeFlagConvert(dr["NegDeal"], 'N', "В", "Р");
				flags += SafeFlagConvert(dr["MktLimit"], 'L', "Л", "");
				flags += SafeFlagConvert(dr["ImmCancel"], 'N', "О", "");
				flags += SafeFlagConvert(dr["ImmCancel"], 'W', "Н", "");
				flags += SafeFlagConvert(dr["SplitFlag"], '0', "1", "");
			}
			else if (t == EventType.Trade)
			{
				flags += "C";
				flags += SafeFlagConvert(dr["TradeType"], 'T', "Р", "В");
			}
			else if (t == EventType.WithDraw)
			{
				flags += "X";
			}
			return flags;
		}

	}
	//</TranLog>
}
