/*
 * Tyre compound codes; the values step by two from Soft (2) to Hard (6).
 */
namespace GSIReader.MotoGP18
{
    public enum Compound
    {
        Soft = 2,
        Medium = 4,
        Hard = 6
    }
}
