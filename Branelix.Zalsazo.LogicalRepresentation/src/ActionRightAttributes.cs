/*
 * Holds, for one action, a permission flag and a message-format fragment, and builds the default
 * table of these keyed by Actions. GetDefaultActionList returns a new dictionary with an entry for
 * each of the 38 Actions members, all starting with Right false, so every action is denied until a
 * caller grants it through SetRight. The formats are Russian phrase endings with a {0} slot just
 * before the final period, ready for string.Format.
 */
using System.Collections.Generic;

namespace Branelix.Zalsazo.LogicalRepresentation
{
	public class ActionRightAttributes
	{
		/// <summary>
		/// Takes the format first and the flag second; both are stored as given, with no check for
		/// null or for a {0} slot in the format.
		/// </summary>
		public ActionRightAttributes(string messageFormat, bool right)
		{
			MessageFormat = messageFormat;
			Right = right;
		}

		/// <summary>
		/// The setter is private, so after construction this flag changes only through SetRight.
		/// </summary>
		public bool Right { get; private set; }

		/// <summary>
		/// With string.Format, an argument of " 5" fills {0}, so "запуска задания{0}." becomes
		/// "запуска задания 5."; an empty argument leaves the bare phrase with its period.
		/// </summary>
		public string MessageFormat { get; private set; }

		/// <summary>
		/// Changes this instance in place; since dictionary values are these objects themselves,
		/// calling it on a value taken from a table updates that table's entry.
		/// </summary>
		public void SetRight(bool right)
		{
			Right = right;
		}

		public static Dictionary<Actions, ActionRightAttributes> GetDefaultActionList()
		{
			// Every call builds a fresh dictionary and fresh entries, so granting a right in one
			// table never changes another. The collection initializer calls Add, so listing an
			// Actions key twice would throw ArgumentException when this runs.
			return new Dictionary<Actions, ActionRightAttributes>
			       	{
						{Actions.EditTask, new ActionRightAttributes("редактирования задания{0}.", false)},
						{Actions.CreateWorkspace, new ActionRightAttributes("создания рабочей области модуля{0}.", false)},
						{Actions.DeleteWorkspace, new ActionRightAttributes("удаления рабочей области{0} модуля.", false)},
						{Actions.AddTask, new ActionRightAttributes("добавления задания{0}.", false)},
						{Actions.CopyTask, new ActionRightAttributes("копирования задания{0}.", false)},
						{Actions.EditCriteriaTask, new ActionRightAttributes("редактирования используемых заданием{0} критериев.", false)},
						{Actions.EditTableTask, new ActionRightAttributes("редактирования используемых заданием{0} таблиц.", false)},
						{Actions.EditGraphsTask, new ActionRightAttributes("редактирования графика для задания{0}.", false)},
						{Actions.EditAddressTask, new ActionRightAttributes("редактирования рассылки по заданию{0}.", false)},
						{Actions.EditParametersTask, new ActionRightAttributes("редактирования параметров задания{0}.", false)},
						{Actions.DeleteTask, new ActionRightAttributes("удаления задания{0}.", false)},
						{Actions.StartTask, new ActionRightAttributes("запуска задания{0}.", false)},
						{Actions.StopTask, new ActionRightAttributes("останова задания{0}.", false)},
						{Actions.AddMetric, new ActionRightAttributes("добавления новых метрик{0}.", false)},
						{Actions.AddCriteria, new ActionRightAttributes("добавления новых критериев{0}.", false)},
						{Actions.CreateOrdersTable, new ActionRightAttributes("создания таблицы заявок{0}.", false)},
						{Actions.CreateTradesTable, new ActionRightAttributes("создания таблицы сделок{0}.", false)},
						{Actions.CreateSignalsTable, new ActionRightAttributes("создания таблицы сигналов{0}.", false)},
						{Actions.ImportMetrics, new ActionRightAttributes("импорта метрик{0}.", false)},
						{Actions.ExportMetrics, new ActionRightAttributes("экспорта метрик{0}.", false)},
						{Actions.ImportCriteria, new ActionRightAttributes("импорта критериев{0}.", false)},
						{Actions.ExportCriteria, new ActionRightAttributes("экспорта критериев{0}.", false)},
						{Actions.AddCriteriaGroup, new ActionRightAttributes("добавления группы критериев{0}.", false)},
						{Actions.DeleteCriteriaGroup, new ActionRightAttributes("удаления группы критериев{0}.", false)},
						{Actions.AddParticipantsFirmGroup, new ActionRightAttributes("добавления группы участников{0}.", false)},
						{Actions.DeleteParticipantsFirmGroup, new ActionRightAttributes("удаления группы участников{0}.", false)},
						{Actions.EditMetric, new ActionRightAttributes("редактирования метрики{0}.", false)},
						{Actions.EditCriteria, new ActionRightAttributes("редактирования критерия{0}.", false)},
						{Actions.DeleteMetric, new ActionRightAttributes("удаления метрики{0}.", false)},
						{Actions.DeleteCriteria, new ActionRightAttributes("удаления критериея{0}.", false)},
						{Actions.CreateRestsTable, new ActionRightAttributes("создания таблицы портфелей{0}.", false)},
						{Actions.ShowGroupTable, new ActionRightAttributes("показа таблицы с группами{0}.", false)},
						{Actions.Positions, new ActionRightAttributes("просмотра позиций{0}.", false)},
						{Actions.ExportGerber, new ActionRightAttributes("экспорта позиций в Gerber{0}.", false)},
						{Actions.PositionGerber, new ActionRightAttributes("просмотра позиций Gerber{0}.", false)},
						{Actions.ExportExcel, new ActionRightAttributes("экспорта позиций в Excel{0}.", false)},
						{Actions.PositionExcel, new ActionRightAttributes("просмотра позиций в Excel{0}.", false)},
						{Actions.PositionResultsAll, new ActionRightAttributes("просмотра всех результатов по позициям{0}.", false)},
					};
		}
	}
}
