/*
 * Holds static GB 18030 range arrays for this namespace; Initialize forces the type's static field
 * initializers to run before any of them is read.
 */
using System.Runtime.CompilerServices;

namespace SBChSCJK
{
  public class __Global
  {
    internal static ushort[] GB_18030_Raw_Ranges;
    internal static ushort[] GB_18030_Uni_Ranges;

    internal static readonly int[] GB_18030_Bases = new int[] {
      0x81, 0x30, 0x81, 0x30};

    internal static readonly int[] GB_18030_Ranges = new int[] {
      99, 10, 126, 10};

    public static void Initialize()
    {
      RuntimeHelpers.RunClassConstructor(typeof(__Global).TypeHandle);
    }

    public __Global()
    {
    }
  }
}
