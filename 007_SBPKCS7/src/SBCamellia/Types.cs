/*
 * Static holder classes with one shared Value array each: TCmInt64 and TCmInt128 hold uint arrays,
 * and the buffer and key classes hold bytes.
 */
using global::System.Runtime.InteropServices;

namespace SBCamellia
{
    internal static class TCmInt64
    {
        public static uint[] Value;
    }

    internal static class TCmInt128
    {
        public static uint[] Value;
    }

    internal static class TSBCamelliaBuffer
    {
        public static byte[] Value;
    }

    internal static class TSBCamelliaKey
    {
        public static byte[] Value;
    }
}
