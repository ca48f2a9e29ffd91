using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBRandom;
using SBAlgorithmIdentifier;
using SBAES;

namespace SBAES
{
  /// <summary>
  ///  Represents a translation unit.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
  public class Unit : __Global
  {
  }
}
