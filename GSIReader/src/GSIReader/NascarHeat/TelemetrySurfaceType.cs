/*
 * Surface codes grouped in numeric bands: base terrain 0–7, penalty terrain 10–16, off-track
 * terrain 20–25, materials 100–111 and special pit or cheat zones 1000–1006. Gaps between the
 * bands have no member.
 */
namespace GSIReader.NascarHeat
{
    public enum TelemetrySurfaceType
    {
        /// <summary>
        /// Base terrain band, values 0 to 7.
        /// </summary>
        TERRAIN_ASPHALT = 0,
        TERRAIN_GRAVEL = 1,
        TERRAIN_DIRT = 2,
        TERRAIN_MUD = 3,
        TERRAIN_SNOW = 4,
        TERRAIN_TRACK_ASPHALT = 5,
        TERRAIN_TRACK_DIRT = 6,
        TERRAIN_APRON = 7,
        /// <summary>
        /// Penalty band, 10 to 16, holding penalty variants of the terrain names below.
        /// </summary>
        TERRAIN_PENALTY_GRASS = 10,
        TERRAIN_PENALTY_TALLGRASS = 11,
        TERRAIN_PENALTY_ROCK = 12,
        TERRAIN_PENALTY_SAND = 13,
        TERRAIN_PENALTY_WATER = 14,
        TERRAIN_PENALTY_OFFROADMUD = 15,
        TERRAIN_PENALTY_BERM = 16,
        /// <summary>
        /// Off-track band running from 20 to 0x19, which is 25.
        /// </summary>
        TERRAIN_GRASS = 20,
        TERRAIN_TALLGRASS = 0x15,
        TERRAIN_ROCK = 0x16,
        TERRAIN_SAND = 0x17,
        TERRAIN_SHALLOW_WATER = 0x18,
        TERRAIN_OFFROADMUD = 0x19,
        /// <summary>
        /// Material band from 100 to 0x6f, which is 111.
        /// </summary>
        ST_DEFAULT = 100,
        ST_CONCRETE = 0x65,
        ST_FLESH = 0x66,
        ST_FUR = 0x67,
        ST_GLASS = 0x68,
        ST_METAL = 0x69,
        ST_PLASTIC = 0x6a,
        ST_RUBBER = 0x6b,
        ST_WOOD = 0x6c,
        ST_CAR = 0x6d,
        ST_WALL = 0x6e,
        ST_INVALID = 0x6f,
        /// <summary>
        /// Special zones from 0x3e8 to 0x3ee, which is 1000 to 1006.
        /// </summary>
        ST_SPECIAL_PIT_ENTRY = 0x3e8,
        ST_SPECIAL_CHEATER = 0x3e9,
        ST_SPECIAL_PIT_EXIT_INVALID = 0x3ea,
        ST_SPECIAL_PIT_ENTRY_2 = 0x3eb,
        ST_SPECIAL_PIT_ENTRY_WARN = 0x3ec,
        ST_SPECIAL_PIT_ENTRY_WARN_2 = 0x3ed,
        ST_SPECIAL_PIT_EXIT = 0x3ee
    }
}
