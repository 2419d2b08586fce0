// Stand-in for the racing game's own API (its Assembly-CSharp), the input members the telemetry mod
// calls: each viewport's controls hold the analog values that whoever plays the game sets.
using System.Collections.Generic;

namespace MGI.Input
{
    public enum GameAnalogControlType { THROTTLE, BRAKE, CLUTCH }

    public interface IGameControllerState
    {
        float GetAnalog(GameAnalogControlType axis);
    }

    public interface IPlayerControls
    {
        IGameControllerState GetGameControllerState();
    }

    public class PlayerControls : IPlayerControls, IGameControllerState
    {
        public Dictionary<GameAnalogControlType, float> Analog = new Dictionary<GameAnalogControlType, float>();
        public IGameControllerState GetGameControllerState() => this;
        public float GetAnalog(GameAnalogControlType axis) => Analog.TryGetValue(axis, out var value) ? value : 0;
    }
}

namespace MGI
{
    public class InputSys
    {
        public static InputSys Instance;
        public List<Input.IPlayerControls> Viewports = new List<Input.IPlayerControls>();
        public static InputSys Global() => Instance;
        public Input.IPlayerControls GetPlayerControls(int viewport) => Viewports[viewport];
    }
}
