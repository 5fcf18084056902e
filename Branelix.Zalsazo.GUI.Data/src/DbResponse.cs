using System;
using System.Collections;
using System.Data;
using System.Globalization;

namespace Branelix.Zalsazo.GUI.Data
{
    /// <summary>
    /// Holds the tables parsed from one reply; the accessors below read only the first table and
    /// first row unless a table is named.
    /// </summary>
    public class DbResponse : IDisposable
    {
        /// <summary>
        /// Converts one reply cell to the column type; an unlisted type name yields null, so the
        /// cell is stored empty.
        /// </summary>
        protected static object CastString2Type(string value, string typeName)
        {
            switch (typeName)
            {
                case "System.String":                   
                    return value;

                case "System.Char":
                    // An empty value and a leading space both become '_', so a Char cell is never
                    // blank.
                    if (value != "")
                    {
                        var dest = new char[1];
                        var chars = value.ToCharArray();
                        if (chars[0] == ' ') dest[0] = '_';
                        else dest[0] = chars[0];
                        return dest[0];
                    }                        
                    else return '_';                    

                case "System.Int32":
                    // An empty cell reads as 0, not as a missing value; a non-numeric string
                    // throws FormatException.
                    return value == "" ? 0 : int.Parse(value);

                case "System.Int64":
                    return value == "" ? 0 : long.Parse(value);

                case "System.Double":
                    // Both ',' and '.' are mapped to the current culture's separator so "1,5" and
                    // "1.5" parse alike; a value with thousands separators will not parse.
                    var ds = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                    value = value.Replace(",", ds);
                    value = value.Replace(".", ds);

                    // "-~" and "~" stand for negative and positive infinity in the reply.
                    if (value.Equals("-~"))
                        return double.NegativeInfinity;
                    if (value.Equals("~"))
                        return double.PositiveInfinity;                    
                    return value == "" ? 0 : double.Parse(value);
            }
            return null;
        }

        protected DataSet Ds = new DataSet();

        public DataTable Table
        {
            get
            {
                if (Ds.Tables.Count > 0)
                    return Ds.Tables[0];
                throw new Exception("Попытка доступа к несуществующей таблице.");
            }
        }

        public DataTable GetTable(string name)
        {
            if (Ds.Tables.Contains(name))
                return Ds.Tables[name];
            throw new Exception("Попытка доступа к несуществующей таблице.");
        }
        /// <summary>
        /// The table of the request's id-th query, in the order the request lists them.
        /// </summary>
        public DataTable GetTable(int id)
        {
            if (Ds.Tables.Count > id)
                return Ds.Tables[id];
            throw new Exception("Попытка доступа к несуществующей таблице.");
        }

        public Object Scalar
        {
            get
            {
                try
                {                    
                    // Any missing table, row or column surfaces as one generic exception carrying
                    // the original message.
                    return Ds.Tables[0].Rows[0].ItemArray[0];
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Попытка доступа к ячейке данных. Ошибка:'{0}'", ex.Message));
                }
            }
        }

        public object[] Array
        {
            get
            {
                try
                {                    
                    return Ds.Tables[0].Rows[0].ItemArray;
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Попытка доступа к строке данных. Ошибка:'{0}'", ex.Message));
                }
            }
        }

        public Hashtable HashTable
        {
            get
            {
                try
                {
                    var ht = new Hashtable();
                    
                    var dt = Ds.Tables[0];

                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        // Keys are column names; Hashtable.Add throws if two columns share a name.
                        ht.Add(dt.Columns[i].ColumnName, dt.Rows[0].ItemArray[i]);
                    }

                    return ht;
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Неудачная попытка создания хэш-таблицы. Ошибка:'{0}'", ex.Message));
                }
            }
        }

        public void Dispose()
        {
            // Only the rows are cleared; the DataSet itself stays reusable.
            Ds.Clear();
        }
    }
}
