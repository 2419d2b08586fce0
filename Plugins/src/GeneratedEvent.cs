namespace SimHub.Plugins
{
    /// <summary>
    /// One event plugins raise; Hidden ones are left out of the mapping choices.
    /// </summary>
    public class GeneratedEvent
    {
        public string Name { get; set; }
        public bool Hidden { get; set; }
    }
}
