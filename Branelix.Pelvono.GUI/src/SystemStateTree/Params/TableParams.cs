/*
 * Serializable settings for a table view: the SQL text, the form and target ids sent with
 * requests, and a TableXmlDescription whose column list the three array properties turn into
 * system names, titles and resolved types. CopyTo copies these into another TableParams.
 */
using System;
using System.Xml.Serialization;
using Branelix.Tools.Components.TableControl;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;

namespace Branelix.Pelvono.GUI.SystemStateTree.Params
{
	/// <summary>
	/// Содержит параметры отображения таблицы.
	/// </summary>
	public class TableParams : BaseParams
	{
		public string[] ColumnSysNames
		{
			get
			{
				// Each getter builds a new array on every read, sized by DataColumnCount, so
				// callers can change it without touching the description.
				string[] arr = new string[TableDescription.DataColumnCount];
				for (int i = 0; i < TableDescription.DataColumnCount; i++)
				{
					arr[i] = TableDescription.DataColumns[i].SysName;
				}
				return arr;
			}
		}
		public string[] ColumnNames
		{
			get
			{
				string[] arr = new string[TableDescription.DataColumnCount];
				for (int i = 0; i < TableDescription.DataColumnCount; i++)
				{
					arr[i] = TableDescription.DataColumns[i].Title;
				}
				return arr;
			}
		}
		#region Доступ к описанию таблицы из xml.
		public Type[] ColumnTypes
		{
			get
			{
				Type[] arr = new Type[TableDescription.DataColumnCount];
				for (int i = 0; i < TableDescription.DataColumnCount; i++)
				{
					// A type name that cannot be resolved leaves null in that slot.
					arr[i] = Type.GetType(TableDescription.DataColumns[i].Type);
				}
				return arr;
			}
		}

		public override void CopyTo(BaseParams copy)
		{
			// Copies only into a TableParams or a subclass of this type; any other target is left
			// untouched by this method.
			if (copy is TableParams || copy.GetType().IsSubclassOf(GetType()))
			{
				base.CopyTo(copy);
				TableDescription.CopyTo(((TableParams)copy).TableDescription);
				((TableParams)copy).FormId = FormId;
				((TableParams)copy).TargetId = TargetId;
				((TableParams)copy).SqlAll = SqlAll;
			}
		}
		#endregion

		public string SqlAll = ""; // SQL запрос, текст запроса

		[XmlElement("FormID")]
		public string FormId = "aaa_new"; // Идентификатор запроса, по которому сервер определяет, как запрашивать таблицу
		[XmlElement("TargetID")]
		public string TargetId = "0"; // Параметр запроса, то есть часть, обозначющаяя
		// К какому инструменту должен относиться запрос

		public TableXmlDescription TableDescription = new TableXmlDescription();

	}
}
