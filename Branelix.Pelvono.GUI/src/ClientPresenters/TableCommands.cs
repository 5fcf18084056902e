/*
 * Entry points that create the orders, trades, rests and signals tables. Each one first asks
 * GlobalSettings.Security.CheckAction for its action and returns silently if that is denied. Then
 * it creates a dialog, runs the matching creation method and disposes the dialog.
 */
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Pelvono.GUI.Dialogs;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.ClientPresenters
{
    internal static class TableCommands
    {
        internal static void CreateOrdersTable()
        {
            if (!GlobalSettings.Security.CheckAction(Actions.CreateOrdersTable, null))
                return;

            CreateDialog dialog = new CreateDialog();
            dialog.CreateOrdersTable();
            dialog.Dispose();
        }

        internal static void CreateTradesTable()
        {
            if (!GlobalSettings.Security.CheckAction(Actions.CreateTradesTable, null))
                return;

            CreateDialog dialog = new CreateDialog();
            dialog.CreateTradesTable();
            dialog.Dispose();
        }

        internal static void CreateRestsTable(bool isRestsFinal, RestsType restsTableType)
        {
            if (!GlobalSettings.Security.CheckAction(Actions.CreateRestsTable, null))
                return;

            // The global IsRestsFinal flag is set before the dialog runs and stays set after it
            // closes.
            GlobalSettings.CurrentSettings.IsRestsFinal = isRestsFinal;
            CreateRestsReportDialog dialog = new CreateRestsReportDialog();
            dialog.CreateRestsTable(restsTableType);
            dialog.Dispose();
        }

        internal static void CreateSignalsTable()
        {
            if (!GlobalSettings.Security.CheckAction(Actions.CreateSignalsTable, null))
                return;

            CreateDialog dialog = new CreateDialog();
            dialog.CreateSignalsTable();
            dialog.Dispose();
        }
    }
}
