using System.IO;

namespace ICarsReader.Properties
{
    /// <summary>
    /// The assembly's resources: IRacingSessionData is a blank session document (JSON) that lists
    /// the session sections for the property lists.
    /// </summary>
    internal static class Resources
    {
        internal static string IRacingSessionData
        {
            get
            {
                using (var reader = new StreamReader(typeof(Resources).Assembly.GetManifestResourceStream("ICarsReader.Properties.IRacingSessionData.json")))
                    return reader.ReadToEnd();
            }
        }
    }
}
