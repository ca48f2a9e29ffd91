/*
 * Holds the value bytes of an ASN.1 element, which come either from a byte array or from a region
 * of a Stream, as chosen by FSourceType. One of the Init overloads picks the mode. After that,
 * Read copies pieces by offset, ToBuffer gathers the whole value, and Size reports its length. In
 * unknown-size stream mode no offset or length is kept, so reads carry on from the stream's
 * current position until it returns no data.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.IO;
using SBUtils;

namespace SBASN1Tree
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElASN1DataSource
	{
		/// <summary>
		/// Keeps a reference to the caller's array, so later changes to that array show up in Read
		/// and ToBuffer.
		/// </summary>
		public void Init(byte[] Value)
		{
			FUnknownSize = false;
			FSourceType = TSBASN1DataSourceType.dstBuffer;
			FContent = Value;
		}
		
		public void Init(Stream Stream, long Offset, long Size)
		{
			FUnknownSize = false;
			FSourceType = TSBASN1DataSourceType.dstStream;
			FContentStream = Stream;
			FContentOffset = Offset;
			// A Size of zero means everything from Offset to the end of the stream; a length of
			// 100 with Offset 40 gives 60.
			if (Size == 0)
				Size = Stream.Length - Offset;

			FContentSize = Size;
		}
		
		public void Init(Stream Stream, bool UnknownSize)
		{
			FSourceType = TSBASN1DataSourceType.dstStream;
			FContentStream = Stream;
			FUnknownSize = UnknownSize;
			if (UnknownSize)
			{
				FContentOffset = 0;
				FContentSize = 0;
			}
			else
			{
				// The region starts at the stream's current position and runs to its end.
				FContentOffset = Stream.Position;
				FContentSize = Stream.Length - FContentOffset;
			}
		}
		
		public void Init(byte[] Buffer, int StartIndex, int Size)
		{
			FUnknownSize = false;
			FSourceType = TSBASN1DataSourceType.dstBuffer;
			SBUtils.__Global.SetLength(ref FContent, Size);
			SBUtils.__Global.Move(Buffer, StartIndex, FContent, 0,  FContent  ==  null ? 0 : FContent.Length);
		}
		
		public int Read(byte[] Buffer, int StartIndex, int Size, long Offset)
		{
			int result;
			if (FSourceType == TSBASN1DataSourceType.dstBuffer)
			{
				// The count is capped by what remains after Offset: a 10-byte buffer read at
				// Offset 4 with Size 32 copies 6 bytes.
				result = (int) SBUtils.__Global.Min( (FContent  ==  null ? 0 : FContent.Length) - Offset, Size);
				SBUtils.__Global.Move(FContent, (int) Offset, Buffer, StartIndex, result);
			}
			else
				if (FSourceType == TSBASN1DataSourceType.dstStream)
			{
				if (FUnknownSize)
				{
					// Offset is ignored here, and the stream is read sequentially from wherever it
					// stands.
					result = Size;
					result = FContentStream.Read(Buffer, StartIndex, result);
				}
				else
				{
					result = (int) SBUtils.__Global.Min(FContentSize - Offset, Size);
					// The stream is repositioned on every call, so Offset is relative to
					// FContentOffset and calls can come in any order.
					FContentStream.Position = FContentOffset + Offset;
					result = FContentStream.Read(Buffer, StartIndex, result);
				}
			}
			else
				result = 0;
			return result;
		}
		
		public void Clone(TElASN1DataSource Dest)
		{
			// Dest gets the same array or stream object, not a copy, so both sources share one
			// stream position.
			Dest.FSourceType = FSourceType;
			Dest.FUnknownSize = FUnknownSize;
			if (FSourceType == TSBASN1DataSourceType.dstBuffer)
				Dest.FContent = FContent;
			else
			if (FSourceType == TSBASN1DataSourceType.dstStream)
			{
				Dest.FContentStream = FContentStream;
				Dest.FContentOffset = FContentOffset;
				Dest.FContentSize = FContentSize;
			}
		}
		
		public byte[] ToBuffer()
		{
			int rslt;
			int total;
			byte[] buff = null;
			byte[] result = null;
			try {
				// In buffer mode the stored array itself is returned, so writing into the result
				// changes the source.
				if (FSourceType ==  TSBASN1DataSourceType.dstBuffer)
					result = FContent;
				else
				if (FSourceType ==  TSBASN1DataSourceType.dstStream)
				{
					if (FUnknownSize)
					{
						SBUtils.__Global.SetLength(ref result, 0);
						SBUtils.__Global.SetLength(ref buff, 32768);
						total = 0;
						do {
							// Reads 32 KB chunks and grows result until Read returns 0, which uses
							// up the stream.
							rslt = FContentStream.Read(buff, 0, 32768);
							if (rslt > 0)
							{
								SBUtils.__Global.SetLength(ref result, total + rslt);
								SBUtils.__Global.Move(buff, 0, result, total, rslt);
								total += rslt;
							}
						} while(!(rslt == 0));
					}
					else
					{
						SBUtils.__Global.SetLength(ref result, (int) FContentSize);
						FContentStream.Position = FContentOffset;
						rslt = FContentStream.Read(result, 0,  result  ==  null ? 0 : result.Length);
						// Stream.Read may return fewer bytes than asked, so the result is trimmed
						// to the count actually read.
						SBUtils.__Global.SetLength(ref result, rslt);
					}
				}
				else
					result = SBUtils.__Global.EmptyBuffer;
			} finally {
				buff = null;
			}
			return result;
		}
		
		private long GetSize()
		{
			if (FSourceType ==  TSBASN1DataSourceType.dstBuffer)
				return (FContent  ==  null ? 0 : FContent.Length);
			else
			if (FSourceType ==  TSBASN1DataSourceType.dstStream)
				return FContentSize;
			else
				return 0;
		}
		
		private System.IO.Stream FContentStream;
		private long FContentOffset;
		private long FContentSize;
		private byte[] FContent;
		private bool FUnknownSize;
		private TSBASN1DataSourceType FSourceType;
		
		public long Size
		{
			get {
				return GetSize();
			}
		}
		
		public bool UnknownSize
		{
			get {
				return FUnknownSize;
			}
		}
		
		public TElASN1DataSource()
		{
		}
		
	}
}
