using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.ClientViews;
using Branelix.Pelvono.GUI.Container.Viewers;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Dialogs.Editors;
using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.Reports;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Tools.Components.ModifyControl;
using Branelix.Zalsazo.LogicalRepresentation;
using Xunit;
using static Check4Trick.Tests.WinFormsInput;

namespace Check4Trick.Tests
{
    /// <summary>
    /// Metrics, criteria and their groups saved, read and deleted by the program's editor classes,
    /// signed in to the gateway of stubs/backend.sh as c4t_br with GlobalSettings set as EntryPoint
    /// sets them.
    /// </summary>
    [Collection("WinForms")]
    public class EditorsTests
    {
        public EditorsTests()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string url = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("C4T_PORT") ?? "18080") + "/safranadmin/";
            GlobalSettings.StartupPath = dir;
            GlobalSettings.DataDir = Path.Combine(dir, "Data") + Path.DirectorySeparatorChar;
            GlobalSettings.DefaultConfigFile = GlobalSettings.DataDir + "DefaultConfig.xml";
            GlobalSettings.DbConnector = "XML2SQL";
            GlobalSettings.PreLoginUrl = url + "Login2AdminDB.do";
            GlobalSettings.LoginSendUrl = url + "connect2db.noform.do";
            GlobalSettings.RequestSendUrl = url + "ShowForm.do";
            GlobalSettings.UserLogin = "c4t_br";
            GlobalSettings.UserPasswd = "c4tbr-pass";
            GlobalSettings.Market = new Market("safraneq_cl", "Фондовый рынок", "EQ");
            GlobalSettings.Sdbc = new Xml2SqlConnector();
            GlobalSettings.UserId = Number("SELECT User_ID AS N FROM PELVONO.UG_USERS WHERE USER_CODE = 'c4t_br'");
            if (DataManager.DataFactory == null)
                DataManager.DataFactory = new Branelix.Pelvono.GUI.ClientViews.DataFactory();
            GlobalSettings.StateTree = SystemState.Load();
            GlobalSettings.StateTree.FindByGuid(GlobalSettings.MetricsGuid).Initialize();
            GlobalSettings.StateTree.FindByGuid(GlobalSettings.CritereaGuid).Initialize();
        }

        private static int Number(string sql)
        {
            return (int) GlobalSettings.Sdbc.ExecuteSelectSql(sql, new[] {"N"}, new[] {typeof(int)}).Scalar;
        }

        /// <summary>Runs the action answering each message box it shows; the number of boxes is returned.</summary>
        private static int Answering(DialogResult answer, Action action)
        {
            var shown = new HashSet<Form>();
            using (var timer = new Timer {Interval = 50})
            {
                timer.Tick += delegate
                {
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal && shown.Add(f)).ToList())
                        box.DialogResult = answer;
                };
                timer.Start();
                action();
            }
            return shown.Count;
        }

        [Fact]
        public void MetricAndCriterionWithItsReportParametersLoadAsSaved()
        {
            var metric = new MetricData {Name = "Средняя 'цена'", TableId = 2, EvType = "5", Filter = "КолвоСделок > 0",
                Formula = "СуммаСделок/КолвоСделок", Format = "0.00", Comment = "проверка", ResultType = 7, Category = "Цена"};
            metric.Save(false);
            Func<MetricData, string> metricFields = m => string.Join("|", m.Name, m.TableId, m.EvType, m.Filter, m.Formula, m.Format,
                m.Comment, m.ResultType, m.Category, m.IsOfficial);
            Assert.Equal(metricFields(metric), metricFields(new MetricData(metric.Id)));

            // The Word report window lists the fields of the chosen template that the signal does not fill.
            var report = new ReportModify();
            report.SetReportName(ReportKind.RepNotify, "nstnot.dot");
            report.SetParamData("\"Причина=\"+\"Крупный объём\"");
            var criterion = new CritereaData {Name = "Проверка", Formula = "TradeValue > 1", Message = "\"Сделка\"", Priority = "2",
                Period = 4, Initiator = "S", MergeTime = 600, Category = "Объём", ReportParams = report.GetReportParams(),
                RepNotify = report.GetReportName(ReportKind.RepNotify), ReportParamsEx = "\"CriteriaGroup=\"+\"1\""};
            criterion.Save(false);
            var loaded = new CritereaData(criterion.Id);
            Func<CritereaData, string> criterionFields = c => string.Join("|", c.Name, c.Filter, c.Formula, c.Message, c.Priority,
                c.Period, c.Initiator, c.MergeTime, c.Category, c.ReportParams, c.RepNotify, c.RepRequest, c.RepReport, c.ReportParamsEx);
            Assert.Equal(criterionFields(criterion), criterionFields(loaded));

            var shown = new ReportModify();
            shown.SetReportName(ReportKind.RepNotify, loaded.RepNotify);
            shown.SetParamData(loaded.ReportParams);
            Assert.Equal("\"Причина=\"+\"Крупный объём\"", shown.GetReportParams());
            Assert.Equal("nstnot.dot", shown.GetReportName(ReportKind.RepNotify));
        }

        /// <summary>Types the name into the dialog's grid, as the user does, and presses "OK".</summary>
        private static int SaveNamed(ModifyDialog dialog, string name)
        {
            dialog.Show();
            Application.DoEvents();
            var grid = dialog.Controls.OfType<PropertyTable>().Single().UserEdit;
            Click(grid, 1, 2);
            TextBox text = grid.Controls.OfType<TextBox>().Single();
            text.Text = name;
            PressKey(text, Keys.Enter);
            Assert.Equal(0, Answering(DialogResult.Cancel, () => ((Button) dialog.Controls["_butOk"]).PerformClick()));
            return dialog.MModifyObject.Id;
        }

        [Fact]
        public void CriteriaGroupDialogWritesTheEditedName()
        {
            int id = SaveNamed(new ModifyDialog(typeof(CriteriaGroups)), "Новая группа");
            Assert.Equal("Новая группа", new CriteriaGroups(id).Name);

            Assert.Equal(id, SaveNamed(new ModifyDialog(new CriteriaGroups(id)), "Переименованная группа"));
            Assert.Equal("Переименованная группа", new CriteriaGroups(id).Name);
        }

        [Fact]
        public void DeletingAMetricThatATaskUsesIsRefusedOrTakesItsTaskLinksAlong()
        {
            var view = (TableView) FormatterServices.GetUninitializedObject(typeof(TableView));
            GC.SuppressFinalize(view);
            MethodInfo prohibit = typeof(TableView).GetMethod("DeleteProhibit", BindingFlags.Instance | BindingFlags.NonPublic);
            var metric = new MetricData {Name = "Удаляемая", TableId = 1, EvType = "4", Formula = "Цена*2", ResultType = 7};
            metric.Save(false);
            GlobalSettings.Sdbc.SendSilentRequest(new Branelix.Zalsazo.GUI.Data.XmlRequest(
                new Branelix.Zalsazo.GUI.Data.SqlBranch("INSERT INTO FRC_Tasks_Metrics (TaskID, MetricID) VALUES (3, " + metric.Id + ")"),
                GlobalSettings.UniversalFormId));

            // "На эту метрику ссылаются задачи ... Продолжить?": "Нет" keeps the metric.
            bool refused = false;
            Assert.Equal(1, Answering(DialogResult.No, () => refused = (bool) prohibit.Invoke(view, new object[] {"FRC_METRICS", metric.Id.ToString()})));
            Assert.True(refused);

            Assert.Equal(1, Answering(DialogResult.Yes, () => refused = (bool) prohibit.Invoke(view, new object[] {"FRC_METRICS", metric.Id.ToString()})));
            Assert.False(refused);
            Assert.Equal("", TableView.Delete("FRC_METRICS", "Metrics_ID", metric.Id.ToString()));
            Assert.Equal(0, Number("SELECT count(*) AS N FROM FRC_METRICS WHERE Metrics_ID = " + metric.Id));
            Assert.Equal(0, Number("SELECT count(*) AS N FROM FRC_Tasks_Metrics WHERE MetricID = " + metric.Id));
        }
    }
}
