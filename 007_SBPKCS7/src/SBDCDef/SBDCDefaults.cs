/*
 * Supplies a process-wide default request factory, created on the first call. Its
 * CreatePKCS1SignRequest packs a single raw-sign operation request into a new asynchronous state
 * tagged with type standard and subtype pkcs1sig.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SBUtils;
using SBDC;

namespace SBDCDef
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public sealed class __Global
	{
private __Global() { }
	internal static TElDCDefaultRequestFactory G_DefaultDCRequestFactory=null;

	public static SBDCDef.TElDCDefaultRequestFactory DefaultDCRequestFactory()
{
  if (G_DefaultDCRequestFactory == null) G_DefaultDCRequestFactory = new TElDCDefaultRequestFactory(); return G_DefaultDCRequestFactory;
}


	}

	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElDCDefaultRequestFactory : TSBDisposableBase
	{

public SBDC.TElDCAsyncState CreatePKCS1SignRequest(string OpName,byte[] Source,int HashAlgorithm,bool IncludeKeysInResponse)
{
  SBDC.TElDCOperationRequestMessage V;
  SBDC.TElDCAsyncState Result = new SBDC.TElDCAsyncState();
  Result.StateType = "standard";
  Result.StateSubtypes.Add("pkcs1sig");
  
  V = new SBDC.TElDCOperationRequestMessage();
  // An empty OpName falls back to MainOperation, so the request message is never left unnamed.
  if ((SBUtils.__Global.Length(OpName) > 0))  {
    V.Name = OpName;
  }
  else
  {
    V.Name = "MainOperation";
  }
  
  V.Operation = SBDC.TSBDCOperation.dcRawSign;
  V.Source = Source;
  // The numeric hash algorithm is stored as the OID that GetOIDByHashAlgorithm returns for it.
  V.HashAlgorithm = SBUtils.__Global.GetOIDByHashAlgorithm(HashAlgorithm);
  V.IncludeKeysInResponse = IncludeKeysInResponse;
  Result.Messages.Add(V,false);
  return Result;
}


	}
}
