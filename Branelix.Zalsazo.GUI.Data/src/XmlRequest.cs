using System;
using System.Collections;
using System.Xml;

namespace Branelix.Zalsazo.GUI.Data
{
    public class XmlRequest
    {
        /// <summary>
        /// Static, so every request from this process carries the same window_id.
        /// </summary>
        public static Guid InstanceId = Guid.NewGuid();
        public readonly Hashtable Defaults = new Hashtable();
        public SqlBranch[] Sql;
        public string FormId;
        public string TargetId = "0";

        public XmlRequest(SqlBranch[] inSql, string inFormId, string inTargetId = "0")
        {
            FormId = inFormId;
            TargetId = inTargetId;

            Defaults.Add("getfromdb", "false");
            Defaults.Add("ext_session_id", "-1");
            Defaults.Add("ext_order_id", "-1");
            Defaults.Add("ext_doc_id", "-1");
            Defaults.Add("ext_order_type", FormId);
            Defaults.Add("ext_doc_type", FormId);
            Defaults.Add("ext_error_state", "10");
            Defaults.Add("ext_error_message", "start");
            Defaults.Add("window_id", InstanceId.ToString());
            
            Sql = new SqlBranch[inSql.Length];
            inSql.CopyTo(Sql, 0);
        }

        /// <summary>
        /// changeSchema is not used.
        /// </summary>
        public XmlRequest(SqlBranch[] inSql, string inFormId, bool changeSchema) 
            : this(inSql, inFormId, "0")
        { }

        public XmlRequest(SqlBranch inSql, string inFormId) 
            : this(new[]{inSql}, inFormId, "0")
        { }

        public string ToXml()
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("root"));

            var header = doc.CreateElement("header");
            doc.FirstChild.AppendChild(header);

            var formId = doc.CreateElement("formid");
            formId.InnerText = FormId;
            header.AppendChild(formId);

            var targeId = doc.CreateElement("target_id");
            targeId.InnerText = TargetId;
            header.AppendChild(targeId);

            // Hashtable order is not defined, so the header elements may come in any order.
            var e = Defaults.GetEnumerator();
            while (e.MoveNext())
            {
                XmlElement elem = doc.CreateElement((string) e.Key);
                elem.InnerText = (string) e.Value;
                header.AppendChild(elem);
            }

            var data = doc.CreateElement("object_data");
            doc.FirstChild.AppendChild(data);
            
            var counter = 1;
            // Walking backwards offsets the prepending in AddToXmlDocument, so sql elements end up
            // in array order. Query branches are numbered data_1, data_2 from the last one back;
            // update branches get no data path.
            for (int i = Sql.Length - 1; i >= 0; i--)
            {
                var sql = Sql[i];
                if (sql.IsUpdate)
                {
                    sql.AddToXmlDocument(doc, "");
                }
                else
                {
                    sql.AddToXmlDocument(doc, string.Format("data_{0}", counter));
                    counter++;
                }
            }

            XmlElement filter = doc.CreateElement("filter");
            doc.FirstChild.AppendChild(filter);

            XmlElement links = doc.CreateElement("links_object");
            doc.FirstChild.AppendChild(links);

            XmlElement footer = doc.CreateElement("footer");
            doc.FirstChild.AppendChild(footer);

            var footerHash = new Hashtable
                                 {
                                     {"max_count", "1000000"},
                                     {"current_count", "1"},
                                     {"max_value", "1"}
                                 };
            var footerEnum = footerHash.GetEnumerator();
            while (footerEnum.MoveNext())
            {
                XmlElement elem = doc.CreateElement((string) footerEnum.Key);
                elem.InnerText = (string) footerEnum.Value;

                footer.AppendChild(elem);
            }

            XmlElement action = doc.CreateElement("action");
            footer.AppendChild(action);

            XmlAttribute actionAttr = doc.CreateAttribute("value");
            actionAttr.Value = "refresh";
            action.Attributes.Append(actionAttr);

            // The declaration is prepended by hand because OuterXml on a document without one
            // omits it.
            return "<?xml version = '1.0' encoding = 'windows-1251'?>" + doc.OuterXml;
        }
    }
}
