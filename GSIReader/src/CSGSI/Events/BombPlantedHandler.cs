/*
 * Signature for handlers that receive the details of a bomb plant.
 */
namespace CSGSI.Events
{
    public delegate void BombPlantedHandler(BombPlantedEventArgs e);
}
