using System.IO;
using System.Xml;
using Branelix.Zalsazo.ClientLogic.ClientGroups;
using Branelix.Zalsazo.LogicalRepresentation;
using Xunit;

namespace Check4Trick.Tests
{
    public class ClientGroupsTests
    {
        [Fact]
        public void ExportWritesGroupsListWithTraders()
        {
            var path = Path.GetTempFileName();
            var groups = new[]
            {
                new ClientGroup("7", "Связанные", "две фирмы", new[] {new Client("MC001", "C1"), new Client("MC002", "C2")}),
                new ClientGroup("8", "Пустая", "", new Client[0])
            };

            Assert.True(ClientGroupsUtils.Export(path, groups));

            var doc = new XmlDocument();
            doc.Load(path);
            var list = doc.SelectNodes("/GroupsList/Group");
            Assert.Equal(2, list.Count);
            Assert.Equal("7", list[0].Attributes["ID"].Value);
            Assert.Equal("Связанные", list[0]["Name"].InnerText);
            Assert.Equal("две фирмы", list[0]["Description"].InnerText);
            var traders = list[0].SelectNodes("List/Trader");
            Assert.Equal(2, traders.Count);
            Assert.Equal("MC002", traders[1].Attributes["FirmID"].Value);
            Assert.Equal("C2", traders[1].Attributes["ClientCode"].Value);
            Assert.Empty(list[1].SelectNodes("List/Trader"));
            File.Delete(path);
        }
    }
}
