/*
 * Delegate types for the IGameManager events. Most pass the raising manager as the last argument.
 * DataSampleChangedDelegate passes it first, with the raw sample as an untyped object, and
 * SessionRestartDelegate passes only the manager.
 */
namespace GameReaderCommon
{
    public delegate void CarChangedDelegate(string newCar, IGameManager manager);

    public delegate void DataSampleChangedDelegate(IGameManager manager, object rawData);

    public delegate void DataUpdatedDelegate(GameData data, IGameManager manager);

    public delegate void GameRunningChangedDelegate(bool running, IGameManager manager);

    public delegate void LowFuelLapsAlertDelegate(double remainingLaps, IGameManager manager);

    public delegate void NewLapDelegate(int completedLapNumber, bool testLap, IGameManager manager);

    public delegate void SessionRestartDelegate(IGameManager manager);

    public delegate void TrackChangedDelegate(string newTrack, IGameManager manager);
}
