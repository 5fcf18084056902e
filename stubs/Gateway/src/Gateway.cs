// Stand-in for the XML2SQL web gateway (stubs/): an HTTP server on 127.0.0.1 that runs the SQL
// that Xml2SqlConnector posts on the PostgreSQL database of db/ and answers in the XML that
// XmlResponse reads. A GET opens a session (cookie); the auth POST signs the session in to
// PostgreSQL with the user's login and password (empty reply = success); every request POST runs
// its sql branches in order on that session's connection, with the market schema on the search
// path, and fills the data_N tables. Failed updates are logged and skipped, failed queries answer
// an empty table, as OraConnector does. Settings: C4T_PORT (18080), C4T_DB (check4trick),
// C4T_PGHOST (127.0.0.1), C4T_PGPORT (5432).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Npgsql;

namespace Check4Trick.Gateway
{
    public static class Program
    {
        private const string CookieName = "C4TSESSION";
        private static readonly ConcurrentDictionary<string, Session> Sessions = new ConcurrentDictionary<string, Session>();
        private static readonly Encoding Cp1251 = Encoding.GetEncoding(1251);
        private static NpgsqlConnectionStringBuilder _database;

        public static void Main()
        {
            var port = Setting("C4T_PORT", "18080");
            _database = new NpgsqlConnectionStringBuilder
            {
                Host = Setting("C4T_PGHOST", "127.0.0.1"),
                Port = int.Parse(Setting("C4T_PGPORT", "5432")),
                Database = Setting("C4T_DB", "check4trick"),
                Pooling = false
            };
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Log("слушаю 127.0.0.1:" + port + ", база " + _database.Database + " на порту " + _database.Port);
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static string Setting(string name, string byDefault)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? byDefault : value;
        }

