using System;
using System.Collections.Generic;
using System.Data;

namespace CMN
{
    /// <summary>
    /// One table row, kept as column name to value. The row's table is DBTable.
    /// </summary>
    public class DBItem<T> : IIdItem where T : DBItem<T>, new()
    {
        public static string DBTable;

        public class List_t : List<T>
        {
        }

        internal readonly Dictionary<string, object> values_ = new Dictionary<string, object>();

        public uint Id
        {
            get { return getUInt("id"); }
            set { set("id", value); }
        }

        public void set(string name, object value)
        {
            values_[name] = value;
        }

        private object get(string name)
        {
            object v;
            return values_.TryGetValue(name, out v) && !(v is DBNull) ? v : null;
        }

        /// <summary>
        /// A missing or NULL column gives an empty string.
        /// </summary>
        public string getString(string name)
        {
            object v = get(name);
            return v == null ? "" : Convert.ToString(v);
        }

        public bool getBool(string name)
        {
            object v = get(name);
            return v != null && Convert.ToBoolean(v);
        }

        public uint getUInt(string name, uint defaultValue = 0)
        {
            object v = get(name);
            return v == null ? defaultValue : Convert.ToUInt32(v);
        }

        public DateTime? getDate(string name)
        {
            object v = get(name);
            return v == null ? (DateTime?)null : Convert.ToDateTime(v);
        }

        public byte[] getBlob(string name)
        {
            return get(name) as byte[];
        }

        /// <summary>
        /// Inserts the row into DBTable inside the caller's transaction and takes the new id.
        /// </summary>
        public bool DBCreate(IDbConnection conn, IDbTransaction tran, ref string err)
        {
            bool ok = DB.ExecuteOnRow(DB.InsertCommand(conn, tran, DBTable, this, "id", null, null), ref err);
            if (ok) Id = Convert.ToUInt32(SqlMacros.QueryCommand("select last_insert_id()", conn, tran).ExecuteScalar());
            return ok;
        }

        /// <summary>
        /// Reads every row of the command's result into a new T. False when the query fails.
        /// </summary>
        public static bool LoadList(IDbCommand command, List_t list)
        {
            try
            {
                using (IDataReader r = command.ExecuteReader())
                {
                    while (r.Read())
                    {
                        T item = new T();
                        for (int i = 0; i < r.FieldCount; i++) item.set(r.GetName(i), r.GetValue(i));
                        list.Add(item);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
