using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace SimHub.Plugins
{
    /// <summary>
    /// Game codes a mapping is limited to; an empty list allows every game.
    /// </summary>
    public class SupportedGameList : ObservableCollection<string>
    {
        public bool Allows(string gameCode) => Count == 0 || this.Any(i => string.Equals(i, gameCode, StringComparison.OrdinalIgnoreCase));
    }
}
