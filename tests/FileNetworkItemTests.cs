/*
 * Tests the cloud file item over the file-backed store: round trips with keys and titles, refusal
 * of content kept under another section, building, extending and shrinking packages, picture
 * fallbacks, the temporary copy's rewriting and the encrypted text form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using KDC.Persistence.Facade.Cloud.Common;
using Xunit;

namespace Common.Tests
{
    public class FileNetworkItemTests
    {
        static readonly string[] Keys = { "0123456789abcdef", "0123456789abcdef0123456789abcdef" };

        static string NewSection()
        {
            // A new section for each call keeps each test's stored files apart.
            return "s" + Guid.NewGuid().ToString("N");
        }

        static string NewFile(string name, string text)
        {
            // Each file gets a fresh folder, so tests can reuse names such as a.txt while the file
            // name still sets the title.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), text);
            return Path.Combine(folder, name);
        }

        [Fact]
        public void UploadedFileDownloadsInItsOwnSectionOnly()
        {
            string section = NewSection();
            var data = Encoding.UTF8.GetBytes("hello");
            FileNetworkItem saved = FileNetworkItem.Save(data, "txt", section, true, true, Keys, null, "greeting");
            FileNetworkItem got = FileNetworkItem.Get(section, saved.UID, true, true, Keys);
            Assert.Equal(data, got.Data);
            Assert.Equal(new[] { "greeting", "txt", saved.UID, section }, new[] { got.Title, got.Ext, got.UID, got.Section });

            // Saving by path takes the title from the file name, and a missing path gives null.
            FileNetworkItem plain = FileNetworkItem.Save(NewFile("report.csv", "a,b"), section, false, false);
            Assert.Equal("report", FileNetworkItem.Get(section, plain.UID, false, false).Title);
            Assert.Null(FileNetworkItem.Save("/no/such/file.txt", section, false, false));

            // The same content kept under another section is refused.
            NetworkFileFacade.SaveCloudNetworkFile("other", saved.UID, NetworkFileFacade.GetCloudNetworkFile(section, saved.UID));
            Assert.Null(FileNetworkItem.Get("other", saved.UID, true, true, Keys));
        }

        [Fact]
        public void PackageIsMadeExtendedAndShrunk()
        {
            string section = NewSection();
            string a = NewFile("a.txt", "A"), b = NewFile("b.txt", "B"), c = NewFile("c.txt", "C");
            // A missing member makes SavePackage return null. No section folder appears
            // afterwards, so nothing was stored before the failure.
            Assert.Null(FileNetworkItem.SavePackage(new[] { a, "/no/such/file.txt" }, section, true, true, null));
            string cloud = Environment.GetEnvironmentVariable("COMMON_CLOUD_FOLDER") ?? Path.Combine(Path.GetTempPath(), "cloudfiles");
            Assert.False(Directory.Exists(Path.Combine(cloud, section)));

            FileNetworkItem package = FileNetworkItem.SavePackage(new[] { a, b }, section, true, true, null);
            FileNetworkItem extended = package.AddToPackage(new[] { c }, true, true);
            // Adding to a package keeps its uid, and the members list in the order they were
            // added.
            Assert.Equal(package.UID, extended.UID);
            FileNetworkItem[] items = extended.PackageItems;
            Assert.Equal(new[] { "a.txt", "b.txt", "c" }, items.Select(i => i.Title));

            // Removing a member drops it from the package list and deletes its stored file, so Get
            // on it gives null.
            Assert.True(extended.RemoveFromPackage(items[1], true, true));
            Assert.Equal(new[] { "A", "C" }, FileNetworkItem.Get(section, package.UID, true, true).PackageItems.Select(i => Encoding.UTF8.GetString(i.Data)));
            Assert.Null(FileNetworkItem.Get(section, items[1].UID, true, true));

            // A single file becomes the first member of a new package.
            FileNetworkItem made = items[0].AddToPackage(new[] { b }, true, true);
            // Adding to a single file builds a new package with its own uid, and that file is
            // listed first.
            Assert.NotEqual(items[0].UID, made.UID);
            Assert.Equal(new[] { items[0].UID }, made.PackageItems.Take(1).Select(i => i.UID));

            // Members kept without gzip or encryption are not read back by PackageItems, yet
            // the package list still grows and shrinks by their uids.
            FileNetworkItem plain = FileNetworkItem.SavePackage(new[] { a }, section, false, false, null).AddToPackage(new[] { b }, false, false);
            // Members that are not read back still appear in the package data, as uids split by
            // line breaks.
            string[] uids = Encoding.UTF8.GetString(plain.Data).Split('\n');
            Assert.Equal(2, uids.Length);
            Assert.True(plain.RemoveFromPackage(FileNetworkItem.Get(section, uids[0], false, false), false, false));
            Assert.Equal(uids[1], Encoding.UTF8.GetString(FileNetworkItem.Get(section, plain.UID, false, false).Data));
        }

        [Fact]
        public void PicturesDecodeOrFallBack()
        {
            // A random positive id keeps this picture apart from other runs. The negated id has no
            // stored file, so it falls back to the shared empty image.
            int id = new Random().Next(1, int.MaxValue);
            using (var b = new Bitmap(5, 2))
            using (var m = new MemoryStream())
            {
                b.Save(m, System.Drawing.Imaging.ImageFormat.Png);
                NetworkFileFacade.SaveCloudNetworkFile("clientpic", id.ToString(), m.ToArray());
            }
            Assert.Equal(5, FileNetworkItem.GetClientPicture(id).Width);
            Assert.Same(FileNetworkItem.EmptyImage, FileNetworkItem.GetClientPicture(-id));

            var empty = new FileNetworkItem();
            // Empty bytes read with neither flag set succeed and decode as the 200-pixel-wide
            // fallback picture.
            Assert.True(empty.ReadPlainFile(new byte[0], false, false, null));
            Assert.Equal(200, empty.AsImage.Width);
        }

        [Fact]
        public void TemporaryCopyAndEncryptedText()
        {
            FileNetworkItem page = FileNetworkItem.Save(Encoding.UTF8.GetBytes("<x/javascript src=\"http://h\">"), "html", NewSection(), false, false);
            // The temporary copy of an html file is expected with the slash removed and src
            // rewritten, as shown.
            Assert.Equal("<xjavascript tmp=\"http://h\">", File.ReadAllText(page.SaveTemporary()));

            // The encrypted text comes out as URL-encoded base64 without plus or slash. It reads
            // back by URL-decoding, base64-decoding and reading with the second flag set.
            string s = FileNetworkItem.EncryptMedicaid("AB12345C");
            Assert.DoesNotContain("+", s);
            Assert.DoesNotContain("/", s);
            var read = new FileNetworkItem();
            Assert.True(read.ReadPlainFile(Convert.FromBase64String(WebUtility.UrlDecode(s)), false, true, null));
            Assert.Equal("AB12345C", Encoding.UTF8.GetString(read.Data));
        }
    }
}
