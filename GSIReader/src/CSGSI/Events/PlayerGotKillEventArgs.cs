// Stands in for the CSGSI library (not served): the arguments of its PlayerGotKillHandler, which nothing raises here.
using System;

namespace CSGSI.Events
{
    public class PlayerGotKillEventArgs : EventArgs
    {
    }
}
