/*
 * Signature for handlers told that the bomb exploded; they receive no data.
 */
namespace CSGSI.Events
{
    public delegate void BombExplodedHandler();
}
