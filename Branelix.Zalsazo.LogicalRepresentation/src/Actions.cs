/*
 * Enumerates the 38 permission-controlled actions, each pinned to an explicit integer from 0 to 37
 * without gaps, so the numbers stay the same if members are reordered. GetDefaultActionList keys
 * its table by these members.
 */
namespace Branelix.Zalsazo.LogicalRepresentation
{
	public enum Actions
	{
		EditTask = 0,
		CreateWorkspace = 1,
		DeleteWorkspace = 2,
		AddTask = 3,
		CopyTask = 4,
		EditCriteriaTask = 5,
		EditTableTask = 6,
		EditGraphsTask = 7,
		EditAddressTask = 8,
		EditParametersTask = 9,
		DeleteTask = 10,
		StartTask = 11,
		StopTask = 12,
		AddMetric = 13,
		AddCriteria = 14,
		CreateOrdersTable = 15,
		CreateTradesTable = 16,
		CreateSignalsTable = 17,
		ImportMetrics = 18,
		ExportMetrics = 19,
		ImportCriteria = 20,
		ExportCriteria = 21,
		AddCriteriaGroup = 22,
		DeleteCriteriaGroup = 23,
		AddParticipantsFirmGroup = 24,
		DeleteParticipantsFirmGroup = 25,
		EditMetric = 26,
		EditCriteria = 27,
		DeleteMetric = 28,
		DeleteCriteria = 29,
		CreateRestsTable = 30,
		ShowGroupTable = 31,
		Positions = 32,
		ExportGerber = 33,
		PositionGerber = 34,
		ExportExcel = 35,
		PositionExcel = 36,
		PositionResultsAll = 37,
	}
}
