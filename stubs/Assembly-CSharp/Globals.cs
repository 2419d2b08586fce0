// Stand-in for the racing game's own API (its Assembly-CSharp), the race, car list, pause and provider
// singletons the telemetry mod calls: plain state that whoever plays the game fills in.
using System.Collections.Generic;
using PhysType;

public class TrackInfo
{
    public string fullName, trackName, location;
    public float trackLength;
}

public interface IEventInfo
{
    TrackInfo track { get; }
}

public class RaceEventInfo : IEventInfo
{
    public TrackInfo track { get; set; }
}

public class MGIOptionsHub
{
    public static MGIOptionsHub Global;
    public IEventInfo EventInfo;
    public static MGIOptionsHub GetGlobal() => Global;
    public IEventInfo GetEventInfo() => EventInfo;
}

/// <summary>
/// The race in progress; FocusCar is the car shown in the viewports, null while none is.
/// </summary>
public class MGIGameMaster
{
    public static MGIGameMaster Global;
    public int? FocusCar;
    public LCarStats FocusCarStats;
    public static MGIGameMaster GetGlobal() => Global;
    public static MGIGameMaster TryGlobal() => Global;
    public bool IsFocusCar(int viewport) => FocusCar != null;
    public int GetFocusCar(int viewport) => FocusCar.Value;
    public LCarStats GetFocusCarStats(int viewport) => FocusCarStats;
}

public class CarListEntry
{
    public string driver_name;
}

public class CarList
{
    public static CarList Global;
    public List<CarListEntry> Cars = new List<CarListEntry>();
    public static CarList GetGlobal() => Global;
    public int GetRacingCarCount() => Cars.Count;
    public CarListEntry this[int car] => Cars[car];
}

public class MGIPauseController
{
    public static MGIPauseController Global;
    public bool Paused;
    public static MGIPauseController GetGlobal() => Global;
    public bool IsPaused() => Paused;
}

public class Chassis
{
    public float fuel_capacity;
}

public class PhysXProvider
{
    public List<LCarPacket> Cars = new List<LCarPacket>();
    public LCarPacket GetCarPacket(int car) => Cars[car];
}

public class MGIProviderManager
{
    public static MGIProviderManager Global;
    public Chassis DefaultChassis = new Chassis();
    public PhysXProvider PhysXProvider = new PhysXProvider();
    public static MGIProviderManager GetGlobal() => Global;
    public Chassis GetDefaultChassis() => DefaultChassis;
    public PhysXProvider GetPhysXProvider() => PhysXProvider;
}
