/*
 * Tests database file storage over a live MySQL connection: a large file saved in parts and read
 * back whole, a caller's key pair with text replacements in the temporary copy, packages listing
 * their members, and null results for missing, refused or damaged files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Common.Tests
{
    public class DBFileRootTests
    {
        /// <summary>
        /// A caller's key pair: a 16-character text, then a 32-character one.
        /// </summary>
        static readonly string[] Keys = { "0123456789abcdef", "0123456789abcdef0123456789abcdef" };

        /// <summary>
        /// Makes a 4 by 3 PNG, so a test can recognise a decoded picture by its width.
        /// </summary>
        static byte[] Png()
        {
            using (var b = new Bitmap(4, 3))
            using (var m = new MemoryStream())
            {
                b.Save(m, System.Drawing.Imaging.ImageFormat.Png);
                return m.ToArray();
            }
        }

        [Fact]
        public void LargeFileIsSavedInPartsAndReadBackEqual()
        {
            // As in a new process, where nothing has loaded a file yet.
            CMN.DBItem<DBFileRoot>.DBTable = null;
            // Seeding the Random with 1 gives the same 1,600,000 bytes on every run. Random bytes
            // hardly shrink if compressed, so the file is expected to take three part rows.
            var data = new byte[1600000];
            new Random(1).NextBytes(data);
            string path = Path.Combine(Path.GetTempPath(), "scan" + Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllBytes(path, data);
            string err = null;
            using (var conn = Db.Open())
            {
                // Saving by path takes the title from the file name without its extension, and the
                // extension without its dot.
                DBFileRoot saved = DBFileRoot.Save(conn, ref err, path, "documents", true, true);
                Assert.True(saved != null, err);
                Assert.Equal(Path.GetFileNameWithoutExtension(path), saved.Title);
                Assert.Equal("pdf", saved.Ext);
                // Part rows sit in the section's table in the files database and point at the root
                // row's id.
                Assert.Equal(3L, Convert.ToInt64(Db.Scalar(conn, "select count(*) from files.documents where root=" + saved.Id)));

                DBFileRoot got = DBFileRoot.Get(conn, "documents", saved.UID, ref err);
                Assert.True(got != null, err);
                Assert.Equal(data, File.ReadAllBytes(got.SaveTemporary(null)));
            }
        }

        [Fact]
        public void CallersKeysAndReplacementsApply()
        {
            string err = null;
            using (var conn = Db.Open())
            {
                DBFileRoot saved = DBFileRoot.Save(conn, ref err, Encoding.UTF8.GetBytes("hello world"), "txt", "documents", false, true, Keys);
                Assert.True(saved != null, err);
                DBFileRoot got = DBFileRoot.Get(conn, "documents", saved.UID, ref err, Keys);
                Assert.True(got != null, err);
                // Each replacement swaps one text for another in the temporary copy, so hello
                // world comes out as hello there.
                string path = got.SaveTemporary(new Dictionary<string, string> { { "world", "there" } });
                Assert.Equal("hello there", File.ReadAllText(path));
            }
        }

        [Fact]
        public void PackageGivesItsMembers()
        {
            string err = null;
            using (var conn = Db.Open())
            {
                DBFileRoot picture = DBFileRoot.Save(conn, ref err, Png(), "png", "documents", true, false, null, "picture");
                DBFileRoot text = DBFileRoot.Save(conn, ref err, Encoding.UTF8.GetBytes("notes"), "txt", "documents", false, false, null, "notes");
                // A package's content is its members' uids, one per line, saved with the extension
                // package.
                DBFileRoot package = DBFileRoot.Save(conn, ref err,
                    Encoding.UTF8.GetBytes(picture.UID + "\n" + text.UID), "package", "documents", false, false);
                Assert.True(package != null, err);

                DBFileRoot got = DBFileRoot.Get(conn, "documents", package.UID, ref err);
                Assert.True(got.IsPackage);
                DBFileRoot[] items = got.PackageItems(conn, ref err);
                // Members come back in listed order with their own titles, and the picture decodes
                // to width 4.
                Assert.Equal(new[] { "picture", "notes" }, items.Select(i => i.Title));
                Assert.Equal(4, items[0].AsImage.Width);
                // A file that is not a package gives null for its members.
                Assert.Null(items[1].PackageItems(conn, ref err));
            }
        }

        [Fact]
        public void MissingUnsafeOrDamagedFilesGiveNothing()
        {
            string err = null;
            var data = Encoding.UTF8.GetBytes("data");
            using (var conn = Db.Open())
            {
                Assert.Null(DBFileRoot.Get(conn, "documents", Guid.NewGuid().ToString(), ref err));
                // A section name holding a semicolon makes Save return null.
                Assert.Null(DBFileRoot.Save(conn, ref err, data, "txt", "documents;drop", false, false));

                // A section without a parts table: the root row is rolled back with the part.
                string uid = Guid.NewGuid().ToString();
                Assert.Null(DBFileRoot.Save(conn, ref err, data, "txt", "nosuchsection", false, false, uid));
                Assert.Contains("nosuchsection", err);
                Assert.Equal(0L, Convert.ToInt64(Db.Scalar(conn, "select count(*) from files.root where uid='" + uid + "'")));

                DBFileRoot saved = DBFileRoot.Save(conn, ref err, data, "txt", "documents", false, false);
                // Changing the stored hash makes the content fail its check.
                Db.Scalar(conn, "update files.root set hash='x' where id=" + saved.Id);
                // Clearing err means the assert below sees only Get's message.
                err = null;
                Assert.Null(DBFileRoot.Get(conn, "documents", saved.UID, ref err));
                Assert.Equal("Wrong Hash Sum of File", err);
            }
        }
    }
}
