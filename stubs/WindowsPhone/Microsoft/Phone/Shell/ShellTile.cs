// Stand-in for the phone's Microsoft.Phone.Shell.ShellTile: the app's one tile on the start screen; Update keeps the data it shows.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public class ShellTile
    {
        private static readonly List<ShellTile> _activeTiles = new List<ShellTile> { new ShellTile() };

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { return _activeTiles; }
        }

        /// <summary>The data of the last Update, or null.</summary>
        public StandardTileData Data { get; private set; }

        public void Update(StandardTileData data)
        {
            Data = data;
        }
    }
}
