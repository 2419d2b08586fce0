namespace SimHub.Plugins
{
    /// <summary>
    /// An input mapping fires only for its kind of press.
    /// </summary>
    public class InputMapping : Mapping
    {
        PressType pressType;

        public PressType PressType { get => pressType; set { pressType = value; OnPropertyChanged(nameof(PressType)); } }
    }
}
