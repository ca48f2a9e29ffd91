using System;
using System.Windows;

namespace C1.Util.Licensing
{
    internal static class LicenseHelper
    {
        /// <summary>
        /// Accepts any type and instance and returns with no effect.
        /// </summary>
        internal static void License(Type type, FrameworkElement instance)
        {
            //no validation is done
            return;
        }
    }
}
