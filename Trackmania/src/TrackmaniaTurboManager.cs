/*
 * Variant manager that reuses TrackmaniaManager behavior without changes.
 */
using GameReaderCommon;
using Trackmania.MMF;
using WoteverCommon.Extensions;

namespace Trackmania
{
    public class TrackmaniaTurboManager : TrackmaniaManager
    {
        public TrackmaniaTurboManager()
        { }
    }
}
