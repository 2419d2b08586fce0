/*
 * Declares an empty class whose constructor does nothing and which holds no state.
 */
using System.Diagnostics.CodeAnalysis;

namespace SimHubWPF
{
    class CLI
    {
        public CLI()
        {
        }

    }
}
