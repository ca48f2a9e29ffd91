// Stands in for the phone's Microsoft.Phone.Controls.SupportedPageOrientation.
using System;

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation
    {
        Portrait = 1,
        Landscape = 2,
        PortraitOrLandscape = 3
    }
}
