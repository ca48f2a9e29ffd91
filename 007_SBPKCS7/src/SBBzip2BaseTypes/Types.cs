/*
 * Static holder classes with one shared Value field each. Inside SBBzip2BaseTypes, an unqualified
 * Int32, Int16, UInt32 or UInt16 names these classes, not the System structs.
 */
using global::System.Runtime.InteropServices;

namespace SBBzip2BaseTypes
{
    internal static class Int32
    {
        public static int Value;
    }

    internal static class Int16
    {
        public static short Value;
    }

    internal static class UInt32
    {
        public static uint Value;
    }

    internal static class UInt16
    {
        public static ushort Value;
    }
}

namespace SBBzip2Types
{
    internal static class TOpenedFile
    {
        public static global::System.IO.FileStream Value;
    }
}
