using System;

namespace Yandex.Money.WP.Database
{
    /// <summary>
    /// Flags enum, so values are bits and may be combined with bitwise OR.
    /// </summary>
    [Flags]
    public enum AuxFlag
    {
        Initial = 1  // operation loaded in db at first application startup
    }
}
