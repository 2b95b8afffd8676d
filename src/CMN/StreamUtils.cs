using System.IO;
using System.Text;

namespace CMN
{
    /// <summary>
    /// Writes each value with its length in front (-1 for null), so that the Get methods read
    /// back in turn what the Put methods wrote.
    /// </summary>
    public static class StreamUtils
    {
        public static void PutString(string s, Stream stream)
        {
            PutBytes(stream, s == null ? null : Encoding.UTF8.GetBytes(s));
        }

        public static void PutBytes(Stream stream, byte[] bytes)
        {
            // Not disposed: that would close the stream.
            var w = new BinaryWriter(stream);
            w.Write(bytes == null ? -1 : bytes.Length);
            if (bytes != null) w.Write(bytes);
            w.Flush();
        }

        public static string GetString(Stream stream)
        {
            byte[] b = GetBytes(stream);
            return b == null ? null : Encoding.UTF8.GetString(b);
        }

        public static byte[] GetBytes(Stream stream)
        {
            var r = new BinaryReader(stream);
            int n = r.ReadInt32();
            if (n < 0) return null;
            byte[] b = r.ReadBytes(n);
            if (b.Length != n) throw new EndOfStreamException();
            return b;
        }
    }
}
