using System;
#if !CLR40
#endif
using System.Runtime.InteropServices;
using SBUtils; using System.Collections.Generic;
using SBCustomCertStorage;
using SBConstants;
using System.Security.Cryptography;
using SBCRL;
#if !DOTNET11 && !SILVERLIGHT
#endif


namespace SBCRL
{
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class TElRevocationItem : TSBDisposableBase
  {
    internal byte[] FSerialNumber;
    internal DateTime FRevocationDate;
    internal TElCRLEntryExtensions FExtensions;

    protected override void Dispose(bool Disposing)
    {
      if (!disposed_)
      {
        try
        {
          if (Disposing)
          {
            object tempObject = FExtensions; SBUtils.__Global.FreeAndNil(ref tempObject); FExtensions = tempObject as TElCRLEntryExtensions;
          }
        }
        finally
        {
          base.Dispose(Disposing);
        }
      }
    }
    
    
    public TElRevocationItem()
    {
      FExtensions = new TElCRLEntryExtensions();
    }
    
    public byte[] SerialNumber 
    {
      get
      {
        return FSerialNumber;
      }
      set
      {
        FSerialNumber = value;
      }
    }
    
    public DateTime RevocationDate
    {
      get
      {
        return FRevocationDate;
      }
      set
      {
        FRevocationDate = value;
      }
    }
    
    public TElCRLEntryExtensions Extensions
    {
      get
      {
        return FExtensions;
      }
    }
  }
}
