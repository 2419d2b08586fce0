/*
 * Holds the observable playback state of one replay: position, record count, selected range,
 * pause, speed, preview image, metadata and bookmarks. It also saves bookmarks and metadata to
 * files beside the replay. Setters raise PropertyChanged only on a real change. Setting FileName
 * loads the bookmark list from the file name plus .bm and subscribes to both the list and each
 * bookmark, so any add, remove or edit rewrites that file. Edits to a metadata object that raises
 * PropertyChanged rewrite the file name plus .metadata.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using WoteverCommon;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Media.Imaging;

namespace GameReaderCommon.Replays
{
    public class ReplayStatus : INotifyPropertyChanged
    {
        private int _position;
        private int _totalrecords;
        private string _filename;
        /// <summary>
        /// Until FileName is set, this initial collection has no handlers, so bookmarks added to it
        /// are not saved.
        /// </summary>
        private ObservableCollection<BookMark> _bookmarks = new ObservableCollection<BookMark>();
        private BitmapImage _previewImage;
        private int _rangeMin;
        private int _rangeMax;
        private bool _isPaused;
        private ReplayMetadata _metadata;
        /// <summary>
        /// Starts at 1, while the other numeric fields start at 0.
        /// </summary>
        private int _replaySpeedMultiplier = 1;

        public int Position
        {
            get => _position;
            set
            {
                if (_position != value)
                {
                    _position = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Position)));
                }
            }
        }
        public int TotalRecords
        {
            get => _totalrecords;
            set
            {
                if (_totalrecords != value)
                {
                    _totalrecords = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalRecords)));
                }
            }
        }

        public string FileName
        {
            get => _filename;
            set
            {
                if (string.Equals(_filename, value, StringComparison.Ordinal))
                    return;

                // Assigned before OnFileNameChanged because the bookmark file path is built from
                // FileName.
                _filename = value;
                this.OnFileNameChanged();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FileName)));
            }
        }

        public void OnFileNameChanged()
        {
            // Example: FileName lap.replay reads lap.replay.bm. When the load yields null, an
            // empty collection is used instead.
            this.Bookmarks = (this.FileName + ".bm").FromJsonFileOrDefault<ObservableCollection<BookMark>>() ?? new System.Collections.ObjectModel.ObservableCollection<BookMark>();
            this.Bookmarks.CollectionChanged += Bookmarks_CollectionChanged;
            BindBookMarks();
        }

        private void Bookmarks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebinding first means newly added bookmarks are subscribed before the list is saved,
            // so their later edits are saved too.
            BindBookMarks();
            SaveBookmarks();
        }

        private void BindBookMarks()
        {
            // This runs on every collection change, so removing the handler before adding it keeps
            // each bookmark subscribed only once.
            foreach (var b in this.Bookmarks)
            {
                (b as INotifyPropertyChanged).PropertyChanged -= Bookmark_PropertyChanged;
                (b as INotifyPropertyChanged).PropertyChanged += Bookmark_PropertyChanged; ;
            }
        }

        public void SaveBookmarks()
        {
            // An empty list deletes the .bm file instead of writing an empty one, and any error
            // while deleting is ignored.
            if (Bookmarks.Count == 0)
            {
                try
                {
                    if (File.Exists(this.FileName + ".bm"))
                    {
                        File.Delete(this.FileName + ".bm");
                    }
                }
                catch
                {

                }
                return;
            }
            // Writes the whole list each time, so a single bookmark edit rewrites the entire file.
            this.Bookmarks.ToJsonFile(FileName + ".bm");
        }

        private void Bookmark_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveBookmarks();
        }

        public BitmapImage PreviewImage
        {
            get => _previewImage;
            set
            {
                if (Equals(_previewImage, value))
                    return;

                _previewImage = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PreviewImage)));
            }
        }

        public int RangeMin
        {
            get { return _rangeMin; }
            set
            {
                if (_rangeMin != value)
                {
                    _rangeMin = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(RangeMin)));
                }
            }
        }

        public int RangeMax
        {
            get { return _rangeMax; }
            set
            {
                if (_rangeMax != value)
                {
                    _rangeMax = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(RangeMax)));
                }
            }
        }

        public bool IsPaused
        {
            get { return _isPaused; }
            set
            {
                if (_isPaused != value)
                {
                    _isPaused = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsPaused)));
                }
            }
        }

        public int ReplaySpeedMultiplier
        {
            get { return _replaySpeedMultiplier; }
            set
            {
                if (_replaySpeedMultiplier != value)
                {
                    _replaySpeedMultiplier = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReplaySpeedMultiplier)));
                }
            }
        }

        public ObservableCollection<BookMark> Bookmarks
        {
            get => _bookmarks;
            private set
            {
                // ObservableCollection does not override Equals, so this is a reference check, and
                // a new list always raises PropertyChanged.
                if (Equals(_bookmarks, value))
                    return;

                _bookmarks = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Bookmarks)));
            }
        }

        public ReplayMetadata Metadata
        {
            get { return _metadata; }
            set
            {
                if (Equals(_metadata, value))
                    return;

                // Assigned before OnMetadataChanged so the subscription goes to the new object.
                // Assignment alone does not write the .metadata file; only later property changes
                // on the object do.
                _metadata = value; this.OnMetadataChanged();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Metadata)));
            }
        }

        public void OnMetadataChanged()
        {
            // From here, metadata that does not implement INotifyPropertyChanged is never saved.
            if (this.Metadata is INotifyPropertyChanged metadata)
                metadata.PropertyChanged += Metadata_PropertyChanged;
        }

        private void Metadata_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Example: FileName lap.replay writes lap.replay.metadata, whichever property changed.
            this.Metadata.ToJsonFile(this.FileName + ".metadata");
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, eventArgs);
        }
    }

    /// <summary>
    /// One saved range of records with a description. ReplayStatus saves its bookmark list whenever
    /// any of these properties changes.
    /// </summary>
    public class BookMark : INotifyPropertyChanged
    {
        private int _rangeMin;
        private int _rangeMax;
        /// <summary>
        /// Default text for bookmarks created without a description.
        /// </summary>
        private string _description = "No description";

        public int RangeMin
        {
            get => _rangeMin;
            set
            {
                if (_rangeMin == value)
                    return;

                _rangeMin = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RangeMin)));
            }
        }

        public int RangeMax
        {
            get => _rangeMax;
            set
            {
                if (_rangeMax == value)
                    return;

                _rangeMax = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RangeMax)));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                    return;

                _description = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, eventArgs);
        }
    }

}
