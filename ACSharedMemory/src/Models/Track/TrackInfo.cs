namespace ACSharedMemory.Models.Track
{
    /// <summary>
    /// The track layout's ui_track.json.
    /// </summary>
    public class TrackInfo
    {
        public string name { get; set; }
    }
}
