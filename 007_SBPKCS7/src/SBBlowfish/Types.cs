/*
 * Two static holder classes, each with one shared byte[] Value field that stays null until
 * assigned.
 */
using global::System.Runtime.InteropServices;

namespace SBBlowfish
{
    internal static class TSBBlowfishKey
    {
        public static byte[] Value;
    }

    internal static class TSBBlowfishBuffer
    {
        public static byte[] Value;
    }
}
