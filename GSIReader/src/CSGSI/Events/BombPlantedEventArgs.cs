// Stands in for the CSGSI library (not served): the arguments of its BombPlantedHandler, which nothing raises here.
using System;

namespace CSGSI.Events
{
    public class BombPlantedEventArgs : EventArgs
    {
    }
}
