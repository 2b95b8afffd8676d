using System;
using MySqlConnector;

namespace Common.Tests
{
    static class Db
    {
        /// <summary>
        /// The setting COMMON_DB, by default the database that .ci/run sets up on this machine.
        /// </summary>
        public static MySqlConnection Open()
        {
            var conn = new MySqlConnection(Environment.GetEnvironmentVariable("COMMON_DB")
                ?? "Server=localhost;User ID=common;Password=common;Database=common");
            conn.Open();
            return conn;
        }

        public static object Scalar(MySqlConnection conn, string sql)
        {
            return new MySqlCommand(sql, conn).ExecuteScalar();
        }
    }
}
