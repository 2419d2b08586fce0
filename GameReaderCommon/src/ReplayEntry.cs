/*
 * Describes one replay; path, date text, record date and metadata file name have internal setters,
 * and the rest are public.
 */
using System;

namespace GameReaderCommon
{
    public class ReplayEntry
    {
        public string FileName { get; set; }
        public string Description { get; set; }
        public string Path { get; internal set; }
        public string Date { get; internal set; }
        public ReplayMetadata Metadata { get; set; }
        public DateTime RecordDate { get; internal set; }
        public string MetadataFileName { get; internal set; }
    }
}
