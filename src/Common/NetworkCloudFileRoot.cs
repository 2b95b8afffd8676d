/*
 * Stores files in two ways. DBFileRoot keeps a header row in files.root and the content in parts
 * of up to 750000 bytes in files.<section>. Its content is hashed with MD5 while plain, then
 * gzipped, then encrypted, all in one transaction; Load concatenates the parts in part order,
 * reverses those steps and checks the hash. FileNetworkItem serializes uid, section, title,
 * extension and data into one stream, optionally compresses and encrypts it, and stores it through
 * NetworkFileFacade; reading reverses this and checks that uid and section match. In both, a file
 * whose extension is "package" holds the newline-joined uids of other files in the same section.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using CMN;
using KDC.Persistence.Facade.Cloud.Common;

namespace Common
{
    /*	Файл сервиса обмена файлами
	 * 
	 */
    public class DBFileRoot : CMN.DBItem<DBFileRoot>
    {
        /// <summary>
        /// Sets the static table name the first time only. Load and CreateInDB call it before
        /// touching the database.
        /// </summary>
        private static void init()
        {
            if (CMN.DBItem<DBFileRoot>.DBTable == null)
            {
                CMN.DBItem<DBFileRoot>.DBTable = "files.root";
            }
        }

        public string Title
        {
            get { return getString("title"); }
            set { set("title", value); }
        }

        public string Ext
        {
            get { return getString("ext"); }
            set { set("ext", value); }
        }

        public bool GZip
        {
            get { return getBool("gzip"); }
            set { set("gzip", value); }
        }

        public bool Crypt
        {
            get { return getBool("crypt"); }
            set { set("crypt", value); }
        }

        public string FileName
        {
            get { return getString("filename"); }
            set { set("filename", value); }
        }

        /// <summary>
        /// Maps to the "section" column. It also names the parts table files.&lt;section&gt;.
        /// </summary>
        public string Table
        {
            get { return getString("section"); }
            set { set("section", value); }
        }

        public string Hash
        {
            get { return getString("hash"); }
            set { set("hash", value); }
        }

        public string UID
        {
            get { return getString("uid"); }
            set { set("uid", value); }
        }

        /// <summary>
        /// Base64 MD5 of the plain content. Null or empty input gives null, which CreateInDB treats
        /// as failure and Load as a mismatch, so empty content can't be stored or loaded.
        /// </summary>
        private static string MakeHash(byte[] d)
        {
            var md5 = System.Security.Cryptography.MD5.Create();
            return d == null || d.Length == 0 ? null : Convert.ToBase64String(md5.ComputeHash(d));
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the value fits inside the '...' literals in
        /// Get. Example: O'Neil becomes O''Neil. Null passes through unchanged.
        /// </summary>
        private static string EscapeSql(string s)
        {
            return s == null ? s : s.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// True only for a non-empty string made of letters, digits and underscores. The section is
        /// formatted straight into the table name files.{0}.
        /// </summary>
        private static bool IsSafeName(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            foreach (char ch in s)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_') return false;
            }
            return true;
        }

        /// <summary>
        /// Reverses CreateInDB: decrypt first, then decompress, then compare the hash of the plain
        /// bytes. crypto must hold exactly two strings; otherwise the built-in key pair is used.
        /// </summary>
        public bool Load(IDbConnection conn, ref string err, string[] crypto = null)
        {
            init();

            this.data_ = new byte[0];
            // Empty content counts as failure here, and err is set only on a hash mismatch.
            bool ok = LoadFile(Id, this.Table, conn, ref this.data_) && this.data_ != null && this.data_.Length != 0;
            if (ok)
            {
                if (Crypt) data_ = crypto != null && crypto.Length == 2 ? CMN.Utils.Decrypt(data_, crypto[0], crypto[1]) : CMN.Utils.Decrypt(data_, Key16, Key32);
                if (GZip) data_ = CMN.Utils.GZipDecompress(data_);
                string s = MakeHash(this.data_);
                if (s == null || s != this.Hash)
                {
                    err = "Wrong Hash Sum of File";
                    ok = false;
                    this.data_ = null;
                }
            }

            return ok;
        }

        /// <summary>
        /// Needs data_, so it is meant for use after Load or Save. With replaces, the content is
        /// decoded as UTF-8, each key is replaced in dictionary order, and the result is written as
        /// text. The file is named with a new GUID and Ext under kdctmp, and is not deleted here.
        /// </summary>
        public string SaveTemporary(Dictionary<string, string> replaces)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            path += "\\kdctmp";
            Directory.CreateDirectory(path);
            path += "\\" + Guid.NewGuid().ToString() + "." + this.Ext;
            if (replaces != null)
            {
                string t = System.Text.Encoding.UTF8.GetString(data_);
                foreach (string p in replaces.Keys)
                {
                    t = t.Replace(p, replaces[p]);
                }
                File.WriteAllText(path, t);
            }
            else
            {
                File.WriteAllBytes(path, data_);
            }

            return path;
        }

        /// <summary>
        /// Concatenates every part row for the root in ascending part order. Example: parts of
        /// 750000, 750000 and 12 bytes yield 1500012 bytes. data is assigned only when the query
        /// succeeds.
        /// </summary>
        private static bool LoadFile(uint rootId, string table, IDbConnection conn, ref byte[] data)
        {
            if (!IsSafeName(table)) return false;
            List<byte> l = new List<byte>();
            string q = @"select * from files.{0} where root={1} order by part asc";
            q = String.Format(q, table, rootId);
            DBItem<DBFileItem>.List_t li = new DBItem<DBFileItem>.List_t();
            bool ok = DBItem<DBFileItem>.LoadList(DB.Select(q, conn), li);

            if (ok)
            {
                foreach (Common.DBFileItem i in li)
                {
                    l.AddRange(i.Data);
                }

                data = l.ToArray();
            }
            return ok;
        }

        public System.Drawing.Image AsImage
        {
            get
            {
                // Null until Load has succeeded, or after a hash mismatch.
                if (data_ == null) return null;
                // The stream is left open: GDI+ reads from it for the image's whole lifetime.
                MemoryStream m = new MemoryStream(data_);
                return Image.FromStream(m);
            }
        }

        /// <summary>
        /// Requires exactly one header row with this uid and section; none or several give null.
        /// The content is then loaded and verified.
        /// </summary>
        public static DBFileRoot Get(IDbConnection conn, string table, string uid, ref string err, string[] crypto = null)
        {
            string q = @"select * from files.root where uid ='{0}' and section='{1}'";
            q = String.Format(q, EscapeSql(uid), EscapeSql(table));
            DBItem<DBFileRoot>.List_t l = new DBItem<DBFileRoot>.List_t();
            bool ok = DBItem<DBFileRoot>.LoadList(DB.Select(q, conn), l) && l.Count == 1;

            if (ok)
            {
                var result = l[0];
                ok = result.Load(conn, ref err, crypto);
                if (ok) return result;
            }
            return null;
        }

        /// <summary>
        /// Built-in key pair, used whenever crypto is not a two-element array. The same pair is
        /// used to write and to read.
        /// </summary>
        const string Key16 = "PLACEHOLDER16KEY";
        const string Key32 = "PLACEHOLDER32KEYPLACEHOLDER32KEY";
        /// <summary>
        /// Plain content: set before CreateInDB, or produced by Load.
        /// </summary>
        private byte[] data_ = null;

        /// <summary>
        /// The hash is taken before compression and encryption, so it matches what Load produces
        /// after reversing them. The header and every part go through one transaction, which is
        /// committed only if all inserts succeed.
        /// </summary>
        private bool CreateInDB(IDbConnection conn, int chunk, ref string err, string[] crypto = null)
        {
            init();
            Hash = MakeHash(data_);
            // These early returns happen before the transaction starts and leave err unchanged.
            if (Hash == null) return false;
            if (!IsSafeName(this.Table)) return false;

            IDbTransaction t = DB.BeginTransaction(conn);
            bool ok = this.DBCreate(conn, t, ref err);
            if (ok)
            {
                List<byte> d = new List<byte>(data_);
                if (GZip) d = new List<byte>(CMN.Utils.GZipCompress(d.ToArray()));
                string key16 = crypto == null || crypto.Length != 2 ? Key16 : crypto[0];
                string key32 = crypto == null || crypto.Length != 2 ? Key32 : crypto[1];
                if (Crypt) d = new List<byte>(CMN.Utils.Encrypt(d.ToArray(), key16, key32));

                // Example with chunk 750000 and 1600000 stored bytes: parts of 750000, 750000 and
                // 100000 bytes.
                for (int i = 0; i < d.Count; i += chunk)
                {
                    // GetRange takes chunk bytes, or whatever remains for the last part.
                    Common.DBFileItem fi = new Common.DBFileItem(this.Id, d.GetRange(i, i + chunk < d.Count ? chunk : d.Count - i).ToArray());
                    IDbCommand c = DB.InsertCommand(conn, t, "files." + this.Table, fi, "id", null, null);
                    ok = DB.ExecuteOnRow(c, ref err);
                    if (!ok)
                    {
                        break;
                    }
                }
            }

            if (ok)
            {
                t.Commit();
            }
            else
            {
                t.Rollback();
            }

            return ok;
        }

        public static DBFileRoot Save(IDbConnection conn, ref string err, string path, string section, bool compress, bool encrypt, string uid = null, string title = null)
        {
            // Same as the crypto overload, with crypto null, which selects the built-in keys.
            return Save(conn, ref err, path, section, compress, encrypt, null, uid, title);
        }

        public static DBFileRoot Save(IDbConnection conn, ref string err, byte[] data, string ext, string section, bool compress, bool encrypt, string uid = null, string title = null)
        {
            return Save(conn, ref err, data, ext, section, compress, encrypt, null, uid, title);
        }

        public static DBFileRoot Save(IDbConnection conn, ref string err, byte[] data, string ext, string table,
            bool gzip, bool encrypt, string[] crypto, string uid = null, string title = null)
        {
            // A null uid or title is replaced by a new GUID string. The returned item still holds
            // the plain data.
            DBFileRoot item = new DBFileRoot();
            item.UID = (uid == null ? Guid.NewGuid().ToString() : uid);
            item.Table = table;
            item.Ext = ext;
            item.Title = (title == null ? Guid.NewGuid().ToString() : title);
            item.data_ = data;
            item.GZip = gzip;
            item.Crypt = encrypt;
            if (item.CreateInDB(conn, 750000, ref err, crypto)) return item;
            return null;
        }

        public static DBFileRoot Save(IDbConnection conn, ref string err, string path, string section, bool compress, bool encrypt,
            string[] crypto, string uid = null, string title = null)
        {
            // A missing file gives null without setting err.
            if (File.Exists(path))
            {
                DBFileRoot item = new DBFileRoot();
                FileInfo f = new FileInfo(path);
                item.UID = (uid == null ? Guid.NewGuid().ToString() : uid);
                item.Table = section;
                item.Ext = f.Extension.Replace(".", "");
                // Example: "report.v2.pdf" gives Ext "pdf" and Title "report.v2".
                item.Title = (title == null ? f.Name.Substring(0, f.Name.LastIndexOf(f.Extension)) : title);
                item.data_ = File.ReadAllBytes(path);
                item.GZip = compress;
                item.Crypt = encrypt;
                if (item.CreateInDB(conn, 750000, ref err, crypto)) return item;
            }
            return null;
        }

        public bool IsPackage
        {
            get { return this.Ext == "package"; }
        }

        /// <summary>
        /// Needs the package content loaded. Each member is read from the same section with the
        /// built-in keys. At the first failure the loop stops, leaving that slot and the ones after
        /// it null.
        /// </summary>
        public DBFileRoot[] PackageItems(IDbConnection conn, ref string err)
        {
            if (!IsPackage) return null;
            string[] uids = data_ == null ? new string[0] : System.Text.Encoding.UTF8.GetString(data_).Split('\n');
            Common.DBFileRoot[] items = new DBFileRoot[uids.Length];
            for (int i = 0; i < uids.Length; i++)
            {
                items[i] = Common.DBFileRoot.Get(conn, Table, uids[i], ref err);
                if (items[i] == null)
                {
                    break;
                }
            }
            return items;
        }
    }

    /*	Файл сервиса обмена файлами
     * 
     */
    public class DBFileItem : CMN.DBItem<DBFileItem>
    {
        /// <summary>
        /// One content part. root links it to the header row's Id.
        /// </summary>
        public DBFileItem(uint rootId, byte[] data)
        {
            this.RootId = rootId;
            this.Data = data;
        }

        public DBFileItem()
        {
        }

        public uint RootId
        {
            get { return getUInt("root"); }
            set { set("root", value); }
        }

        /// <summary>
        /// Read-only here; LoadFile orders the parts by this column.
        /// </summary>
        public uint PartId
        {
            get { return getUInt("part"); }
        }

        public byte[] Data
        {
            get { return getBlob("data"); }
            set { set("data", value); }
        }
    }

    /*	Класс предоставляющий возможность использовать сервис выгрузки, выгрузки и пакетирования файлов.
     * 
     */
    public class FileNetworkItem
    {
        const string Key16 = "PLACEHOLDER16KEY";
        const string Key32 = "PLACEHOLDER32KEYPLACEHOLDER32KEY";
        /// <summary>
        /// Created on first use of EmptyImage and shared afterwards.
        /// </summary>
        private static System.Drawing.Image emptyImage_;

        /// <summary>
        /// UTF-8 bytes are encrypted with the built-in pair, Base64-encoded, then URL-encoded, so
        /// '+', '/' and '=' survive inside a URL.
        /// </summary>
        public static string EncryptMedicaid(string medicaid)
        {
            var d = System.Text.Encoding.UTF8.GetBytes(medicaid);
            var r = CMN.Utils.Encrypt(d, Key16, Key32);
            var s = Convert.ToBase64String(r);
            return System.Net.WebUtility.UrlEncode(s);
        }

        /// <summary>
        /// Drops every entry equal to removed.UID and rewrites the package under its own uid. The
        /// removed file's stored copy is deleted only after that save succeeds. Returns false if
        /// this is not a package or the save fails.
        /// </summary>
        public bool RemoveFromPackage(FileNetworkItem removed, bool compress, bool encrypt, string[] crypto = null)
        {
            if (this.IsPackage)
            {
                List<string> rs = new List<string>();
                foreach (string uid in System.Text.Encoding.UTF8.GetString(this.data_).Split('\n'))
                {
                    if (uid != removed.UID) rs.Add(uid);
                }

                this.data_ = System.Text.Encoding.UTF8.GetBytes(string.Join("\n", rs.ToArray()));
                if (this.Save(compress, encrypt, crypto))
                {
                    NetworkFileFacade.DeleteCloudNetworkFile(removed.Section, removed.UID);
                    return true;
                }
            }

            return false;
        }

        public bool IsPackage
        {
            get { return this.Ext == "package"; }
        }

        /// <summary>
        /// Each member is read with compression and encryption both on and the built-in keys.
        /// Members that fail to read become null entries, and the loop continues past them.
        /// </summary>
        public FileNetworkItem[] PackageItems
        {
            get
            {
                if (!this.IsPackage) return null;
                string[] uids = data_ == null ? new string[0] : System.Text.Encoding.UTF8.GetString(data_).Split('\n');
                FileNetworkItem[] items = new FileNetworkItem[uids.Length];
                for (int i = 0; i < uids.Length; i++) items[i] = Get(Section, uids[i], true, true);
                return items;
            }
        }

        /// <summary>
        /// If the text contains the pattern, it is rewritten and saved as text; otherwise the raw
        /// bytes are written. The file is named with a new GUID and Ext under adhtmp.
        /// </summary>
        public string SaveTemporary()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            path += "\\adhtmp";
            Directory.CreateDirectory(path);
            path += "\\" + Guid.NewGuid().ToString() + "." + this.Ext;

            string t = System.Text.Encoding.UTF8.GetString(this.Data);
            if (t.Contains("/javascript src=\"http"))
            {
                t = t.Replace("/javascript src=\"http", "javascript tmp=\"http");
                System.IO.File.WriteAllText(path, t);
            }
            else
            {
                File.WriteAllBytes(path, this.Data);
            }

            return path;
        }

        //Properties
        private string uid_ = "";

        public string Section
        {
            get { return this.section_; }
        }

        /// <summary>
        /// Null until Save or Read assigns it.
        /// </summary>
        private string section_ = null;

        public string UID
        {
            get { return this.uid_; }
        }

        private string title_ = "";

        public string Title
        {
            get { return this.title_; }
        }

        private string ext_ = "";

        public string Ext
        {
            get { return this.ext_; }
        }

        private byte[] data_ = null;

        public byte[] Data
        {
            get { return this.data_; }
        }

        /*	Прочитать файл из сервиса выгрузки.
         * 
         */
        public static FileNetworkItem Get(string section, string uid, bool compress, bool encrypt, string[] crypto = null)
        {
            // Null when the stored copy is missing, fails to decode, or carries a different uid or
            // section.
            FileNetworkItem nf = new FileNetworkItem();
            if (nf.Read(section, uid, compress, encrypt, crypto)) return nf;
            return null;
        }

        public static System.Drawing.Image EmptyImage
        {
            get
            {
                if (emptyImage_ == null)
                {
                    emptyImage_ = new System.Drawing.Bitmap(200, 200);
                }
                return emptyImage_;
            }
        }

        /// <summary>
        /// Reads the "clientpic" entry named by the client id as plain bytes, with no header,
        /// compression or encryption. A failed read gives the shared EmptyImage; empty content
        /// gives AsImage's error image.
        /// </summary>
        public static System.Drawing.Image GetClientPicture(int clientId)
        {
            FileNetworkItem nf = new FileNetworkItem();
            string uid = clientId.ToString();
            string section = "clientpic";
            if (nf.ReadPlainFile(section, uid))
            {
                return nf.AsImage;
            }

            return FileNetworkItem.EmptyImage;
        }

        /// <summary>
        /// Writes uid, section, title, ext and then data, the order Read expects, so the two must
        /// change together. Compression comes before encryption. Any exception becomes false.
        /// </summary>
        private bool Save(bool compress, bool encrypt, string[] crypto = null)
        {
            try
            {
                var mo = new MemoryStream();
                StreamUtils.PutString(this.uid_, mo);
                StreamUtils.PutString(this.section_, mo);
                StreamUtils.PutString(this.title_, mo);
                StreamUtils.PutString(this.ext_, mo);
                StreamUtils.PutBytes(mo, this.data_);
                byte[] bb = mo.GetBuffer();
                mo.Close();
                if (compress) bb = CMN.Utils.GZipCompress(bb);
                string key16 = crypto == null || crypto.Length != 2 ? Key16 : crypto[0];
                string key32 = crypto == null || crypto.Length != 2 ? Key32 : crypto[1];
                if (encrypt) bb = CMN.Utils.Encrypt(bb, key16, key32);
                NetworkFileFacade.SaveCloudNetworkFile(section_, uid_, bb);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Treats the decoded bytes as content only, with no header. uid, section, title and ext
        /// are left as they were.
        /// </summary>
        public bool ReadPlainFile(byte[] bb, bool compressed, bool encrypted, string[] crypto)
        {
            try
            {
                string key16 = crypto == null || crypto.Length != 2 ? Key16 : crypto[0];
                string key32 = crypto == null || crypto.Length != 2 ? Key32 : crypto[1];
                if (encrypted) bb = CMN.Utils.Decrypt(bb, key16, key32);
                if (compressed) bb = CMN.Utils.GZipDecompress(bb);
                this.data_ = bb;

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Undoes Save in reverse order, decrypting and then decompressing, and then reads the
        /// header fields in Save's order.
        /// </summary>
        public bool Read(byte[] bb, bool compressed, bool encrypted, string[] crypto)
        {
            try
            {
                string key16 = crypto == null || crypto.Length != 2 ? Key16 : crypto[0];
                string key32 = crypto == null || crypto.Length != 2 ? Key32 : crypto[1];
                if (encrypted) bb = CMN.Utils.Decrypt(bb, key16, key32);
                if (compressed) bb = CMN.Utils.GZipDecompress(bb);
                MemoryStream mi = new MemoryStream(bb);

                this.uid_ = StreamUtils.GetString(mi);
                this.section_ = StreamUtils.GetString(mi);
                this.title_ = StreamUtils.GetString(mi);
                this.ext_ = StreamUtils.GetString(mi);
                this.data_ = StreamUtils.GetBytes(mi);

                mi.Close();

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Rejects a stored copy whose embedded uid or section differs from the requested ones. The
        /// fields have already been overwritten by then.
        /// </summary>
        private bool Read(string section, string uid, bool compressed, bool encrypted, string[] crypto = null)
        {
            try
            {
                var q = NetworkFileFacade.GetCloudNetworkFile(section, uid);
                if (q == null) return false;
                if (!this.Read(q, compressed, encrypted, crypto)) return false;
                if (uid != this.uid_) return false;
                if (section != this.section_) return false;
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        private bool ReadPlainFile(string section, string uid)
        {
            try
            {
                var q = NetworkFileFacade.GetCloudPlainFile(section, uid);
                if (q == null) return false;
                if (!this.ReadPlainFile(q, false, false, null)) return false;
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Draws the message in black at the centre of a white bitmap and returns a PNG-decoded
        /// copy. The copy does not depend on the bitmap or the stream that are disposed here; it
        /// reads from a stream of its own that stays open.
        /// </summary>
        public System.Drawing.Image ErrorImage(String msg, int width, int height)
        {
            using (var bitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                using (var g = System.Drawing.Graphics.FromImage(bitmap))
                {
                    g.Clear(System.Drawing.Color.White);

                    using (var font = new System.Drawing.Font("Arial", 12))
                    using (var brush = new System.Drawing.SolidBrush(System.Drawing.Color.Black))
                    {
                        var textSize = g.MeasureString(msg, font);
                        // Example: width 200 and a text width of 50 give x = 75. Text wider than
                        // the bitmap gives a negative x and is cut off on both sides.
                        float x = (width - textSize.Width) / 2;
                        float y = (height - textSize.Height) / 2;
                        g.DrawString(msg, font, brush, x, y);
                    }
                }

                using (var m = new System.IO.MemoryStream())
                {
                    bitmap.Save(m, System.Drawing.Imaging.ImageFormat.Png);
                    // Copies the PNG bytes into a new stream, because m is disposed when this
                    // block ends.
                    return System.Drawing.Image.FromStream(new System.IO.MemoryStream(m.ToArray()));
                }
            }
        }

        public System.Drawing.Image AsImage
        {
            get
            {
                if (data_ == null) return null;
                // Empty content is shown as a 200×200 "Error!" image, while null gives null.
                if (data_.Length == 0)
                {
                    return ErrorImage("Error!", 200, 200);
                }
                MemoryStream m = new MemoryStream(data_);
                // Decodes without colour management or validation. The stream is left open:
                // GDI+ reads from it for the image's whole lifetime.
                return Image.FromStream(m, false, false);
            }
        }

        public static FileNetworkItem Save(string path, string section, bool compress, bool encrypt,
            string uid = null, string title = null)
        {
            // Forwards with crypto null, which selects the built-in keys.
            return Save(path, section, compress, encrypt, null, uid, title);
        }

        public static FileNetworkItem Save(byte[] data, string ext, string section, bool compress, bool encrypt,
            string uid = null, string title = null)
        {
            return Save(data, ext, section, compress, encrypt, null, uid, title);
        }

        public static FileNetworkItem Save(byte[] data, string ext, string section, bool compress, bool encrypt,
            string[] crypto, string uid = null, string title = null)
        {
            // A null uid or title is replaced by a new GUID string.
            FileNetworkItem nf = new FileNetworkItem();
            nf.uid_ = (uid == null ? Guid.NewGuid().ToString() : uid);
            nf.section_ = section;
            nf.ext_ = ext;
            nf.title_ = (title == null ? Guid.NewGuid().ToString() : title);
            nf.data_ = data;
            if (nf.Save(compress, encrypt, crypto)) return nf;
            return null;
        }

        public static FileNetworkItem Save(string path, string section, bool compress, bool encrypt,
            string[] crypto, string uid = null, string title = null)
        {
            if (File.Exists(path))
            {
                FileNetworkItem nf = new FileNetworkItem();
                FileInfo f = new FileInfo(path);
                nf.uid_ = (uid == null ? Guid.NewGuid().ToString() : uid);
                nf.section_ = section;
                nf.ext_ = f.Extension.Replace(".", "");
                // Example: "scan.jpeg" gives ext "jpeg" and title "scan".
                nf.title_ = (title == null ? f.Name.Substring(0, f.Name.LastIndexOf(f.Extension)) : title);
                nf.data_ = File.ReadAllBytes(path);
                if (nf.Save(compress, encrypt, crypto)) return nf;
            }
            return null;
        }

        /// <summary>
        /// The uids are joined with '\n' in the given order and are not checked to exist. The title
        /// defaults to "Package".
        /// </summary>
        public static FileNetworkItem MakePackage(string[] uids, string section, bool compress, bool encrypt,
            string[] crypto = null, string uid = null, string title = null)
        {
            FileNetworkItem nf = new FileNetworkItem();
            nf.uid_ = (uid == null ? Guid.NewGuid().ToString() : uid);
            nf.section_ = section;
            nf.ext_ = "package";
            nf.title_ = (title == null ? "Package" : title);
            nf.data_ = System.Text.Encoding.UTF8.GetBytes(string.Join("\n", uids));
            if (nf.Save(compress, encrypt, crypto)) return nf;
            return null;
        }

        public static FileNetworkItem SavePackage(string[] paths, string section, bool compress, bool encrypt,
            string[] crypto, string uid = null, string title = null)
        {
            // Every path is checked before anything is stored, so a missing file returns null with
            // nothing saved.
            foreach (string p in paths)
            {
                if (!File.Exists(p)) return null;
            }

            FileNetworkItem nf = new FileNetworkItem();
            nf.uid_ = (uid == null ? Guid.NewGuid().ToString() : uid);
            nf.section_ = section;
            nf.ext_ = "package";
            nf.title_ = (title == null ? "Package" : title);
            List<string> uids = new List<string>();

            foreach (string p in paths)
            {
                FileNetworkItem ni = new FileNetworkItem();
                FileInfo f = new FileInfo(p);
                ni.uid_ = Guid.NewGuid().ToString();
                ni.section_ = section;
                ni.ext_ = f.Extension.Replace(".", "");
                // Member titles keep the full file name with its extension, unlike Save(path),
                // which strips it.
                ni.title_ = f.Name;
                ni.data_ = File.ReadAllBytes(p);
                // A failure here returns null, and members saved before it stay stored.
                if (!ni.Save(compress, encrypt, crypto)) return null;
                uids.Add(ni.uid_);
            }

            nf.data_ = System.Text.Encoding.UTF8.GetBytes(string.Join("\n", uids));
            if (nf.Save(compress, encrypt, crypto)) return nf;
            return null;
        }

        /// <summary>
        /// For a package, the new members are appended to its list and the package keeps its uid,
        /// so it is overwritten. For a single file, a new package is made with that file first and
        /// a new uid. A null title gives "Package".
        /// </summary>
        public FileNetworkItem AddToPackage(string[] paths, bool compress, bool encrypt, string[] crypto = null, string title = null)
        {
            List<string> uids = new List<string>();
            if (this.IsPackage)
            {
                uids.AddRange(System.Text.Encoding.UTF8.GetString(this.data_).Split('\n'));
            }
            else
            {
                uids.Add(this.UID);
            }

            foreach (string p in paths)
            {
                FileNetworkItem fi = FileNetworkItem.Save(p, this.Section, compress, encrypt);
                // One member failing returns null; members saved before it stay stored and no
                // package is written.
                if (fi == null) return null;
                uids.Add(fi.UID);
            }

            FileNetworkItem package = FileNetworkItem.MakePackage(uids.ToArray(), this.Section,
                compress, encrypt, crypto,
                IsPackage ? UID : null, title);
            return package;
        }
    }
}
