using System;
using System.Diagnostics;

namespace Yandex.Common
{
    /// <summary>
    /// Records exceptions that the code catches and goes on from.
    /// </summary>
    public static class Logger
    {
        public static void TrackException(Exception exception)
        {
            Debug.WriteLine("Tracked exception: " + exception);
        }
    }
}
