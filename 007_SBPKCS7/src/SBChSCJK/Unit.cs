/*
 * Empty class that only inherits the static members of __Global.
 */
using System.Runtime.InteropServices;

namespace SBChSCJK
{
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class Unit : __Global
  {
    public Unit()
    {
    }
  }
}
