/*
 * Wraps encrypted content and a version. It serializes itself by asking its owning message to
 * encode the encrypted-data structure. FOwner is not set in this class, so it has to be assigned
 * before SaveToBuffer is called.
 */
using SBUtils;
using System;


namespace SBPKCS7
{

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElPKCS7EncryptedData : IDisposable
	{
		internal int FVersion;
		
		internal TElPKCS7EncryptedContent FEncryptedContent;
		
		internal TElPKCS7Message FOwner;
		
		internal bool FDisposed;
		
		public TElPKCS7EncryptedData()
		{
			FEncryptedContent = new TElPKCS7EncryptedContent();
			FDisposed = false;
		}
		
		public virtual void  Dispose()
		{
			if (!FDisposed)
			{
				{
					object __temp_FreeAndNil0 = FEncryptedContent; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil0); FEncryptedContent = __temp_FreeAndNil0 as TElPKCS7EncryptedContent;
				}
				FDisposed = true;
			}
		}
		
		public bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			SBASN1Tree.TElASN1ConstrainedTag tag;
			byte[] pBuf = default;
			bool result = false;
			tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				// The owner writes the structure into tag and only its first field is saved; an
				// empty tag leaves the result false.
				FOwner.SaveEncryptedData(tag);
				if (tag.Count > 0)
				{
					// pBuf is sized to the caller's Size, so Size is the capacity on entry. Buffer
					// is written only when saving succeeds, and then receives Size bytes at
					// StartIndex.
					SBUtils.__Global.SetLength(ref pBuf, Size);
					result = tag.GetField(0).SaveToBuffer(ref pBuf, ref Size);
					if (result)
						SBUtils.__Global.Move(pBuf as Array, 0, (Array)Buffer, StartIndex, Size);
				}
			}
			finally
			{
				// Runs even if the owner throws, so the temporary tag is always released.
				object __temp_FreeAndNil0 = tag; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil0); tag = __temp_FreeAndNil0 as SBASN1Tree.TElASN1ConstrainedTag;
			}
			return result;
		}
		
		public int Version
		{
			get
			{
				return FVersion;
			}
			
			set
			{
				FVersion = value;
			}
		}
		
		public TElPKCS7EncryptedContent EncryptedContent
		{
			get
			{
				return FEncryptedContent;
			}
		}
	}
}
