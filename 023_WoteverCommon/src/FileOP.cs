using System.IO;

namespace WoteverCommon
{
    public static class FileOP
    {
        public static bool Exists(string path)
        {
            return File.Exists(path);
        }
    }
}
