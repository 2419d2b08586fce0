// Stands in for the CSGSI library (not served): the arguments of its PlayerFlashedHandler, which nothing raises here.
using System;

namespace CSGSI.Events
{
    public class PlayerFlashedEventArgs : EventArgs
    {
    }
}
