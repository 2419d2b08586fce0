/*
 * Builds a flat track map for iRacing by dead reckoning: each sample moves the previous point
 * forward by the distance travelled along the previous point's heading. Samples are grouped by
 * lap. When the lap number changes, a finished lap can become the reference lap if it runs from
 * near the start line to near the end and never enters the pit lane. The reference is saved as
 * JSON for each track and configuration, and reloaded when that track is seen again. Map lookups
 * turn a lap fraction into the stored point at or before it, using the reference lap if there is
 * one and the lap in progress otherwise.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using WoteverCommon;

namespace ICarsReader
{
    public class PositionItemEx : PositionItem
    {
        public double LapPercent { get; set; }
        public  double YawNorth { get; set; }
        public  double Distance { get; set; }
    }
    public class IracingDataRecord : DataRecordBase
    {
        public Guid Id;
        public bool Valid;
    }

    public class CoordinatesCreator : MapResolver
    {

        public string Trackcode { get; set; } 

        public IracingDataRecord ReferenceData { get; set; }
        /// <summary>
        /// When set, the next qualifying valid lap replaces an existing reference, and the flag
        /// resets after that one replacement.
        /// </summary>
        public bool DiscardCurrentLap = false;
        /// <summary>
        /// Lap being recorded; Valid turns false once any sample arrives in the pit lane.
        /// </summary>
        private IracingDataRecord Data { get; set; } = new IracingDataRecord { Valid = true };
        public delegate void ReferenceLapUpdatedDelegate(IracingDataRecord record);
        public event ReferenceLapUpdatedDelegate ReferenceLapUpdated;

        /// <summary>
        /// The value -1 makes the first AddPoint after construction or Clear start a fresh record.
        /// </summary>
        private  int prevlap = -1;

        public  void AddPoint(string trackName, string TrackConfig, double LapPercent, double YawNorth, double Distance, int Sector, int CurrentLap, bool InPitLane)
        {
            // A change of track name or config clears all state and tries to load the stored
            // reference for the new code.
            var code = trackName + "_" + TrackConfig;
            if ( code != Trackcode)
            {
                Clear();
                Trackcode = code;
                 var filename = GetFileName(code);
                if (File.Exists(filename)) {
                    ReferenceData = filename.FromJsonFile<IracingDataRecord>(new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
                    ReferenceLapUpdated?.Invoke(ReferenceData);
                    }
            }

            // A lap change first tries to promote the finished lap, then starts a new valid
            // record.
            if (CurrentLap != prevlap)
            {
                UpdateReferenceLap();

                Data = new IracingDataRecord { Valid = true };
                prevlap = CurrentLap;
            }

            // Only samples further along than the last point are kept, so repeated or backwards
            // distances add nothing.
            if (Data.CarCoordinates.Count == 0 || Distance - (Data.CarCoordinates.Last()  as PositionItemEx).Distance  > 0 )
            {
                var p = new PositionItemEx { Distance = Distance, LapPercent = LapPercent, YawNorth = YawNorth, CurrentSector = Sector };
                p.Value = new double[3];

                if (Data.CarCoordinates.Count > 0)
                {
                    var last = Data.CarCoordinates.Last() as PositionItemEx;
                    var diff = p.Distance - last.Distance;
                    
                    // Example: last point at (10, 0, 5) with YawNorth 0 and Distance grown by 3
                    // gives (13, 0, 5); the first point of a lap sits at the origin.
                    p.Value[0] = (last.Value[0] + Math.Cos(last.YawNorth) * diff);
                    p.Value[2] = (last.Value[2] + Math.Sin(last.YawNorth) * diff);
                }
                Data.CarCoordinates.Add(p);
            }

            if (InPitLane)
            {
                Data.Valid = false;
            }
        }

        private static string GetFileName(string trackcode)
        {
            return @"PluginsData\IRacing\MapLaps\" + FileOP.CleanFileName(trackcode) + ".json";
        }

        private void UpdateReferenceLap()
        {
            // Needs more than two points, the first below 0.1 of the lap and the last above 0.9,
            // so partial laps are ignored.
            if (Data.CarCoordinates.Count() > 2 && (Data.CarCoordinates.First() as PositionItemEx).LapPercent < 0.1 && (Data.CarCoordinates.Last() as PositionItemEx).LapPercent > 0.9)
            {
                // Valid is required in both cases; an existing reference is replaced only when
                // DiscardCurrentLap is set.
                if (Data.Valid && ReferenceData == null || (DiscardCurrentLap && Data.Valid))
                {
                    ReferenceData = Data;
                    ReferenceData.ToJsonFile(GetFileName(Trackcode), new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
                    ReferenceLapUpdated?.Invoke(ReferenceData);
                    DiscardCurrentLap = false;
                }
            }
        }

        public  void Clear()
        {
            prevlap = -1;
            if (Data.CarCoordinates.Count > 0)
            {
                Data = new IracingDataRecord();
            }
            ReferenceData = null;
            // Listeners receive null so they drop the old reference.
            ReferenceLapUpdated?.Invoke(ReferenceData);
            Trackcode = null;
        }
        public double[] GetCoordinates(double LapPercent)
        {
            var mapdata = ReferenceData ?? Data;
            if (mapdata != null && mapdata.CarCoordinates.Count > 0)
            {
                // Picks the last point whose lap fraction is at or below the request, e.g. with
                // points at 0.10, 0.20 and 0.30, a request for 0.25 returns the 0.20 point; a
                // request below the first point falls through to the zero vector.
                var coords = mapdata.CarCoordinates.LastOrDefault(i => (i as PositionItemEx).LapPercent <= LapPercent);
                if (coords != null)
                {
                    // Height is always 0.
                    return new double[] { coords.Value[0], 0, coords.Value[2] };
                }
            }

            return new double[3];
        }

        public override double[] ToAbsoluteCoordinates(double[] source)
        {
            // source[0] is read as the lap fraction.
            return GetCoordinates(source[0]);
        }

        public override DataRecordBase GetReferenceMapRecord()
        {
            return ReferenceData;
        }
    }
}
