/*
 * Byte-sized surface codes, where 0 means no surface.
 */
namespace KartKraft
{
    public enum Surface : byte
    {
        None = 0,
        Asphalt = 1,
        Grass = 2,
        Gravel = 3,
        Kerb = 4,
        Sand = 5,
        Tyre = 6
    }
}
