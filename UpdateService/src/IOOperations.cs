/*
 * Thin wrappers over System.IO that check for, create, read and remove files and folders, plus an
 * MD5 digest of a file's contents. The delete methods check that the target exists first, so a
 * missing file or folder is passed over silently.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ELLEDEX.Framework.Utils
{
    /// <summary>
    /// File and folder operations; deleting what is not there does nothing.
    /// </summary>
    public static class IOOperations
    {
        public static bool FolderExist(string path)
        {
            return Directory.Exists(path);
        }

        public static bool FileExists(string fileName)
        {
            return File.Exists(fileName);
        }

        public static void CreateFolder(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static void DeleteFolder(string path, bool recursive)
        {
            // With recursive false, a folder that still holds entries makes Directory.Delete throw
            // IOException.
            if (Directory.Exists(path)) Directory.Delete(path, recursive);
        }

        public static void Delete(string fileName)
        {
            if (File.Exists(fileName)) File.Delete(fileName);
        }

        public static string Read(string fileName)
        {
            return File.ReadAllText(fileName);
        }

        /// <summary>
        /// The MD5 hash of the file's bytes in lower-case hex.
        /// </summary>
        public static string CalculateMD5(string fileName)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(fileName))
            {
                StringBuilder hex = new StringBuilder();
                // Each of the 16 hash bytes becomes two lower-case hex digits, giving 32
                // characters; for example "abc" gives 900150983cd24fb0d6963f7d28e17f72.
                foreach (byte b in md5.ComputeHash(stream)) hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }
}
