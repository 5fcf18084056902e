using System;
using System.Xml;

namespace Branelix.Zalsazo.GUI.Data
{
    /// <summary>
    /// Describes one result column: ColName names the DataTable column, ResName is sent as the
    /// "into" element text.
    /// </summary>
    public class ColumnInfo
    {
        public bool New { get; private set; }
        public string ColName { get; private set; }
        public string ResName { get; private set; }
        public Type T { get; private set; }

        public ColumnInfo(bool inNew, string inColName, string inResName, Type inT)
        {
            New = inNew;
            ColName = inColName;
            ResName = inResName;
            T = inT;
        }
       
        public ColumnInfo(string name)
            : this(true, name, name, Type.GetType("System.String"))
        {}
       
        /// <summary>
        /// Columns built this way all write into "datacell"; only ColName tells them apart.
        /// </summary>
        public ColumnInfo(string name, Type inT)
            : this(true, name, "datacell", inT)
        {}
    }

    public class SqlBranch
    {
        private string _value;
        private readonly ColumnInfo[] _columns;
        private readonly string _sqlId = "";
        private string _path = "";
        private readonly string _cycle;
        private readonly bool _update;

        public string Id
        {
            get { return _sqlId; }
        }
        public ColumnInfo[] SqlColumns
        {
            get { return _columns; }
        }
        public string TableName
        {
            get { return _path; }
            set { _path = value; }
        }
        public bool IsUpdate
        {
            get { return _update; }
        }


        /// <summary>
        /// Slots beyond the shorter of cols and types stay null, and AddToXmlDocument would then
        /// fail on them.
        /// </summary>
        public SqlBranch(string sql, string[] cols, Type[] types, string inSqlId)
        {            
            _value = sql;
            _columns = new ColumnInfo[cols.Length];            
            for (int i = 0; i < Math.Min(cols.Length, types.Length); i++) 
                _columns[i] = new ColumnInfo(cols[i], types[i]);
            _sqlId = inSqlId;
            _cycle = "data";
        }
                
        public SqlBranch(string sql, string[] cols, Type[] types) 
            : this(sql, cols, types, "")
        {}
       
        /// <summary>
        /// A statement with no result columns; the random cycle name keeps several such statements
        /// from sharing an element.
        /// </summary>
        public SqlBranch(string sql) 
        {
            _value = sql;
            _update = true;
            _cycle = "qwe" + Guid.NewGuid();
        }

        /// <summary>
        /// When cols is null no columns are set, which only suits update branches, since the column
        /// loop below would fail.
        /// </summary>
        public SqlBranch(string sql, ColumnInfo[] cols, string inSqlId, string writeRowsAs, bool inUpdate)
        {
            _value = sql;
            if (cols != null)
            {
                _columns = new ColumnInfo[cols.Length];
                cols.CopyTo(_columns, 0);
            }
            _sqlId = inSqlId;
            _cycle = writeRowsAs;
            _update = inUpdate;
        }

        /// <summary>
        /// Appends this branch's sql element to a request built by XmlRequest.ToXml; the document's
        /// first child must be the root and, for queries, already hold object_data.
        /// </summary>
        public void AddToXmlDocument(XmlDocument doc, string dataPath)
        {
            _path = dataPath;

            XmlElement elem = doc.CreateElement("sql");
            // Prepending means the branch added last ends up first, which is why ToXml walks its
            // array backwards.
            doc.FirstChild.PrependChild(elem);
            
            if (!IsUpdate)
            {
                var dataNode = doc.FirstChild["object_data"];
                if (dataNode != null) 
                    dataNode.AppendChild(doc.CreateElement(_path));
            }
            else
            {
                // Update branches get their own cycle element holding a single dummy row.
                var cycle = doc.CreateElement(_cycle);

                doc.FirstChild.AppendChild(cycle);

                XmlElement dummy = doc.CreateElement("dummy");

                dummy.InnerText = "1";
                cycle.AppendChild(dummy);
            }

            XmlAttribute limited = doc.CreateAttribute("limited");
            limited.Value = "false";
            elem.Attributes.Append(limited);

            if (_update)
            {
                XmlAttribute update = doc.CreateAttribute("update");
                update.Value = "1";
                elem.Attributes.Append(update);
            }
            
            var stringNode = doc.CreateElement("string");
            stringNode.InnerText = _value;
            elem.AppendChild(stringNode);

            if (!IsUpdate)
            {
                XmlElement dataPathNode = doc.CreateElement("path");
                // The server is told where to write rows; XmlResponse later finds them by the same
                // TableName.
                dataPathNode.InnerText = "root/object_data/" + _path;
                elem.AppendChild(dataPathNode);

                var attr = doc.CreateAttribute("new");
                attr.Value = "true";
                dataPathNode.Attributes.Append(attr);
            }

            var node = doc.CreateElement("cycle");
            node.InnerText = _cycle;
            elem.AppendChild(node);
            XmlAttribute newAttr = doc.CreateAttribute("new");
            // For queries the cycle element is marked new; for updates it refers to the element
            // created above.
            newAttr.Value = !IsUpdate ? "true" : "false";
            node.Attributes.Append(newAttr);

            if (!IsUpdate)
                foreach (ColumnInfo columnInfo in _columns)
                {
                    XmlElement element = doc.CreateElement("into");
                    element.InnerText = columnInfo.ResName;                   
                    elem.AppendChild(element);

                    XmlAttribute newAttr0 = doc.CreateAttribute("new");
                    newAttr0.Value = columnInfo.New ? "true" : "false";
                    element.Attributes.Append(newAttr0);

                    XmlAttribute colName = doc.CreateAttribute("colname");
                    colName.Value = columnInfo.ColName;
                    element.Attributes.Append(colName);
                }
        }

        public string Sql { get { return _value; } }

        public void SetSql(string newValue)
        { _value = newValue; }
    }
}
