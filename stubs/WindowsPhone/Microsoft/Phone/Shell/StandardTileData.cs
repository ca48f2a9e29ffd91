// Stand-in for the phone's Microsoft.Phone.Shell.StandardTileData: what a tile shows.
using System;

namespace Microsoft.Phone.Shell
{
    public class StandardTileData
    {
        public Uri BackBackgroundImage { get; set; }

        public string BackTitle { get; set; }

        public string BackContent { get; set; }
    }
}
