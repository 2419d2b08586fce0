// Stand-in for the InSimDotNet library (not served): where the game's InSim port listens.
namespace InSimDotNet
{
    public class InSimSettings
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string Admin { get; set; }
    }
}
