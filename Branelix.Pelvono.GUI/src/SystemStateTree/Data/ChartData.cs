/*
 * Holds the data for a chart. SetParams takes ChartParams, fills in defaults for negative series
 * settings, builds one empty DataTable per configured table from its column list, and prepares an
 * XmlRequest with one SqlBranch per table. Data exposes the DataTable array and IsUpdatable is
 * false. The inherited refresh thread is started by the base SetParams before any of this setup
 * runs.
 */
using System;
using System.Data;
using System.Reflection;
using System.Data.OracleClient;
using ICSharpCode.SharpZipLib.Zip;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Tools.Components.TableControl;
using Branelix.Pelvono.GUI.SystemStateTree.Params;

namespace Branelix.Pelvono.GUI.SystemStateTree.Data
{
	/// <summary>
	/// Содержит данные для отображения графика.
	/// </summary>
	public class ChartData : BaseUpdatableData
	{
		public ChartData()
		{
		}

		private XmlRequest

			_request;

		public string SecCode
		{
			get
			{
				return MChartParams.TargetId;
			}
		}

		protected DataTable[] MData;
		protected ChartParams MChartParams;

		public Series[] SeriesArr;
		public TableParamsDesc[] Tables;

		public override object Data
		{
			get
			{
				return MData;
			}
		}
		public override bool IsUpdatable
		{
			get
			{
				return false;
			}
		}

		public override void SetParams(BaseParams Params)
		{
			base.SetParams(Params);
			if (!(Params is ChartParams))
			{
				ArgumentException e = new ArgumentException("Попытка передать в ChartData.SetParams() аргумент, не являющийся ChartParams.");
				Log.Error(e);
				throw e;
			}
			MChartParams = (ChartParams)Params;
			SeriesArr = MChartParams.SeriesArr;
			Tables = MChartParams.Tables;

			// Negative means unset: the four Color fields default to the series' 1-based position,
			// e.g. the third series (i = 2) gets 3, and the other fields default to 0.
			for (int i = 0; i < MChartParams.SeriesArr.Length; i++)
			{
				if (MChartParams.SeriesArr[i].ColorC < 0)
					MChartParams.SeriesArr[i].ColorC = i + 1;
				if (MChartParams.SeriesArr[i].ColorF < 0)
					MChartParams.SeriesArr[i].ColorF = i + 1;
				if (MChartParams.SeriesArr[i].ColorLc < 0)
					MChartParams.SeriesArr[i].ColorLc = i + 1;
				if (MChartParams.SeriesArr[i].ColorFc < 0)
					MChartParams.SeriesArr[i].ColorFc = i + 1;
				if (MChartParams.SeriesArr[i].Fd < 0)
					MChartParams.SeriesArr[i].Fd = 0;
				if (MChartParams.SeriesArr[i].S < 0)
					MChartParams.SeriesArr[i].S = 0;
				if (MChartParams.SeriesArr[i].WidthLw < 0)
					MChartParams.SeriesArr[i].WidthLw = 0;
				if (MChartParams.SeriesArr[i].WidthW < 0)
					MChartParams.SeriesArr[i].WidthW = 0;
			}

			MData = new DataTable[MChartParams.Tables.Length];
			for (int i = 0; i < MChartParams.Tables.Length; i++)
			{
				MData[i] = new DataTable();
				foreach (Column column in MChartParams.Tables[i].Columns)
				{
					// Each column keeps SysName as its name and Title as its caption; a type name
					// Type.GetType cannot resolve gives null, which DataColumn rejects.
					DataColumn dataColumn = new DataColumn(column.SysName, Type.GetType(column.Type));
					dataColumn.Caption = column.Title;
					MData[i].Columns.Add(dataColumn);
				}
			}
			SqlBranch[] branches = new SqlBranch[MChartParams.Tables.Length];
			for (int i = 0; i < MChartParams.Tables.Length; i++)
			{
				string sqlAll = MChartParams.Tables[i].SqlAll;
				// The literal [UserID] placeholder in each table's SQL is replaced with the
				// current GlobalSettings.UserId.
				sqlAll = sqlAll.Replace("[UserID]",
										string.Format("{0}", GlobalSettings.UserId));
				// Only the first branch is built without a name; table i > 0 is named "ObjData" +
				// i, e.g. ObjData1 for the second table.
				if (i > 0)
					branches[i] = new SqlBranch(sqlAll, MChartParams.Tables[i].ColumnSysNames, MChartParams.Tables[i].ColumnTypes, "ObjData" + i);
				else
					branches[i] = new SqlBranch(sqlAll, MChartParams.Tables[i].ColumnSysNames, MChartParams.Tables[i].ColumnTypes);
			}
			// The request also carries FormId and the user id as a string.
			_request = new XmlRequest(branches, MChartParams.FormId, string.Format("{0}", GlobalSettings.UserId));
		}
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
	}
}
