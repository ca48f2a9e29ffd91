/*
 * Three static holder classes, each with one shared Value array that stays null until assigned.
 */
using global::System.Runtime.InteropServices;

namespace SBCAST128
{
    internal static class TCAST128Key
    {
        public static byte[] Value;
    }

    internal static class TCAST128ExpandedKey
    {
        public static uint[] Value;
    }

    internal static class TCAST128Buffer
    {
        public static byte[] Value;
    }
}
