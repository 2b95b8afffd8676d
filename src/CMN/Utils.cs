/*
 * Encrypts and decrypts byte arrays with AES, and gzips and ungzips them. Each method takes a
 * whole array and returns a new one.
 */
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace CMN
{
    public static class Utils
    {
        /// <summary>
        /// AES with the 32-character text as the key and the 16-character one as the IV.
        /// </summary>
        public static byte[] Encrypt(byte[] data, string key16, string key32)
        {
            using (Aes aes = Aes.Create())
            {
                // The 32-character text becomes the key and the 16-character one the IV, as UTF-8
                // bytes. An IV other than 16 bytes, or a key not 16, 24 or 32 bytes long, makes
                // the call throw.
                return Transform(aes.CreateEncryptor(Encoding.UTF8.GetBytes(key32), Encoding.UTF8.GetBytes(key16)), data);
            }
        }

        public static byte[] Decrypt(byte[] data, string key16, string key32)
        {
            using (Aes aes = Aes.Create())
            {
                return Transform(aes.CreateDecryptor(Encoding.UTF8.GetBytes(key32), Encoding.UTF8.GetBytes(key16)), data);
            }
        }

        private static byte[] Transform(ICryptoTransform t, byte[] data)
        {
            using (t)
            {
                return t.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public static byte[] GZipCompress(byte[] data)
        {
            using (var m = new MemoryStream())
            {
                using (var z = new GZipStream(m, CompressionMode.Compress))
                {
                    z.Write(data, 0, data.Length);
                }
                // The inner using has already closed the GZipStream, which writes the last block
                // and trailer. ToArray still works on the closed MemoryStream.
                return m.ToArray();
            }
        }

        public static byte[] GZipDecompress(byte[] data)
        {
            using (var z = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var m = new MemoryStream())
            {
                z.CopyTo(m);
                return m.ToArray();
            }
        }
    }
}
