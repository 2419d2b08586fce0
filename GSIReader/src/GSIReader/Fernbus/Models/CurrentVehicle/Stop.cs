/*
 * One mission stop as a value type; a new array of it holds default entries, as in the manager's
 * ten-stop sample.
 */
using System;

namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public struct Stop
    {
        public string StopName { get; set; }
        public string GroupName { get; set; }
        public DateTimeOffset ArrivalTime { get; set; }
        public DateTimeOffset DepartureTime { get; set; }
        public long BoardingPeopleCount { get; set; }
        public long DeboardingPeopleCount { get; set; }
    }
}
