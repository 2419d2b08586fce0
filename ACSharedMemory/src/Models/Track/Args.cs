/*
 * Each instance is created once, so raising change events reuses it instead of allocating a new
 * one each time. nameof takes each field's own name, so a listener sees exactly that string as the
 * property name.
 */
using System.ComponentModel;

namespace ACSharedMemory.Models.Track
{
    /// <summary>
    /// Shared change notifications of MapSettings, one per property.
    /// </summary>
    internal static class Args
    {
        /// <summary>
        /// PropertyName here is "WIDTH" in this upper-case form; likewise SCALE_FACTOR gives
        /// "SCALE_FACTOR" and MapImagePath gives "MapImagePath".
        /// </summary>
        public static readonly PropertyChangedEventArgs WIDTH = new PropertyChangedEventArgs(nameof(WIDTH));
        public static readonly PropertyChangedEventArgs HEIGHT = new PropertyChangedEventArgs(nameof(HEIGHT));
        public static readonly PropertyChangedEventArgs MARGIN = new PropertyChangedEventArgs(nameof(MARGIN));
        public static readonly PropertyChangedEventArgs SCALE_FACTOR = new PropertyChangedEventArgs(nameof(SCALE_FACTOR));
        public static readonly PropertyChangedEventArgs X_OFFSET = new PropertyChangedEventArgs(nameof(X_OFFSET));
        public static readonly PropertyChangedEventArgs Y_OFFSET = new PropertyChangedEventArgs(nameof(Y_OFFSET));
        public static readonly PropertyChangedEventArgs Z_OFFSET = new PropertyChangedEventArgs(nameof(Z_OFFSET));
        public static readonly PropertyChangedEventArgs DRAWING_SIZE = new PropertyChangedEventArgs(nameof(DRAWING_SIZE));
        public static readonly PropertyChangedEventArgs MapImagePath = new PropertyChangedEventArgs(nameof(MapImagePath));
    }
}
