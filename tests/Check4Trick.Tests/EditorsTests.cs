/*
 * Exercises the editor classes against a live session: a metric and a criterion are saved and
 * loaded back, a criteria group is created and renamed through its modify dialog by simulated
 * typing and clicks, and a metric linked to a task is deleted only after its confirmation question
 * is answered. xUnit builds a new instance for every test, so the constructor signs in and
 * initializes the metrics and criteria nodes of the state tree before each one. Every test removes
 * the rows it wrote with direct SQL as its last step. Rows are compared as strings joined with "|"
 * so one assertion covers every field.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.Container.Viewers;
using Branelix.Pelvono.GUI.Dialogs.Editors;
using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.Reports;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Tools.Components.ModifyControl;
using Xunit;
using static Check4Trick.Tests.WinFormsInput;

namespace Check4Trick.Tests
{
    /// <summary>
    /// Metrics, criteria and their groups saved, read and deleted by the program's editor classes,
    /// signed in to the gateway of stubs/backend.sh as c4t_br with GlobalSettings set as EntryPoint
    /// sets them.
    /// </summary>
    public class EditorsTests
    {
        public EditorsTests()
        {
            // Signing in comes first because the tree lookups below go through GlobalSettings.
            TestProgram.SignIn();
            GlobalSettings.StateTree.FindByGuid(GlobalSettings.MetricsGuid).Initialize();
            GlobalSettings.StateTree.FindByGuid(GlobalSettings.CritereaGuid).Initialize();
        }

        /// <summary>
        /// Runs a select whose single result column must be named N. The column type passed is int,
        /// so the unboxing cast expects Scalar to come back as an int; callers pass count(*) AS N.
        /// </summary>
        private static int Number(string sql)
        {
            return (int) GlobalSettings.Sdbc.ExecuteSelectSql(sql, new[] {"N"}, new[] {typeof(int)}).Scalar;
        }

        [Fact]
        public void MetricAndCriterionWithItsReportParametersLoadAsSaved()
        {
            // The name holds single quotes, which an SQL string literal has to carry, so the round
            // trip also checks that they survive saving.
            var metric = new MetricData {Name = "Средняя 'цена'", TableId = 2, EvType = "5", Filter = "КолвоСделок > 0",
                Formula = "СуммаСделок/КолвоСделок", Format = "0.00", Comment = "проверка", ResultType = 7, Category = "Цена"};
            // Saving gives the metric its Id, which the loading constructor below reads back by.
            metric.Save(false);
            // IsOfficial is compared too although it is never set, so it must load as the same
            // default the new object had.
            Func<MetricData, string> metricFields = m => string.Join("|", m.Name, m.TableId, m.EvType, m.Filter, m.Formula, m.Format,
                m.Comment, m.ResultType, m.Category, m.IsOfficial);
            // The loaded copy comes from the database through the Id constructor, not from the
            // object in memory.
            Assert.Equal(metricFields(metric), metricFields(new MetricData(metric.Id)));

            // The Word report window lists the fields of the chosen template that the signal does not fill.
            var report = new ReportModify();
            // The report name is set before the parameter data, as the window takes them: the
            // template first, then the expression that fills its fields.
            report.SetReportName(ReportKind.RepNotify, "nstnot.dot");
            // The parameters are one expression of quoted strings joined with +, here naming the
            // field and its text.
            report.SetParamData("\"Причина=\"+\"Крупный объём\"");
            // ReportParams and RepNotify come from the report window, so the criterion stores
            // exactly what the window gives back; ReportParamsEx is set directly.
            var criterion = new CritereaData {Name = "Проверка", Formula = "TradeValue > 1", Message = "\"Сделка\"", Priority = "2",
                Period = 4, Initiator = "S", MergeTime = 600, Category = "Объём", ReportParams = report.GetReportParams(),
                RepNotify = report.GetReportName(ReportKind.RepNotify), ReportParamsEx = "\"CriteriaGroup=\"+\"1\""};
            criterion.Save(false);
            var loaded = new CritereaData(criterion.Id);
            Func<CritereaData, string> criterionFields = c => string.Join("|", c.Name, c.Filter, c.Formula, c.Message, c.Priority,
                c.Period, c.Initiator, c.MergeTime, c.Category, c.ReportParams, c.RepNotify, c.RepRequest, c.RepReport, c.ReportParamsEx);
            // RepRequest and RepReport are never set, so they must load as the same empty values
            // they had before saving.
            Assert.Equal(criterionFields(criterion), criterionFields(loaded));

            // A fresh window fed from the loaded criterion must return the same template name and
            // parameter expression that were saved.
            var shown = new ReportModify();
            shown.SetReportName(ReportKind.RepNotify, loaded.RepNotify);
            shown.SetParamData(loaded.ReportParams);
            Assert.Equal("\"Причина=\"+\"Крупный объём\"", shown.GetReportParams());
            Assert.Equal("nstnot.dot", shown.GetReportName(ReportKind.RepNotify));
            // Both rows are removed by the Ids assigned on save.
            GlobalSettings.Sdbc.ExecuteQueries(new[]
                {"DELETE FROM FRC_METRICS WHERE Metrics_ID = " + metric.Id, "DELETE FROM FRC_CRITERIA WHERE Criteria_ID = " + criterion.Id});
        }

        /// <summary>Types the name into the dialog's grid, as the user does, and presses "OK".</summary>
        private static int SaveNamed(ModifyDialog dialog, string name)
        {
            // Showing the dialog and pumping messages creates its controls, so the grid can be
            // clicked and its editor found.
            dialog.Show();
            Application.DoEvents();
            // Single requires the dialog to hold exactly one PropertyTable.
            var grid = dialog.Controls.OfType<PropertyTable>().Single().UserEdit;
            // Row 1, column 2 is the value cell of the first property, which the tests here use as
            // the name.
            Click(grid, 1, 2);
            // The click opens a TextBox editor inside the grid; Single fails if none or more than
            // one is there.
            TextBox text = grid.Controls.OfType<TextBox>().Single();
            text.Text = name;
            // Enter commits the typed text into the row before OK is pressed.
            PressKey(text, Keys.Enter);
            // An empty result from Answering means pressing OK finished without any message box to
            // answer.
            Assert.Empty(Answering(((Button) dialog.Controls["_butOk"]).PerformClick));
            // For a dialog built from a type this is the Id the save has just assigned.
            return dialog.MModifyObject.Id;
        }

        [Fact]
        public void CriteriaGroupDialogWritesTheEditedName()
        {
            // A dialog built from the type creates a new group.
            int id = SaveNamed(new ModifyDialog(typeof(CriteriaGroups)), "Новая группа");
            Assert.Equal("Новая группа", new CriteriaGroups(id).Name);

            // A dialog built from an existing group must save under the same Id, so renaming
            // updates the row instead of adding one.
            Assert.Equal(id, SaveNamed(new ModifyDialog(new CriteriaGroups(id)), "Переименованная группа"));
            Assert.Equal("Переименованная группа", new CriteriaGroups(id).Name);
            GlobalSettings.Sdbc.ExecuteQueries(new[] {"DELETE FROM FRC_CRITERIAGROUPS WHERE CriteriaGroups_ID = " + id});
        }

        [Fact]
        public void DeletingAMetricThatATaskUsesIsRefusedOrTakesItsTaskLinksAlong()
        {
            // The view is created without running its constructor, so no control or window is
            // made; only the private check below is called on it.
            var view = (TableView) FormatterServices.GetUninitializedObject(typeof(TableView));
            // Without this the runtime would later finalize an object whose constructor never ran.
            GC.SuppressFinalize(view);
            // DeleteProhibit is private and is reached by reflection; it takes a table name and
            // the Id as a string and returns whether deletion is refused.
            MethodInfo prohibit = typeof(TableView).GetMethod("DeleteProhibit", BindingFlags.Instance | BindingFlags.NonPublic);
            var metric = new MetricData {Name = "Удаляемая", TableId = 1, EvType = "4", Formula = "Цена*2", ResultType = 7};
            metric.Save(false);
            // Links the metric to task 3, so the delete check finds a task that uses it.
            GlobalSettings.Sdbc.SendSilentRequest(new Branelix.Zalsazo.GUI.Data.XmlRequest(
                new Branelix.Zalsazo.GUI.Data.SqlBranch("INSERT INTO FRC_Tasks_Metrics (TaskID, MetricID) VALUES (3, " + metric.Id + ")"),
                GlobalSettings.UniversalFormId));

            // "На эту метрику ссылаются задачи ... Продолжить?": "Нет" keeps the metric.
            bool refused = false;
            // Answering "No" to the single question makes the check return true: the deletion is
            // refused.
            Assert.Single(Answering(() => refused = (bool) prohibit.Invoke(view, new object[] {"FRC_METRICS", metric.Id.ToString()}), DialogResult.No));
            Assert.True(refused);

            // The same question answered "Yes" makes the check return false, allowing the
            // deletion.
            Assert.Single(Answering(() => refused = (bool) prohibit.Invoke(view, new object[] {"FRC_METRICS", metric.Id.ToString()}), DialogResult.Yes));
            Assert.False(refused);
            // Delete returns an empty string when it succeeds.
            Assert.Equal("", TableView.Delete("FRC_METRICS", "Metrics_ID", metric.Id.ToString()));
            // After the delete neither the metric nor its link to task 3 is left.
            Assert.Equal(0, Number("SELECT count(*) AS N FROM FRC_METRICS WHERE Metrics_ID = " + metric.Id));
            Assert.Equal(0, Number("SELECT count(*) AS N FROM FRC_Tasks_Metrics WHERE MetricID = " + metric.Id));
        }
    }
}
