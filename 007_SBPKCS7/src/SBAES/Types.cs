/*
 * Static holder classes, each with one public static Value field: byte arrays in the buffer and
 * key classes, uint arrays in the expanded-key classes, and a short in asn1TagType. The fields are
 * shared process-wide and stay null or zero until assigned.
 */
using global::System.Runtime.InteropServices;

namespace SBAES
{
    internal static class TAESBuffer
    {
        public static byte[] Value;
    }

    internal static class TAESKey128
    {
        public static byte[] Value;
    }

    internal static class TAESExpandedKey128
    {
        public static uint[] Value;
    }

    internal static class TAESKey192
    {
        public static byte[] Value;
    }

    internal static class TAESExpandedKey192
    {
        public static uint[] Value;
    }

    internal static class TAESKey256
    {
        public static byte[] Value;
    }

    internal static class TAESExpandedKey256
    {
        public static uint[] Value;
    }
}

namespace SBASN1
{
    internal static class asn1TagType
    {
        public static short Value;
    }
}
