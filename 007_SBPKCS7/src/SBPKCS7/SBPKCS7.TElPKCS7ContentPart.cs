/*
 * Holds one piece of content, kept either in a byte array or as a window of FSize bytes starting
 * at FOffset inside a stream. When FStream is set it takes precedence, and Size and Read both
 * branch on that same null check, so they always agree on the source.
 */
using System;
using System.Runtime.InteropServices;

namespace SBPKCS7
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TElPKCS7ContentPart
	{
		#region Internal
		private System.IO.Stream FStream;
		private int FOffset;
		private int FSize;
		private byte[] FContent;
		#endregion
		
		
		
		private int GetSize()
		{
			int Result = 0;
			if (FStream == null)
			{
				byte[] Content = FContent;
				Result = (Content != null) ? Content.Length : 0;
			}
			else
				Result = FSize;
			return Result;
		}
		
		
		public TElPKCS7ContentPart() : base()
		{
		}
		
	 
		public int Read(ref byte[] Buffer, int StartIndex, int Count, [Optional(), DefaultParameterValue(0)] int StartOffset)
		{
			int Result = 0;
			if (FStream == null)
			{
				byte[] Content = FContent;
				long MaxCount = Count;
				// Copies at most Count bytes and fewer when less remains past StartOffset; for
				// example, a 10-byte array with StartOffset 4 and Count 8 yields 6.
				Result = (int) SBUtils.__Global.Min(MaxCount, ((Content != null) ? Content.Length : 0) - StartOffset);
				SBUtils.__Global.Move(FContent, StartOffset, Buffer, StartIndex, Result);
			}
			else
			{
				// The stream's position is saved here and restored in finally, so reading a part
				// leaves the stream where the caller had it, even if Read throws.
				int CurrPos = (int) FStream.Position;
				try
				{
					FStream.Position = StartOffset + FOffset;
					// Count is limited to what remains of FSize, so a stream read stays within
					// this part.
					Result = FStream.Read(Buffer, StartIndex, Math.Min(Count, Math.Max(0, FSize - StartOffset)));
				}
				finally
				{
					FStream.Position = CurrPos;
				}
			}
			return Result;
		}
		
		public int Size
		{
			get
			{
				SBPKCS7.TElPKCS7ContentPart pthis = this;
				return pthis.GetSize();
			}
		}	
			
	}
}
