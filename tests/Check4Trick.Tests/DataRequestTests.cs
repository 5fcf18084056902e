/*
 * Checks that XmlRequest writes its SQL branches to XML in order, names the data element for the
 * query branch, and that XmlResponse turns a reply into a typed DataTable for that branch,
 * refusing rows whose cell count differs from the column count.
 */
using System;
using System.Xml;
using Branelix.Zalsazo.GUI.Data;
using Xunit;

namespace Check4Trick.Tests
{
    public class DataRequestTests
    {
        /// <summary>
        /// One update branch with no columns, then one query branch with three named columns of
        /// types int, string and double, under form id "form-7".
        /// </summary>
        private static XmlRequest TwoBranchRequest()
        {
            var update = new SqlBranch("UPDATE FRC_Tasks SET State=1 WHERE Task_ID=5");
            var query = new SqlBranch("SELECT Task_ID, Name, Weight FROM FRC_Tasks",
                                      new[] {"Task_ID", "Name", "Weight"},
                                      new[] {typeof(int), typeof(string), typeof(double)});
            return new XmlRequest(new[] {update, query}, "form-7");
        }

        [Fact]
        public void ToXmlKeepsBranchOrderAndNamesTheQueryData()
        {
            var req = TwoBranchRequest();
            var doc = new XmlDocument();
            // Only the text after the XML declaration's closing "?>" is loaded.
            doc.LoadXml(req.ToXml().Substring(req.ToXml().IndexOf("?>") + 2));

            Assert.Equal("form-7", doc.SelectSingleNode("/root/header/formid").InnerText);
            var sqls = doc.SelectNodes("/root/sql");
            Assert.Equal(2, sqls.Count);
            Assert.Equal("1", sqls[0].Attributes["update"].Value);
            Assert.StartsWith("UPDATE", sqls[0]["string"].InnerText);
            // Only the update branch carries update="1".
            Assert.Null(sqls[1].Attributes["update"]);
            Assert.Equal("root/object_data/data_1", sqls[1]["path"].InnerText);
            var into = sqls[1].SelectNodes("into");
            Assert.Equal(new[] {"Task_ID", "Name", "Weight"},
                         new[] {into[0].Attributes["colname"].Value, into[1].Attributes["colname"].Value, into[2].Attributes["colname"].Value});
            Assert.NotNull(doc.SelectSingleNode("/root/object_data/data_1"));
            // ToXml also sets the query branch's TableName, which the reply tests below rely on by
            // calling ToXml before building an XmlResponse.
            Assert.Equal("data_1", req.Sql[1].TableName);
        }

        [Fact]
        public void ResponseFillsTypedColumnsOfTheQueryBranch()
        {
            var req = TwoBranchRequest();
            req.ToXml();
            var reply = new XmlDocument();
            // "1,5" reads as 1.5, an empty int cell reads as 0, and "~" in a double column reads
            // as positive infinity.
            reply.LoadXml("<root><object_data><data_1>" +
                          "<row><c>5</c><c>Официальный</c><c>1,5</c></row>" +
                          "<row><c></c><c>b</c><c>~</c></row>" +
                          "</data_1></object_data></root>");

            var table = new XmlResponse(reply, req).Table;

            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(5, table.Rows[0]["Task_ID"]);
            Assert.Equal("Официальный", table.Rows[0]["Name"]);
            Assert.Equal(1.5, table.Rows[0]["Weight"]);
            Assert.Equal(0, table.Rows[1]["Task_ID"]);
            Assert.Equal(double.PositiveInfinity, table.Rows[1]["Weight"]);
        }

        [Fact]
        public void ResponseWithWrongColumnCountHasNoTable()
        {
            var req = TwoBranchRequest();
            req.ToXml();
            var reply = new XmlDocument();
            reply.LoadXml("<root><object_data><data_1><row><c>5</c></row></data_1></object_data></root>");

            var response = new XmlResponse(reply, req);

            // One cell against three declared columns makes reading Table throw, and the
            // exception's type is exactly Exception.
            Assert.Throws<Exception>(() => response.Table);
        }
    }
}
