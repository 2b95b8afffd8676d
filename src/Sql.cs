using System.Data;
using System.Linq;

/// <summary>
/// Rows of classes that name their table themselves, and the history they keep.
/// </summary>
public static class Sql
{
    public abstract class IdObject<T> : CMN.DBItem<T>, CMN.IHistoryObject where T : IdObject<T>, new()
    {
        protected IdObject()
        {
            if (CMN.DBItem<T>.DBTable == null) CMN.DBItem<T>.DBTable = DBTable();
        }

        protected new abstract string DBTable();

        /// <summary>
        /// 0: the object keeps no history.
        /// </summary>
        public virtual uint GetHistoryType()
        {
            return 0;
        }

        public virtual uint GetHistoryId()
        {
            return Id;
        }

        public virtual int GetHistoryRefValue()
        {
            return 0;
        }

        /// <summary>
        /// The columns as name&lt;=&gt;value joined by &lt;;&gt;.
        /// </summary>
        public virtual string GetHistoryValue()
        {
            return string.Join("<;>", values_.Select(p => p.Key + "<=>" + getString(p.Key)));
        }
    }

    public static bool LoadList<T>(IDbCommand command, CMN.DBItem<T>.List_t list) where T : CMN.DBItem<T>, new()
    {
        return CMN.DBItem<T>.LoadList(command, list);
    }
}

public static class SqlMacros
{
    public static IDbCommand QueryCommand(string query, IDbConnection conn, IDbTransaction tran)
    {
        IDbCommand c = conn.CreateCommand();
        c.CommandText = query;
        c.Transaction = tran;
        return c;
    }

    /// <summary>
    /// A quoted date-time literal with milliseconds.
    /// </summary>
    public static string SqlValue(DTime value)
    {
        return "'" + value.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + "'";
    }
}
