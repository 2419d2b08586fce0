/*
 * Base for tables backed by a file. The constructor stores the name, watches the file's directory
 * for writes to that file and loads it. Each change event then calls the subclass LoadFile again
 * on a thread-pool thread, possibly while readers still use the old data.
 */
using System.IO;

namespace GameReaderCommon
{
    public abstract class LookupBase
    {
        public string Filename { get; }
        public LookupBase(string filename)
        {
            Filename = filename;
            CreateFileWatcher(Filename);
            // Runs before the subclass constructor body, so LoadFile may rely only on field
            // initializers.
            LoadFile(filename);
        }

        protected abstract void LoadFile(string fileName);
        void CreateFileWatcher(string path)
        {
            FileSystemWatcher fileSystemWatcher = new FileSystemWatcher()
            {
                Path = new FileInfo(Filename).DirectoryName,
                NotifyFilter = NotifyFilters.LastWrite
                             | NotifyFilters.FileName
                             | NotifyFilters.DirectoryName,
                Filter = new FileInfo(Filename).Name
            };

            fileSystemWatcher.Changed += OnChanged;
            fileSystemWatcher.EnableRaisingEvents = true;
        }
        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                LoadFile(Filename);
            }
            catch (IOException)
            {
                // The file is still held open by the writer; a later change event reloads it.
            }
        }
    }
}
