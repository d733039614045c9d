// Stand-in for the maker's BasicUtils library, which is not available: only the members this
// project calls, written from what its callers expect.
using System.IO;
using System.Linq;

namespace BasicUtils
{
    public static class FileSystemUtils
    {
        private static readonly char[] _nedozvoljeni = "<>:\"/\\|?*".ToCharArray();

        /// <summary>
        /// The name with every character that a Windows file name may not hold replaced by "_".
        /// </summary>
        public static string cleanupFileName(string fileName)
        {
            return new string(fileName.Select(c => c < ' ' || _nedozvoljeni.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// True when the folder exists.
        /// </summary>
        public static bool checkDirectory(string path)
        {
            return Directory.Exists(path);
        }
    }
}
