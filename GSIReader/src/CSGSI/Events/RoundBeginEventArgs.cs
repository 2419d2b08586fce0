// Stands in for the CSGSI library (not served): the arguments of its RoundBeginHandler, which nothing raises here.
using System;

namespace CSGSI.Events
{
    public class RoundBeginEventArgs : EventArgs
    {
    }
}
