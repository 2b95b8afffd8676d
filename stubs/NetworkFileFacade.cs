// Replacement for the cloud file service: keeps each file's bytes as folder/section/uid, where
// the folder is the setting COMMON_CLOUD_FOLDER (default "cloudfiles" in the temporary folder).
using System;
using System.IO;

namespace KDC.Persistence.Facade.Cloud.Common
{
    public static class NetworkFileFacade
    {
        private static string PathOf(string section, string uid)
        {
            string folder = Environment.GetEnvironmentVariable("COMMON_CLOUD_FOLDER");
            if (string.IsNullOrEmpty(folder)) folder = Path.Combine(Path.GetTempPath(), "cloudfiles");
            return Path.Combine(folder, section, uid);
        }

        public static void SaveCloudNetworkFile(string section, string uid, byte[] data)
        {
            string path = PathOf(section, uid);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }

        /// <summary>
        /// The stored bytes, or null when there is no such file.
        /// </summary>
        public static byte[] GetCloudNetworkFile(string section, string uid)
        {
            string path = PathOf(section, uid);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>
        /// A plain file is stored as it is, so it reads the same way.
        /// </summary>
        public static byte[] GetCloudPlainFile(string section, string uid)
        {
            return GetCloudNetworkFile(section, uid);
        }

        public static void DeleteCloudNetworkFile(string section, string uid)
        {
            File.Delete(PathOf(section, uid));
        }
    }
}
