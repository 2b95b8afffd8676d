using System;
using System.Data;
using System.Linq;

namespace CMN
{
    public static class DB
    {
        public static IDbCommand Select(string query, IDbConnection conn)
        {
            return SqlMacros.QueryCommand(query, conn, null);
        }

        public static IDbTransaction BeginTransaction(IDbConnection conn)
        {
            return conn.BeginTransaction();
        }

        /// <summary>
        /// An insert of the item's columns but idColumn, with the values as parameters. When given,
        /// columns limits the insert to those columns and skip leaves those out.
        /// </summary>
        public static IDbCommand InsertCommand<T>(IDbConnection conn, IDbTransaction tran, string table, DBItem<T> item,
            string idColumn, string[] columns, string[] skip) where T : DBItem<T>, new()
        {
            var names = item.values_.Keys.Where(n => n != idColumn && (columns == null || columns.Contains(n)) && (skip == null || !skip.Contains(n))).ToList();
            IDbCommand c = SqlMacros.QueryCommand(String.Format("insert into {0} ({1}) values ({2})",
                table, string.Join(", ", names), string.Join(", ", names.Select(n => "@" + n))), conn, tran);
            foreach (string n in names)
            {
                IDbDataParameter p = c.CreateParameter();
                p.ParameterName = "@" + n;
                p.Value = item.values_[n] ?? DBNull.Value;
                c.Parameters.Add(p);
            }
            return c;
        }

        /// <summary>
        /// True when the command wrote one row; otherwise the error text is put into err.
        /// </summary>
        public static bool ExecuteOnRow(IDbCommand command, ref string err)
        {
            try
            {
                int n = command.ExecuteNonQuery();
                if (n != 1) err = n + " rows written";
                return n == 1;
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }
    }
}
