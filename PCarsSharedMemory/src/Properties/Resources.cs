using System.IO;

namespace PCarsSharedMemory.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// A blank PCarsAPIStruct as JSON, its arrays at full size.
        /// </summary>
        internal static string PCarsSharedMemorySample
        {
            get
            {
                using (var reader = new StreamReader(typeof(Resources).Assembly.GetManifestResourceStream("PCarsSharedMemory.Properties.PCarsSharedMemorySample.json")))
                    return reader.ReadToEnd();
            }
        }
    }
}
