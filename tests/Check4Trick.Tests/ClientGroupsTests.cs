/*
 * Runs client-group and client-group-task operations against the program's DataFactory after
 * signing in. Each test creates its own rows (groups with a TCG prefix, tasks through Insert) and
 * deletes them again itself. Results are compared as joined strings, so a mismatch shows every
 * field at once.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Branelix.Pelvono.GUI.ClientPresenters;
using Branelix.Pelvono.GUI.ClientViews;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Zalsazo.ClientLogic;
using Branelix.Zalsazo.ClientLogic.ClientGroups;
using Branelix.Zalsazo.LogicalRepresentation;
using Xunit;

namespace Check4Trick.Tests
{
    /// <summary>
    /// Client groups and client-group tasks through the program's DataFactory, signed in to the
    /// gateway as c4t_br.
    /// </summary>
    public class ClientGroupsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the sign-in runs before every test.
        /// </summary>
        public ClientGroupsTests()
        {
            TestProgram.SignIn();
        }

        /// <summary>
        /// Builds one line per group whose Id starts with prefix, as Id|Name|Description|clients,
        /// with the clients written as FirmId/ClientCode, sorted and joined by commas. Groups are
        /// joined by ';' in the order GetClientGroups returns them; the expected value in the
        /// export test shows the format.
        /// </summary>
        private static string Groups(string prefix)
        {
            return string.Join(";", DataManager.DataFactory.GetClientGroups().Where(g => g.Id.StartsWith(prefix))
                .Select(g => g.Id + "|" + g.Name + "|" + g.Description + "|" + string.Join(",", g.GroupClients.Select(c => c.FirmId + "/" + c.ClientCode).OrderBy(c => c))));
        }

        [Fact]
        public void GroupsExportedImportBackTheSameAndABrokenFileIsRefused()
        {
            // Import reads its schema from the working folder, the program's bin/.
            Directory.SetCurrentDirectory(GlobalSettings.StartupPath);
            // A GUID name keeps parallel or repeated runs from sharing a file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var factory = DataManager.DataFactory;
            factory.AddClientGroup(new ClientGroup("TCG1", "Пара «A&B»", "две фирмы", new Client[0]));
            factory.AddClients(new[] {new Client("MC0001", "CL001"), new Client("MC0003", "CL005")}, "TCG1");
            factory.AddClientGroup(new ClientGroup("TCG2", "Пустая", "", new Client[0]));
            string before = Groups("TCG");

            Assert.True(ClientGroupsUtils.Export(file, DataManager.DataFactory.GetClientGroups().Where(g => g.Id.StartsWith("TCG"))));
            factory.DeleteClientGroup("TCG1");
            factory.DeleteClientGroup("TCG2");
            // The groups are deleted first, so every TCG group present afterwards comes from the
            // file.
            foreach (var group in ClientGroupsUtils.Import(file))
                factory.AddClientGroup(group);

            // The name's «A&B» has to pass through the XML file and back unchanged. TCG2, with an
            // empty description and no clients, ends in two empty fields.
            Assert.Equal("TCG1|Пара «A&B»|две фирмы|MC0001/CL001,MC0003/CL005;TCG2|Пустая||", before);
            Assert.Equal(before, Groups("TCG"));
            // A group holding only an ID and an empty List is refused by Import with
            // InvalidDataException.
            File.WriteAllText(file, "<GroupsList><Group ID=\"X\"><List/></Group></GroupsList>");
            Assert.Throws<InvalidDataException>(() => ClientGroupsUtils.Import(file));
            factory.DeleteClientGroup("TCG1");
            factory.DeleteClientGroup("TCG2");
            File.Delete(file);
        }

        /// <summary>
        /// Inserts one fixed task in state N with fractional TimeRange and Threshold and returns
        /// the new TaskId.
        /// </summary>
        private static int Insert(string name)
        {
            return DataManager.DataFactory.InsertClientGroupTask(new ClientGroupProcessingTask
            {
                TaskName = name, SecCode = "GAZP", SecBoard = "EQNE", Start = new DateTime(2024, 3, 1, 10, 0, 0), End = new DateTime(2024, 3, 1, 18, 30, 15),
                TimeRange = 60.5f, ShiftTimeRange = 30, TimeStep = 4, Threshold = 2.5f, TaskState = "N"
            });
        }

        [Fact]
        public void TaskInsertedUnderARussianCultureReadsBackTheSame()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // ru-RU writes decimals with a comma and dates as dd.MM.yyyy. string.Join formats with
            // the current culture, so the expected text reads 60,5 and 01.03.2024 10:00:00.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                int id = Insert("Поиск 'групп'");
                var t = DataManager.DataFactory.GetClientGroupTasks().Single(x => x.TaskId == id);
                // The row is deleted before the assertion, so a failed comparison still leaves no
                // task behind.
                DataManager.DataFactory.DeleteClientGroupTask(id.ToString());

                Assert.Equal("Поиск 'групп'|GAZP|EQNE|01.03.2024 10:00:00|01.03.2024 18:30:15|60,5|30|4|2,5|N",
                    string.Join("|", t.TaskName, t.SecCode, t.SecBoard, t.Start, t.End, t.TimeRange, t.ShiftTimeRange, t.TimeStep, t.Threshold, t.TaskState));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ASecondTaskIsNotStartedWhileOneRuns()
        {
            var folder = new SystemStateNode("Расчет групп клиентов");
            foreach (int id in new[] {Insert("Первое"), Insert("Второе")})
                ClientGroupsLoaderAuxiliary.AddClientGroupTaskToTree(DataManager.DataFactory.GetClientGroupTasks().Single(t => t.TaskId == id), folder);
            // StartTaskCommand is a non-public nested type, so it is found by reflection and built
            // with the tree node as its constructor argument.
            var start = typeof(ClientGroupTaskCommands).GetNestedType("StartTaskCommand", BindingFlags.NonPublic);
            var first = (SystemStateNode) folder.Nodes[0];
            var second = (SystemStateNode) folder.Nodes[1];

            // The first start returns an empty result from Answering; the second, while the first
            // task runs, returns one entry, "Информация".
            Assert.Empty(WinFormsInput.Answering(((ICommand) Activator.CreateInstance(start, first)).Execute));
            Assert.Equal(new[] {"Информация"}, WinFormsInput.Answering(((ICommand) Activator.CreateInstance(start, second)).Execute));

            // Each node's Params.Tag holds its task's id as a string.
            var states = DataManager.DataFactory.GetClientGroupTasks().Where(t => t.TaskId.ToString() == first.Params.Tag || t.TaskId.ToString() == second.Params.Tag);
            // Ordered by id, the first task is in state P and the second is still in N, the state
            // Insert gave it.
            Assert.Equal("P,N", string.Join(",", states.OrderBy(t => t.TaskId).Select(t => t.TaskState)));
            DataManager.DataFactory.DeleteClientGroupTask(first.Params.Tag);
            DataManager.DataFactory.DeleteClientGroupTask(second.Params.Tag);
        }
    }
}
