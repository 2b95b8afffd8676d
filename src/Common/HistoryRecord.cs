/*
 * Writes change-history rows to the "history" table and reads them back as joined records for
 * display. UpdateItem splits a value into parts of at most 245 characters and writes one row per
 * part, marking every part but the last with a trailing "<->". The public Load overloads build a
 * query by type, object id, reference value and date range, ordered by id. The private Load then
 * rejoins the parts of each object into one record and applies the text filter. DefaultDecoder
 * runs that load for a set of types and merges the results by record time, and the static NameDict
 * supplies display names for type numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using KDC.Persistence.Facade.Common;

namespace Common
{
	/// <summary>
	/// One history row, read and written through the base class's named columns (obj_id, obj_type,
	/// obj_value, userrecord, ref_value, daterecord).
	/// </summary>
	public class HistoryRecord: Sql.IdObject<HistoryRecord>
	{
		#region Dict

		/// <summary>
		/// Shared by every instance and by DefaultDecoder. A null dictionary or a missing key makes
		/// ObjectTypeName fall back to the number, so type 7 with no entry shows as "7".
		/// </summary>
		public static Dictionary<uint,string> NameDict;

		public string ObjectTypeName
		{
			get
			{
				return NameDict == null || !NameDict.ContainsKey(ObjectType) ? ObjectType.ToString() : NameDict[ObjectType];
			}
		}

		#endregion

		#region Constructors

		public HistoryRecord()
		{
		}

		/// <summary>
		/// Table name the base class uses when DBCreate inserts a row.
		/// </summary>
		protected override string DBTable()
		{
			return "history";
		}

		#endregion

		#region Compliments
		/// <summary>
		/// Сохранить удаление записи.
		/// </summary>
		public static bool RemoveItem(CMN.IHistoryObject obj, IDbConnection conn, IDbTransaction tran, 
			ref string err)
		{
			// Type 0 is treated as not tracked: nothing is written and true is returned, so the
			// caller's sequence of writes continues.
			if (obj.GetHistoryType() == 0) return true;

			// Writes a single row with a null obj_value and the current user's id, converted to
			// uint.
			HistoryRecord r =
				new HistoryRecord(obj.GetHistoryId(), obj.GetHistoryType(), null,
					(uint) CommonUserService.Current.UserId, obj.GetHistoryRefValue());
			return r.DBCreate(conn, tran, ref err);
		}

		public static bool UpdateItem(CMN.IHistoryObject obj, IDbConnection conn, IDbTransaction tran, ref string err)
		{
			if (obj.GetHistoryType() == 0) return true;
			string value = obj.GetHistoryValue();

			// Type 0 is checked before GetHistoryValue is called, so untracked objects never build
			// their value.
			return UpdateItem(conn, tran, ref err, obj.GetHistoryId(), obj.GetHistoryType(), value, obj.GetHistoryRefValue());
		}
		/// <summary>
		/// Splits at 245 characters. Example: a 600-character value gives parts starting at 0, 245
		/// and 490, of 245, 245 and 110 characters. The first two are stored with "&lt;-&gt;"
		/// appended, as 248 characters each.
		/// </summary>
		public static bool UpdateItem(IDbConnection conn, IDbTransaction tran, ref string err, uint objectId, uint objectType, 
			string objectValue, int refValue)
		{
			List<string> chunks = new List<string>();
			string s = objectValue;
			// An empty value is one empty part.
			if (s.Length == 0) chunks.Add(s);

			for (int i = 0; i < s.Length; i += 245)
			{
				// Only the last part can be shorter than 245, and it is taken with the
				// single-argument Substring.
				if (i + 245 > s.Length)
				{
					chunks.Add(s.Substring(i));
				}
				else
				{
					chunks.Add(s.Substring(i, 245));
				}
			}

			// There is always at least one part, so the loop runs and ok ends up holding a real
			// DBCreate result.
			bool ok = false;
			for (int i = 0; i < chunks.Count; i++)
			{
				HistoryRecord r =
					new HistoryRecord(objectId, objectType, 
						chunks.Count > 1 && i < chunks.Count - 1 ? chunks[i] + "<->" : chunks[i],
						(uint)CommonUserService.Current.UserId, refValue);
				// Stops at the first failed insert. Rows already written went through tran, so
				// undoing them is left to whoever owns that transaction.
				ok = r.DBCreate(conn, tran, ref err);
				if (!ok)
				{
					break;
				}
			}
			return ok;
		}


		public HistoryRecord(uint objectId, uint objectType, string objectValue, uint user, int refValue)
		{
			set("obj_id", objectId);
			set("obj_type", objectType);
			set("obj_value", objectValue);
			set("userrecord", user);
			set("ref_value", refValue);
		}

		public uint ObjectType
		{
			get { return getUInt("obj_type"); }
		}

		public uint ObjectId
		{
			get { return getUInt("obj_id"); }
		}
		
		public static bool Load(IDbConnection conn, uint objectType, DTime from, DTime to, List_t result, string valueFilter)
		{
			// The date clauses are added first, and the final Format fills {0}. Ordering by id
			// gives the private Load the parts in the order they were written.
			string query = @"select * from history where obj_type={0} ";
			if (from != null) query += String.Format(" and daterecord>={0} ", SqlMacros.SqlValue(from));
			if (to != null) query += String.Format(" and daterecord<={0} ", SqlMacros.SqlValue(to));
			query += " order by id asc";

			query = String.Format(query, objectType);

			return Load(conn, query, result, valueFilter);
		}

		/// <summary>
		/// Narrows further by ref_value. Note that valueFilter comes before result here, which is
		/// the reverse of the type-only overload.
		/// </summary>
		public static bool Load(IDbConnection conn, uint objectType, uint objectId, int refValue, DTime from, DTime to, string valueFilter, List_t result)
		{
			string query = @"select * from history where obj_type={0} and obj_id={1} and ref_value={2} ";
			if (from != null) query += String.Format(" and daterecord>={0} ", SqlMacros.SqlValue(from));
			if (to != null) query += String.Format(" and daterecord<={0} ", SqlMacros.SqlValue(to));
			query += " order by id asc ";

			query = String.Format(query, objectType, objectId, refValue);

			return Load(conn, query, result, valueFilter);			
		}

		public static bool Load(IDbConnection conn, uint objectType, uint objectId, DTime from, DTime to, string valueFilter, List_t result)
		{
			// An object id of 0 means every object of the type, so this call goes to the type-only
			// query.
			if (objectId == 0) return Load(conn, objectType, from, to, result, valueFilter);
			string query = @"select * from history where obj_type={0} and obj_id={1} ";
			if (from != null) query += String.Format(" and daterecord>={0} ", SqlMacros.SqlValue(from));
			if (to != null) query += String.Format(" and daterecord<={0} ", SqlMacros.SqlValue(to));
			query += " order by id asc ";

			query = String.Format(query, objectType, objectId);

			return Load(conn, query, result, valueFilter);
		}

		/// <summary>
		/// Joins rows that share a type and id. A row is merged into the current record if it is
		/// under 200 ms after that record's first row, or if the current value still ends with
		/// "&lt;-&gt;". Example: parts stamped 10:00:00.000 and 10:00:00.150 join; a row at
		/// 10:00:05 with no pending marker starts a new record.
		/// </summary>
		private static bool Load(IDbConnection conn, string query, List_t result, string valueFilter)
		{
			TimeSpan tolerance = new TimeSpan(0, 0, 0, 0, 200);
			List_t rows = new List_t();
			bool ok = Sql.LoadList<HistoryRecord>(SqlMacros.QueryCommand(query, conn, null), rows);

			if (ok)
			{
				// Keyed by "type_id", the object's current record. A row that joins neither way
				// starts a new record, and every record reaches the result in the order of its first
				// row.
				Dictionary<string, HistoryRecord> dict = new Dictionary<string, HistoryRecord>();
				List_t joined = new List_t();
				foreach (HistoryRecord r in rows)
				{
					string key = r.ObjectType.ToString() + "_" + r.ObjectId.ToString();
					if (!dict.ContainsKey(key))
					{
						joined.Add(dict[key] = r);
					}
					else if (r.DateRecord - dict[key].DateRecord < tolerance || dict[key].getString("obj_value").EndsWith("<->"))
					{
						// The trailing marker is removed before appending, so the joined value
						// matches the text that was split.
						string s = dict[key].getString("obj_value");
						if (s.EndsWith("<->")) s = s.Substring(0, s.Length - 3);
						s += r.getString("obj_value");
						// Changes only the loaded object. Nothing is written back to the table.
						dict[key].set("obj_value", s);
					}
					else
					{
						joined.Add(dict[key] = r);
					}
				}

				foreach (HistoryRecord r in joined)
				{
					// An empty filter keeps everything. Filtering runs after joining, so a match
					// that spans a part boundary is still found.
					if (valueFilter.Length == 0 || r.GetHistoryValue().Contains(valueFilter))
					{
						result.Add(r);
					}
				}
			}
			return ok;
		}

		public uint UserId
		{
			get
			{
				return getUInt("userrecord", 0);
			}
		}

		public string UserName
		{
			get
			{
				return CommonUserService.GetUserName((int) UserId);
			}
		}

		public DateTime DateRecord
		{
			get
			{
				return getDate("daterecord").Value;
			}
		}

		#region Decoders
		/// <summary>
		/// Display contract: Load fills a list for a date range and object, Title names the view,
		/// and Text renders one record.
		/// </summary>
		public abstract class Decoder
		{
			public abstract bool Load(IDbConnection conn, List_t result, DTime from, DTime to, uint objectId);
			public abstract string Title { get; }
			public abstract string Text(HistoryRecord item);
		}


		/*	Загрузка списка записей истории
		 */
		public class DefaultDecoder : Decoder
		{
			private uint[] types_ = new uint[0];
			private string title_ = "";
			/// <summary>
			/// When non-zero, this overrides the objectId passed to Load.
			/// </summary>
			public uint ObjectId = 0;
			public string ValueFilter = "";

			/*	Загрузка записей заданных типов.
			 */
			public DefaultDecoder(uint[] types, string title)
			{
				this.types_ = types;
				this.title_ = title;
				// An empty type list takes every key NameDict holds at construction time. Types
				// added to NameDict later are not picked up.
				if (this.types_.Length == 0 && NameDict != null)
				{
					this.types_ = NameDict.Keys.ToArray();
				}
			}

			public override bool Load(IDbConnection conn, List_t result, DTime from, DTime to, uint objectId)
			{
				if (ObjectId != 0) objectId = ObjectId;

				bool ok = true;

				// Groups records by their exact DateRecord, then sorts the times ascending so the
				// output is chronological across types. Records with the same time keep the order
				// of types_ and then of id.
				Dictionary<DateTime, List_t> dict = new Dictionary<DateTime, List_t>();

				foreach (uint t in this.types_)
				{

					List_t l = new List_t();
					// ok is overwritten on each type. The first failure stops the loop, and result
					// is left untouched.
					ok = HistoryRecord.Load(conn, t, objectId, from, to, ValueFilter, l);
					if (ok)
					{
						foreach (HistoryRecord r in l)
						{
							if (!dict.ContainsKey(r.DateRecord)) dict[r.DateRecord] = new List_t();
							dict[r.DateRecord].Add(r);
						}
					}
					else
					{
						break;
					}
				}

				if (ok)
				{

					List<DateTime> keys = dict.Keys.ToList();
					keys.Sort();

					foreach (DateTime k in keys) result.AddRange(dict[k]);
				}

				return ok;
			}
			public override string Title
			{
				get
				{
					return this.title_;
				}
			}

			public override String Text(HistoryRecord item)
			{
				string s = "";
				if (item != null)
				{
					uint id = item.ObjectId;
					// Example: id 12 with value "name<=>Bob<;>age<=>5" renders as "id: 12", a
					// newline, "name: Bob", a newline and "age: 5".
					string value = item.getString("obj_value").Replace("<=>", ": ").Replace("<;>","\n");

					s += "id: " + id.ToString() + "\n";
					s += value;
				}
				return s;
			}
		}


		#endregion
		#endregion
	}

}
