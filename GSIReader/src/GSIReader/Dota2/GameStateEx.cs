/*
 * One Dota 2 sample grouping the parsed auth, provider, map, player, hero, abilities and items
 * nodes, all publicly settable.
 */
using Dota2GSI.Nodes;

namespace GSIReader.Dota2
{
    public class GameStateEx
    {
        public Auth Auth { get; set; }

        public Provider Provider { get; set; }

        public Map Map { get; set; }

        public Player Player { get; set; }

        public Hero Hero { get; set; }

        public Abilities Abilities { get; set; }

        public Items Items { get; set; }
    }
}