        internal static void Log(string message)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + message);
        }

        private static void Handle(HttpListenerContext context)
        {
            var status = 200;
            string reply;
            try
            {
                var id = context.Request.Cookies[CookieName]?.Value;
                Session session = null;
                if (context.Request.HttpMethod != "POST")
                {
                    // The login page: a new session, replacing the one the cookie named.
                    if (id != null && Sessions.TryRemove(id, out session))
                        session.Close();
                    id = Guid.NewGuid().ToString("N");
                    Sessions[id] = new Session();
                    context.Response.Headers.Add("Set-Cookie", CookieName + "=" + id + "; Path=/");
                    reply = "";
                }
                else if (id == null || !Sessions.TryGetValue(id, out session))
                {
                    status = 403;
                    reply = "Нет сеанса: сначала откройте страницу входа.";
                }
                else
                {
                    // A request document is <root>; anything else is the filled auth.xml.
                    var input = Regex.Replace(ReadInputXml(context.Request), @"^\s*<\?xml.*?\?>\s*", "");
                    if (!input.StartsWith("<root>", StringComparison.Ordinal))
                        reply = session.Login(Field(input, "login"), Field(input, "password"), Field(input, "schema"));
                    else if (!session.IsOpen)
                    {
                        status = 403;
                        reply = "Сеанс не авторизован.";
                    }
                    else
                    {
                        var doc = new XmlDocument {XmlResolver = null};
                        doc.LoadXml(input);
                        reply = session.Run(doc.DocumentElement);
                    }
                }
            }
            catch (Exception ex)
            {
                Log("ошибка запроса: " + ex);
                status = 500;
                reply = ex.Message;
            }
            var bytes = Encoding.ASCII.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The inputxml form field: every byte is percent-encoded, the bytes are Windows-1251.
        /// </summary>
        private static string ReadInputXml(HttpListenerRequest request)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.ASCII))
                body = reader.ReadToEnd();
            var field = body.Split('&').FirstOrDefault(p => p.StartsWith("inputxml=", StringComparison.Ordinal)) ?? "";
            var bytes = new List<byte>(field.Length / 3);
            for (var i = "inputxml=".Length; i < field.Length; i++)
            {
                if (field[i] == '%' && i + 2 < field.Length)
                {
                    bytes.Add(byte.Parse(field.Substring(i + 1, 2), NumberStyles.HexNumber));
                    i += 2;
                }
                else
                    bytes.Add((byte) (field[i] == '+' ? ' ' : field[i]));
            }
            return Cp1251.GetString(bytes.ToArray());
        }

        /// <summary>
        /// The text of an auth.xml element, plain or in CDATA, taken as it stands.
        /// </summary>
        private static string Field(string xml, string name)
        {
            var match = Regex.Match(xml, "<" + name + @">\s*(?:<!\[CDATA\[)?(.*?)(?:\]\]>)?\s*</" + name + ">", RegexOptions.Singleline);
            return match.Success ? match.Groups[1].Value : "";
        }

        /// <summary>
        /// A PostgreSQL connection string for the user, on the gateway's database.
        /// </summary>
        internal static string ConnectionString(string login, string password)
        {
            return new NpgsqlConnectionStringBuilder(_database.ConnectionString) {Username = login, Password = password}.ConnectionString;
        }
    }

    /// <summary>
    /// One signed-in PostgreSQL connection per login cookie; it never expires, as the client
    /// never signs in again.
    /// </summary>
    internal class Session
    {
        private NpgsqlConnection _connection;

        public bool IsOpen
        {
            get { return _connection != null; }
        }

        public void Close()
        {
            lock (this)
            {
                _connection?.Dispose();
                _connection = null;
            }
        }

        public string Login(string login, string password, string schema)
        {
            var connection = new NpgsqlConnection(Program.ConnectionString(login, password));
            try
            {
                connection.Open();
                var check = new NpgsqlCommand("SELECT count(*) FROM pg_namespace WHERE nspname = lower(@schema)", connection);
                check.Parameters.AddWithValue("schema", schema);
                if ((long) check.ExecuteScalar() == 0)
                    throw new Exception("нет схемы " + schema);
                var path = new NpgsqlCommand("SELECT set_config('search_path', quote_ident(lower(@schema)) || ', public', false)", connection);
                path.Parameters.AddWithValue("schema", schema);
                path.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                connection.Dispose();
                Program.Log("вход '" + login + "' отклонён: " + ex.Message);
                return "Неудачная авторизация: " + ex.Message;
            }
            Close();
            lock (this)
                _connection = connection;
            Program.Log("вход '" + login + "', схема " + schema);
            return "";
        }

        /// <summary>
        /// Runs the sql branches of a request in document order (= the client's order) and answers
        /// the data_N table of every query branch.
        /// </summary>
        public string Run(XmlElement root)
        {
            int maxRows;
            if (!int.TryParse(root.SelectSingleNode("footer/max_count")?.InnerText, out maxRows))
                maxRows = int.MaxValue;
            var reply = new StringBuilder("<root><object_data>");
            lock (this)
                foreach (XmlElement branch in root.SelectNodes("sql"))
                {
                    var sql = OracleIdioms.Rewrite(branch["string"]?.InnerText ?? "");
                    if (branch.GetAttribute("update") == "1")
                    {
                        if (sql.Trim() == "") continue;
                        try
                        {
                            new NpgsqlCommand(sql, _connection).ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            Program.Log("ошибка выполнения запроса: " + ex.Message + "\n    " + sql);
                        }
                        continue;
                    }
                    var path = branch["path"].InnerText;
                    var table = path.Substring(path.LastIndexOf('/') + 1);
                    reply.Append('<').Append(table).Append('>');
                    try
                    {
                        reply.Append(Query(sql, branch, maxRows));
                    }
                    catch (Exception ex)
                    {
                        Program.Log("ошибка при создании таблицы: " + ex.Message + "\n    " + sql);
                    }
                    reply.Append("</").Append(table).Append('>');
                }
            return reply.Append("</object_data></root>").ToString();
        }

        /// <summary>
        /// Rows of one query branch. Each requested column takes the result column of the same
        /// name (case and spaces ignored); with none, an unnamed expression at its own position;
        /// else it stays empty.
        /// </summary>
        private string Query(string sql, XmlElement branch, int maxRows)
        {
            var rowName = branch["cycle"].InnerText;
            var intos = branch.SelectNodes("into").Cast<XmlElement>().ToArray();
            var rows = new StringBuilder();
            using (var reader = new NpgsqlCommand(sql, _connection).ExecuteReader())
            {
                var names = Enumerable.Range(0, reader.FieldCount).Select(j => Normal(reader.GetName(j))).ToList();
                var source = intos.Select(into => names.IndexOf(Normal(into.GetAttribute("colname")))).ToArray();
                for (var i = 0; i < source.Length; i++)
                    if (source[i] < 0 && i < reader.FieldCount && reader.GetName(i) == "?column?" && !source.Contains(i))
                        source[i] = i;
                for (var count = 0; count < maxRows && reader.Read(); count++)
                {
                    rows.Append('<').Append(rowName).Append('>');
                    for (var i = 0; i < intos.Length; i++)
                    {
                        var cell = intos[i].InnerText;
                        rows.Append('<').Append(cell).Append('>');
                        if (source[i] >= 0)
                            AppendEscaped(rows, Format(reader.GetValue(source[i])));
                        rows.Append("</").Append(cell).Append('>');
                    }
                    rows.Append("</").Append(rowName).Append('>');
                }
            }
            return rows.ToString();
        }

        private static string Normal(string name)
        {
            return name.ToUpperInvariant().Replace(" ", "");
        }

        /// <summary>
        /// The text DbResponse.CastString2Type reads back: invariant numbers, whole decimals
        /// without a fraction, ~ and -~ for infinities, NULL and NaN as an empty cell.
        /// </summary>
        private static string Format(object value)
        {
            if (value is decimal)
                return ((decimal) value).ToString("0.############################", CultureInfo.InvariantCulture);
            if (value is float)
                value = (double) (float) value;
            if (value is double)
            {
                var d = (double) value;
                return double.IsNaN(d) ? "" : double.IsPositiveInfinity(d) ? "~" : double.IsNegativeInfinity(d) ? "-~" : d.ToString("R", CultureInfo.InvariantCulture);
            }
            if (value is bool)
                return (bool) value ? "1" : "0";
            if (value is DateTime)
                return ((DateTime) value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Pure ASCII XML text: markup escaped, everything outside printable ASCII as &amp;#N;,
        /// characters that XML 1.0 forbids dropped.
        /// </summary>
        private static void AppendEscaped(StringBuilder sb, string text)
        {
            for (var i = 0; i < text.Length; i++)
            {
                int c = text[i];
                if (char.IsHighSurrogate(text, i) && i + 1 < text.Length && char.IsLowSurrogate(text, i + 1))
                    c = char.ConvertToUtf32(text[i], text[++i]);
                else if (char.IsSurrogate(text, i) || (c < 32 && c != 9 && c != 10 && c != 13) || c == 0xFFFE || c == 0xFFFF)
                    continue;
                if (c == '&') sb.Append("&amp;");
                else if (c == '<') sb.Append("&lt;");
                else if (c == '>') sb.Append("&gt;");
                else if (c < 32 || c > 126) sb.Append("&#").Append(c).Append(';');
                else sb.Append((char) c);
            }
        }
    }

    /// <summary>
    /// The few Oracle idioms of the client's SQL, written for PostgreSQL: begin ... end; blocks of
    /// procedure calls, seq.NextVal / seq.CurrVal, SYSDATE and DELETE without FROM. DUAL and INSTR
    /// are objects of the database.
    /// </summary>
    internal static class OracleIdioms
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        public static string Rewrite(string sql)
        {
            var block = Regex.Match(sql, @"^\s*begin\s+(.*?);?\s*end\s*;?\s*$", Options);
            if (block.Success)
                sql = string.Join("; ", Statements(block.Groups[1].Value)
                    .Where(s => s != "" && !s.Equals("commit", StringComparison.OrdinalIgnoreCase))
                    .Select(s => "CALL " + (s.EndsWith(")", StringComparison.Ordinal) ? s : s + "()")));
            sql = Regex.Replace(sql, @"^\s*DELETE\s+(?!FROM\b)", "DELETE FROM ", Options);
            // Odd parts are the string literals, which stay as they are.
            var parts = Regex.Split(sql, "('(?:[^']|'')*')");
            for (var i = 0; i < parts.Length; i += 2)
            {
                parts[i] = Regex.Replace(parts[i], @"\b([A-Za-z_][A-Za-z0-9_$]*)\.(NextVal|CurrVal)\b",
                    m => m.Groups[2].Value.ToLowerInvariant() + "('" + m.Groups[1].Value.ToLowerInvariant() + "')", Options);
                parts[i] = Regex.Replace(parts[i], @"\bSYSDATE\b", "date_trunc('second', LOCALTIMESTAMP)", Options);
            }
            return string.Concat(parts);
        }

        /// <summary>
        /// The statements of a block, split on the semicolons outside string literals.
        /// </summary>
        private static IEnumerable<string> Statements(string body)
        {
            var current = new StringBuilder();
            var quoted = false;
            foreach (var c in body)
            {
                if (c == '\'') quoted = !quoted;
                if (c == ';' && !quoted)
                {
                    yield return current.ToString().Trim();
                    current.Clear();
                }
                else
                    current.Append(c);
            }
            yield return current.ToString().Trim();
        }
    }
}
