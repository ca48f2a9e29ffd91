/*
 * Named integer scid constants; the P2PScids list holds P2PScid and ProtectedP2PScid, in that
 * order.
 */
namespace Yandex.Money.WP.ViewModel
{
    using System.Collections.Generic;

    public static class Scids
    {
        public const int P2PScid = 767;

        public const int ProtectedP2PScid = 1431;

        public const int SkypeScid = 2787;

        public static readonly List<int> P2PScids = new List<int> { P2PScid, ProtectedP2PScid };  
    }
}
