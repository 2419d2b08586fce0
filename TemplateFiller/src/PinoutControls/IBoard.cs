using System.Collections.Generic;

namespace TemplateFiller.PinoutControls
{
    /// <summary>
    /// A board pinout control: its pin labels by pin number and the board code used in the entries' Pins lists.
    /// </summary>
    public interface IBoard
    {
        Dictionary<string, PinLabel> PinsControls { get; }
        string Code { get; }
    }
}
