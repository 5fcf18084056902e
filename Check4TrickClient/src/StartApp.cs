/*
 * Configures and starts the Check4Trick client: Main sets the application name and product type in
 * the shared GlobalSettings, then hands control to EntryPoint.Run with a customizer callback. The
 * customizer works on the shared GlobalSettings.StateTree. It hides every top-level node whose
 * GUID is not in an allowed-module list. If the portfolio tables branch is absent, it then builds
 * that branch with five child tables under the tables node.
 */
using System;
using System.Linq;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Pelvono.GUI;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.Tools;

namespace Check4TrickClient
{
    static class StartApp
    {
        /// <summary>
        /// Puts the main thread in a single-threaded apartment, which COM-based UI components
        /// expect.
        /// </summary>
        [STAThread]
        static void Main()
        {
            GlobalSettings.AppName = "Клиент Check4Trick";
            GlobalSettings.Product = ProductType.Check4Trick;
            // The customizer is passed as a delegate; when it runs is decided by EntryPoint.Run,
            // not here.
            EntryPoint.Run(CheckForTrickCustomizer);
        }

        private static void CheckForTrickCustomizer()
        {
            // Allowed modules: only membership is used, through Contains, so the order of entries
            // does not matter and a repeated GUID has no extra effect.
            var check4TrickModules = new System.Collections.Generic.List<Guid>
            {
                GlobalSettings.VirtualWorkspaceGuid,
                GlobalSettings.TasksGuid,
                GlobalSettings.WorkspacesGuid,
                GlobalSettings.BoardGuid,
                GlobalSettings.TablesGuid,
                GlobalSettings.MetricsGuid,
                GlobalSettings.CritereaGuid,
                GlobalSettings.InsrumentsGuid,
                GlobalSettings.ParticipantsGuid,
                GlobalSettings.TablesGuid,
                GlobalSettings.TradesTablesGuid,
                GlobalSettings.OrdersTablesGuid,
                GlobalSettings.RestsTablesGuid,
                GlobalSettings.RestsIntermediateDayTablesGuid,
                GlobalSettings.RestsIntermediateHourTablesGuid,
                GlobalSettings.RestsDayTablesGuid,
                GlobalSettings.RestsHourTablesGuid,
                GlobalSettings.RestsMinuteTablesGuid,
                // метрики задачи
                GlobalSettings.TaskMetrics1Guid,
                GlobalSettings.TaskMetrics2Guid
            };

            // Only direct children of the tree root are compared. A listed GUID therefore saves a
            // node here only if it is a top-level node's Id; for example, a top-level node whose
            // Id is absent from the list lands in hideList.
            var hideList = GlobalSettings.StateTree.TreeRoot.Nodes.Cast<SystemStateNode>().Where(node => !check4TrickModules.Contains(node.Id)).Select(node => node.Id).ToList();

            foreach (var id in hideList)
            {
                // Each Id is looked up again by GUID, and a null result is skipped instead of
                // failing.
                var systemStateNode = GlobalSettings.StateTree.FindByGuid(id);
                if (systemStateNode != null) systemStateNode.Visible = false;
            }

            // The branch is built only when no node with RestsTablesGuid exists, so a tree that
            // already has it is left unchanged.
            var restsTablesNode = GlobalSettings.StateTree.FindByGuid(GlobalSettings.RestsTablesGuid);
            if (restsTablesNode == null)
            {
                // Without a tables node there is nowhere to attach the branch, and nothing is
                // added.
                var tablesNode = GlobalSettings.StateTree.FindByGuid(GlobalSettings.TablesGuid);
                if (tablesNode != null)
                {
                    // This runs after the hiding loop, so the loop never touches the new node; it
                    // is made visible explicitly.
                    var restsNode = new SystemStateNode
                    {
                        Name = "Таблицы портфелей",
                        ImageIndex = 14, Id = GlobalSettings.RestsTablesGuid,
                        RefreshTime = 30000,
                        Visible = true
                    };
                    // Every child uses the same ImageIndex and RefreshTime values as its parent.
                    restsNode.AddNode(new SystemStateNode
                    {
                        Name = "Таблицы промежуточных портфелей (день)", ImageIndex = 14,
                        Id = GlobalSettings.RestsIntermediateDayTablesGuid,
                        RefreshTime = 30000,
                        Visible = true
                    });
                    restsNode.AddNode(new SystemStateNode
                    {
                        Name = "Таблицы промежуточных портфелей (час)", ImageIndex = 14,
                        Id = GlobalSettings.RestsIntermediateHourTablesGuid,
                        RefreshTime = 30000,
                        Visible = true
                    });
                    restsNode.AddNode(new SystemStateNode
                    {
                        Name = "Таблицы портфелей (день)", ImageIndex = 14, Id = GlobalSettings.RestsDayTablesGuid,
                        RefreshTime = 30000,
                        Visible = true
                    });
                    restsNode.AddNode(new SystemStateNode
                    {
                        Name = "Таблицы портфелей (час) ", ImageIndex = 14, Id = GlobalSettings.RestsHourTablesGuid,
                        RefreshTime = 30000,
                        Visible = true
                    });
                    restsNode.AddNode(new SystemStateNode
                    {
                        Name = "Таблицы портфелей (минута) ", ImageIndex = 14, Id = GlobalSettings.RestsMinuteTablesGuid,
                        RefreshTime = 30000,
                        Visible = true
                    });
                    // The branch is attached only after all five children are added, so it arrives
                    // complete.
                    tablesNode.AddNode(restsNode);
                }
            }
        }
    }
}
