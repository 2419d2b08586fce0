using System.IO;
using System.Linq;

namespace WoteverCommon
{
    public static class FileOP
    {
        public static bool Exists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// The name with each character a file name cannot hold replaced by '_'.
        /// </summary>
        public static string CleanFileName(string name)
        {
            return new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
        }
    }
}
