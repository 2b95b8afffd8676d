/*
 * Demonstrates the library against the MySQL database named by COMMON_DB, or a local default. It
 * stores a text in the database file store and prints it back from a temporary copy. It then
 * writes and lists a Client's history. Last, it stores and reads back a text in the cloud file
 * store, which needs no connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Common;
using MySqlConnector;

namespace Example
{
    /// <summary>
    /// A caller's object that keeps its history as type 1.
    /// </summary>
    class Client : Sql.IdObject<Client>
    {
        /// <summary>
        /// The IdObject constructor copies this into the static table name that all Client rows
        /// share, the first time a Client is built.
        /// </summary>
        protected override string DBTable()
        {
            return "clients";
        }

        /// <summary>
        /// A nonzero type makes HistoryRecord.UpdateItem write a record. The value 1 matches the
        /// decoder's type list and the NameDict entry below.
        /// </summary>
        public override uint GetHistoryType()
        {
            return 1;
        }
    }

    static class Program
    {
        static void Main()
        {
            string err = null;
            using (var conn = new MySqlConnection(Environment.GetEnvironmentVariable("COMMON_DB")
                ?? "Server=localhost;User ID=common;Password=common;Database=common"))
            {
                conn.Open();
                DBFileRoot saved = DBFileRoot.Save(conn, ref err, Encoding.UTF8.GetBytes("Hello from the database"), "txt", "documents", true, true, null, "hello");
                DBFileRoot file = DBFileRoot.Get(conn, "documents", saved.UID, ref err);
                Console.WriteLine("database file " + file.Title + "." + file.Ext + ": " + File.ReadAllText(file.SaveTemporary(null)));

                // Its history value holds the pairs id<=>42 and name<=>Ann, joined by <;>.
                var client = new Client { Id = 42 };
                client.set("name", "Ann");
                HistoryRecord.UpdateItem(client, conn, null, ref err);
                HistoryRecord.NameDict = new Dictionary<uint, string> { { 1, "Clients" } };
                var decoder = new HistoryRecord.DefaultDecoder(new uint[] { 1 }, "Client history");
                var list = new HistoryRecord.List_t();
                decoder.Load(conn, list, null, null, 42);
                Console.WriteLine(decoder.Title);
                foreach (HistoryRecord r in list)
                {
                    Console.WriteLine(r.ObjectTypeName + " by " + r.UserName + "\n" + decoder.Text(r));
                }
            }

            FileNetworkItem up = FileNetworkItem.Save(Encoding.UTF8.GetBytes("Hello from the cloud"), "txt", "documents", true, true, null, "greeting");
            FileNetworkItem down = FileNetworkItem.Get("documents", up.UID, true, true);
            Console.WriteLine("cloud file " + down.Title + "." + down.Ext + ": " + Encoding.UTF8.GetString(down.Data));
        }
    }
}
