/*
 * One CSGO sample handed to consumers. It holds nodes copied from the listener, the active weapon
 * and the derived bomb countdown. Setters are internal, so only this assembly fills it.
 */
using CSGSI.Nodes;

namespace GSIReader.CSGO
{
    public class GameStateEx
    {
        /// <summary>
        /// Internal only, so it is carried in the sample but not exposed publicly.
        /// </summary>
        internal PhaseCountdownsNode PhaseCountdowns;

        public AllPlayersNode AllPlayers { get; internal set; }
        public WeaponNode CurrentWeapon { get; internal set; }
        public AuthNode Auth { get; internal set; }
        public MapNode Map { get; internal set; }
        public PlayerNode Player { get; internal set; }
        public ProviderNode Provider { get; internal set; }
        public RoundNode Round { get; internal set; }
        /// <summary>
        /// -1 when no bomb is planted; otherwise the seconds left in a 40 s countdown.
        /// </summary>
        public double BombRemainingTime { get; internal set; }
    }
}
