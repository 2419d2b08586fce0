/*
 * Mission state of the current run: the stop list, the current, next and last-reached stops with
 * their indices, passenger counts and the check-in flag. Stop is a struct, so these stop
 * properties hold copies and are never null.
 */
namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    /// <summary>
    /// Gets lot of runtime data of the current bus mission
    /// </summary>
    public class Mission
    {
        public string MissionClassName { get; set; }
        public Stop CurrentStop { get; set; }
        public long CurrentStopIndex { get; set; }
        public Stop NextStop { get; set; }
        public long NextStopIndex { get; set; }
        public Stop LastStopReached { get; set; }
        public long LastStopReachedIndex { get; set; }
        public bool StartStopReached { get; set; }
        public bool DestinationStopReached { get; set; }
        public Stop[] Stops { get; set; }
        public long PassengersAtCurrentStopCount { get; set; }
        public long CurrentCheckedPassengers { get; set; }
        public bool IsInCheckInMode { get; set; }
    }
}
