/*
 * Label whose text can only be written, never read back.
 */
using System;

namespace Yandex.Money.WP.View.Controls.Interfaces
{
    interface IShopLabel
    {
        String Text { set; }
    }
}
