/*
 * Reads one task's chart points through the program's connector, adds a later point to the
 * database, and checks that the next update appends only that point. It then checks that a chart
 * survives being disposed twice.
 */
using System;
using System.Data;
using System.Linq;
using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Data;
using Branelix.Pelvono.GUI.Tools;
using SliChart.NET;
using Xunit;

namespace Check4Trick.Tests
{
    /// <summary>
    /// The chart data of the sample database, read through the program's connector from the gateway
    /// that stubs/backend.sh started (C4T_PORT): a task's chart.
    /// </summary>
    public class ChartsTests
    {
        public ChartsTests()
        {
            TestProgram.SignIn();
        }

        private static void Execute(string sql)
        {
            GlobalSettings.Sdbc.ExecuteQueries(new[] {sql});
        }

        [Fact]
        public void TaskChartLoadsItsPointsThenOnlyTheNewOnes()
        {
            var task = new SystemStateNode("Контроль крупных сделок");
            // The chart is taken as the first child of the task's first child, so this relies on
            // the order in which AddGraphNodes builds the nodes.
            task.AddGraphNodes(new TaskData(2));
            var chart = (SystemStateNode) ((SystemStateNode) task.Nodes[0]).Nodes[0];
            chart.Initialize();
            var data = (UpdatableChartData) chart.Data;
            // The later assertions read this same table, so each UpdateData has to fill it in
            // place.
            var points = ((DataTable[]) data.Data)[0];

            Assert.True(data.UpdateData());
            Assert.Equal(new[] {20000.0, 12525, 25100, 5020, 70252, 250000}, points.Rows.Cast<DataRow>().Select(r => Convert.ToDouble(r["UserMetric_0"])));
            Assert.EndsWith("101504", (string) points.Rows[0]["DATETIME"]);

            // The new row is dated on the latest RecDate already stored. Its EvTime of 170000 lets
            // the finally block delete it.
            Execute("INSERT INTO FRC_USERMONITORCHARTS (ChartID, RecDate, EvTime, UserMetric_0) SELECT 1, max(RecDate), 170000, 777 FROM FRC_USERMONITORCHARTS");
            try
            {
                Assert.True(data.UpdateData());
                // The six loaded points plus the one inserted make 7 rows, so the update appended
                // the new point rather than reloading the others.
                Assert.Equal(7, points.Rows.Count);
                Assert.Equal(777.0, Convert.ToDouble(points.Rows[6]["UserMetric_0"]));
            }
            finally
            {
                Execute("DELETE FROM FRC_USERMONITORCHARTS WHERE EvTime = 170000");
            }

            // A chart disposed by its form and again by its owner.
            var drawn = new TSliChart();
            drawn.Dispose();
            // Disposing a second time must not throw.
            drawn.Dispose();
        }
    }
}
