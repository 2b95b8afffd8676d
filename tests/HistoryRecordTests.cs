/*
 * Tests history records over the live database: a long value split across rows and joined on load,
 * filters by object, text, start time and reference value, removal records, type 0 writing
 * nothing, failures without a history table, and the default decoder. Each test draws a random
 * type so its rows stay apart.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace Common.Tests
{
    public class HistoryRecordTests
    {
        /// <summary>
        /// A caller's object that keeps history of its own type.
        /// </summary>
        class Client : Sql.IdObject<Client>
        {
            /// <summary>
            /// Each test sets its own type here. Left at 0, the object keeps no history.
            /// </summary>
            public uint HistoryType;

            protected override string DBTable()
            {
                return "clients";
            }

            public override uint GetHistoryType()
            {
                return HistoryType;
            }
        }

        static readonly Random Types = new Random();

        /// <summary>
        /// The lock keeps concurrent calls off the shared Random. Types start at 1000, above small
        /// fixed types such as 1.
        /// </summary>
        static uint NewType()
        {
            lock (Types) return (uint)Types.Next(1000, int.MaxValue);
        }

        /// <summary>
        /// Loads with the given start time, null for the next bound and the filter, and asserts
        /// that the load succeeded.
        /// </summary>
        static HistoryRecord.List_t Load(MySqlConnector.MySqlConnection conn, uint type, uint id, string filter, DTime from = null)
        {
            var list = new HistoryRecord.List_t();
            Assert.True(HistoryRecord.Load(conn, type, id, from, null, filter, list));
            return list;
        }

        [Fact]
        public void LongChangeIsSplitIntoRowsAndReadBackWhole()
        {
            uint type = NewType();
            var client = new Client { HistoryType = type, Id = 7 };
            // The history value is id<=>7 and name<=> with 600 letters, joined by <;>. At 616
            // characters it is expected to fill three rows, the first ending in <->.
            client.set("name", new string('a', 300) + new string('b', 300));
            string err = null;
            using (var conn = Db.Open())
            {
                var tran = conn.BeginTransaction();
                Assert.True(HistoryRecord.UpdateItem(client, conn, tran, ref err), err);
                tran.Commit();
                Assert.Equal(3L, Convert.ToInt64(Db.Scalar(conn, "select count(*) from history where obj_type=" + type)));
                Assert.EndsWith("<->", (string)Db.Scalar(conn, "select obj_value from history where obj_type=" + type + " order by id limit 1"));

                var list = Load(conn, type, 7, "");
                HistoryRecord r = Assert.Single(list);
                Assert.Equal(client.GetHistoryValue(), r.getString("obj_value"));
                Assert.Equal(7u, r.ObjectId);
                // User 1 and the machine's user name are what the user service gives when
                // COMMON_USER_ID and COMMON_USER_NAME are unset.
                Assert.Equal(1u, r.UserId);
                Assert.Equal(Environment.UserName, r.UserName);

                // Object 0 means all objects; the filter searches the joined value.
                Assert.Single(Load(conn, type, 0, "abbb"));
                Assert.Empty(Load(conn, type, 0, "zzz"));
                // The start bound includes a record at exactly its time, and one second later
                // excludes it.
                Assert.Single(Load(conn, type, 7, "", new DTime(r.DateRecord)));
                Assert.Empty(Load(conn, type, 7, "", new DTime(r.DateRecord.AddSeconds(1))));
                var byRef = new HistoryRecord.List_t();
                // The record was written with reference value 0, so asking for 5 finds nothing.
                Assert.True(HistoryRecord.Load(conn, type, 7, 5, null, null, "", byRef));
                Assert.Empty(byRef);
            }
        }

        [Fact]
        public void RemovalIsTheLatestRecordAndHasAnEmptyValue()
        {
            uint type = NewType();
            var client = new Client { HistoryType = type, Id = 8 };
            client.set("name", "x");
            string err = null;
            using (var conn = Db.Open())
            {
                Assert.True(HistoryRecord.UpdateItem(client, conn, null, ref err), err);
                // The pause gives the removal a later time, so it loads after the change.
                Thread.Sleep(300);
                Assert.True(HistoryRecord.RemoveItem(client, conn, null, ref err), err);
                // A removal writes a NULL value, which reads back as an empty string, and the
                // decoder then gives only the id line.
                Assert.Equal(1L, Convert.ToInt64(Db.Scalar(conn, "select count(*) from history where obj_value is null and obj_type=" + type)));

                // The earlier change stays in the list beside the removal.
                var list = Load(conn, type, 8, "");
                Assert.Equal(2, list.Count);
                Assert.Equal(client.GetHistoryValue(), list[0].getString("obj_value"));
                HistoryRecord r = list[1];
                Assert.Equal("", r.getString("obj_value"));
                Assert.Equal("id: 8\n", new HistoryRecord.DefaultDecoder(new[] { type }, "").Text(r));
            }
        }

        [Fact]
        public void NothingIsWrittenForTypeZeroAndFailuresAreReported()
        {
            uint type = NewType();
            string err = null;
            using (var conn = Db.Open())
            {
                object before = Db.Scalar(conn, "select count(*) from history");
                // A Client left at type 0 makes both calls succeed without writing a row.
                Assert.True(HistoryRecord.UpdateItem(new Client { Id = 1 }, conn, null, ref err));
                Assert.True(HistoryRecord.RemoveItem(new Client { Id = 1 }, conn, null, ref err));
                Assert.Equal(before, Db.Scalar(conn, "select count(*) from history"));

                // The files database has no history table.
                conn.ChangeDatabase("files");
                // This overload takes the object id, type, value and reference value directly. The
                // missing table makes it fail with an error naming history.
                Assert.False(HistoryRecord.UpdateItem(conn, null, ref err, 1, type, "v", 0));
                Assert.Contains("history", err);
                var result = new HistoryRecord.List_t();
                // A failed decoder load returns false and leaves the list empty.
                Assert.False(new HistoryRecord.DefaultDecoder(new[] { type }, "").Load(conn, result, null, null, 0));
                Assert.Empty(result);
            }
        }

        [Fact]
        public void DefaultDecoderListsAllNamedTypesInTimeOrder()
        {
            uint first = NewType(), second = NewType();
            // The names are entered in reverse order, so the order checked below must come from
            // record times.
            HistoryRecord.NameDict = new Dictionary<uint, string> { { second, "Orders" }, { first, "Clients" } };
            string err = null;
            using (var conn = Db.Open())
            {
                Assert.True(HistoryRecord.UpdateItem(conn, null, ref err, 1, first, "name<=>Ann<;>city<=>Rome", 0), err);
                Thread.Sleep(50);
                Assert.True(HistoryRecord.UpdateItem(conn, null, ref err, 2, second, "total<=>5", 0), err);

                // An empty type list is expected to take the types named in NameDict, so only
                // these two records come back.
                var decoder = new HistoryRecord.DefaultDecoder(new uint[0], "History");
                var result = new HistoryRecord.List_t();
                Assert.True(decoder.Load(conn, result, null, null, 0));
                Assert.Equal("History", decoder.Title);
                Assert.Equal(new[] { "Clients", "Orders" }, result.ConvertAll(r => r.ObjectTypeName));
                // Text puts the object id first, then each name<=>value pair as name: value on its
                // own line.
                Assert.Equal("id: 1\nname: Ann\ncity: Rome", decoder.Text(result[0]));
            }
        }
    }
}
