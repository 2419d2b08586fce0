namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// How a binding is edited; Full offers the whole formula.
    /// </summary>
    public enum BindingMode
    {
        Full
    }
}
