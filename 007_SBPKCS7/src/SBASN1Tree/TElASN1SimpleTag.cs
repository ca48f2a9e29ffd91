/*
 * Writes a primitive ASN.1 element whose value lives in a TElASN1DataSource, in tag-length-value
 * form. Lengths up to 127 take one byte; longer ones take 0x80 plus the count of length bytes,
 * followed by those bytes. With FUndefSize set, the indefinite form is used instead: 0x80, then 00
 * 00 after the value. With FWriteHeader cleared, only the raw value is written. SaveToStream pulls
 * the value through the data source in chunks. This lets it write values of unknown size, either
 * with a back-patched length or split into FragmentSize pieces.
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
	public class TElASN1SimpleTag : TElASN1CustomTag
	{
		protected internal void SetContent(byte[] Value)
		{
			FDataSource.Init(Value);
		}
		
		/// <summary>
		/// Needs 4 bytes beyond the value (tag, 0x80 and two zero terminator bytes), so 5 value
		/// bytes need 9. If Size is too small, it returns false and sets Size to the required
		/// count, so the caller can grow the buffer and retry.
		/// </summary>
		protected internal bool SaveToBufferUndefSize(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			TElASN1SimpleTag _this = this;
			bool result;
			byte[] content = _this.Content;
			if (4 + (content  ==  null ? 0 : content.Length) > Size)
			{
				Size = 4 + (content  ==  null ? 0 : content.Length);
				result = false;
			}
			else
			{
				Buffer[StartIndex] = FTagId;
				Buffer[StartIndex+1] = 128;
				SBUtils.__Global.Move(content, 0, Buffer, StartIndex + 2,  content  ==  null ? 0 : content.Length);
				Buffer[StartIndex+2+( content  ==  null ? 0 : content.Length)] = 0;
				Buffer[StartIndex+3+( content  ==  null ? 0 : content.Length)] = 0;
				result = true;
				Size = ( content  ==  null ? 0 : content.Length) + 4;
			}
			return result;
		}
		
		protected override bool GetConstrained()
		{
			return false;
		}

		protected internal byte[] GetContent()
		{
			return FDataSource.ToBuffer();	
		}

		protected internal override bool UnknownSize()
		{
			return FDataSource.UnknownSize;
		}
		
		protected internal override long GetEncodedLen()
		{
			long tail;
			long ValueLen = FDataSource.Size;
			if (FWriteHeader)
			{
				if (FUndefSize)
				{
					return ValueLen + 4;	
				}
				else
				{
					tail = ValueLen;
					if (tail <= 127)
						return 1 + 1 + ValueLen;
					else
					{
						// Counts one prefix byte plus one byte per significant byte of the length.
						// For 300, tail shifts to 1 and then 0, giving 3, so the total is 1 + 3 +
						// 300 = 304.
						int length = 1;
						while (true) {
							if (!(tail > 0))
								break;
							tail >>= 8;
							length++;
						}
						return 1 + length + ValueLen;
					}
				}
			}
			else
				return ValueLen;
		}
		
		protected override void Dispose(bool Disposing)
		{
			// base.Dispose sits in finally so it still runs if freeing the data source throws.
			if (!em)
			{
				try {
					if (Disposing)
					{
						object slot = FDataSource;
						SBUtils.__Global.FreeAndNil(ref slot);
						FDataSource = (TElASN1DataSource)slot;
					}
				} finally {
					base.Dispose(Disposing);
				}
			}
		}
		
		public TElASN1SimpleTag()
		{
			FFragmentSize = 0;
			FDataSource = new TElASN1DataSource();
		}
		
		public override bool LoadFromBuffer(byte[] Buffer)
		{
			return false;
		}
		
		public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			TElASN1SimpleTag _this = this;
			bool result;
			int tail;
			int subLength;
			int idx;
			byte[] content = _this.Content;
			if (FWriteHeader)
			{
				if (FUndefSize)
					return _this.SaveToBufferUndefSize(ref Buffer, StartIndex, ref Size);
			}
			else
			{
				// Without a header only the raw value is copied, with the same retry rule; Size
				// ends up as the value length either way.
				if (Size < ( content  ==  null ? 0 : content.Length))
				{
					Size = (content  ==  null ? 0 : content.Length);
					result = false;
					return result;
				}
				Size = (content  ==  null ? 0 : content.Length);
				if (Size > 0)
					SBUtils.__Global.Move(content, 0, Buffer, StartIndex, Size);
				result = true;
				return result;
			}
			tail = (content  ==  null ? 0 : content.Length);
			if (tail <= 127)
				subLength = 1;
			else
			{
				subLength = 1;
				while (true) {
					if (!(tail > 0))
						break;
					tail >>= 8;
					subLength++;
				}
			}
			if (1 + subLength + ( content  ==  null ? 0 : content.Length) > Size)
			{
				Size = 1 + subLength + ( content  ==  null ? 0 : content.Length);
				result = false;
				return result;
			}
			Size = ( content  ==  null ? 0 : content.Length) + subLength + 1;
			Buffer[StartIndex] = FTagId;
			StartIndex++;
			if (subLength == 1)
				Buffer[StartIndex] = (byte)(content  ==  null ? 0 : content.Length);
			else
			{
				Buffer[StartIndex] = (byte)(128 + subLength - 1);
				idx = subLength;
				// Writes the length big-endian after the 0x80+n prefix; for 300 the bytes are
				// 0x82, 0x01, 0x2C.
				for (int i = 2, stop = idx; i <= stop; i++) {
					StartIndex++;
					Buffer[StartIndex] = (byte)((content  ==  null ? 0 : content.Length) >> (subLength - i) * 8 & 255);
				}
			}
			SBUtils.__Global.Move(content, 0, Buffer, StartIndex + 1,  content  ==  null ? 0 : content.Length);
			result = true;
			return result;
		}
		
		public override bool LoadFromStream(System.IO.Stream Stream, [System.Runtime.InteropServices.DefaultParameterValue(0)] long Count)
		{
			return false;
		}
		
		public override void SaveToStream(System.IO.Stream Stream)
		{
			TElASN1SimpleTag _this = this;
			long EndPos;
			long remain;
			long rslt;
			long loaded;
			byte[] buff = null;
			byte[] hdr = null;
			try {
				// A value with unknown size or a fragment size is streamed until the data source
				// returns 0 bytes, since its total length can't be written first.
				if (_this.UnknownSize() || _this.FragmentSize > 0)
				{
					EndPos = Stream.Position;
					loaded = 0;
					if (FFragmentSize <= 0)
					{
						SBUtils.__Global.SetLength(ref buff, 32768);
						// The 6-byte header holds the tag, 0x84 (four length bytes follow) and a
						// length slot that is patched once the value is written.
						SBUtils.__Global.SetLength(ref hdr, 6);
						hdr[0] = _this.TagId;
						hdr[1] = 132;
						Stream.Write(hdr, 0,  hdr  ==  null ? 0 : hdr.Length);
					}
					else
					{
						SBUtils.__Global.SetLength(ref buff, FFragmentSize);
						// If the constructed bit 0x20 is set, the fragments go inside an
						// indefinite-length outer element that is closed by 00 00 after the loop.
						// Otherwise each fragment is written as a standalone element with the same
						// tag.
						if ((FTagId & 32) != 0)
						{
							SBUtils.__Global.SetLength(ref hdr, 2);
							hdr[0] = FTagId;
							hdr[1] = 128;
							Stream.Write(hdr, 0,  hdr  ==  null ? 0 : hdr.Length);
						}
					}
					do {
						rslt = FDataSource.Read(buff, 0,  buff  ==  null ? 0 : buff.Length, loaded);
						loaded = loaded + rslt;
						if (rslt > 0)
						{
							if (FFragmentSize > 0)
							{
								if ((FTagId & 32) != 0)
								{
									// The constructed bit is cleared only while composing this
									// fragment's header, so each piece is tagged primitive, then
									// set again for the next pass.
									FTagId = (byte)(FTagId & -33);
									hdr = _this.ComposeHeader(rslt);
									FTagId = (byte)(FTagId | 32);
								}
								else
									hdr = _this.ComposeHeader(rslt);
								Stream.Write(hdr, 0,  hdr  ==  null ? 0 : hdr.Length);
							}
							Stream.Write(buff, 0, (int) rslt);
						}
					} while(!(rslt == 0));
					if (FFragmentSize <= 0)
					{
						// Needs a seekable output: it returns to the header start and writes the
						// length big-endian (70000 becomes 00 01 11 70), then moves past the
						// value.
						Stream.Seek(EndPos, System.IO.SeekOrigin.Begin);
						hdr[2] = (byte)(loaded >> 24 & 255);
						hdr[3] = (byte)(loaded >> 16 & 255);
						hdr[4] = (byte)(loaded >> 8 & 255);
						hdr[5] = (byte)(loaded & 255);
						Stream.Write(hdr, 0,  hdr  ==  null ? 0 : hdr.Length);
						Stream.Seek(EndPos + 6 + loaded, System.IO.SeekOrigin.Begin);
					}
					else
					if ((FTagId & 32) != 0)
					{
						SBUtils.__Global.SetLength(ref hdr, 2);
						hdr[0] = 0;
						hdr[1] = 0;
						Stream.Write(hdr, 0,  hdr  ==  null ? 0 : hdr.Length);
					}
				}
				else
				{
					// With a known size, one header is written, then the value is copied in chunks
					// of at most 32 KB, each read at offset remain.
					loaded = FDataSource.Size;
					if (FWriteHeader)
					{
						if (FUndefSize)
						{
							SBUtils.__Global.SetLength(ref hdr, 2);
							hdr[0] = _this.TagId;
							hdr[1] = 128;
						}
						else
							hdr = _this.ComposeHeader(loaded);
						Stream.Write(hdr, 0,  hdr  ==  null ? 0 : hdr.Length);
					}
					remain = 0;
					SBUtils.__Global.SetLength(ref buff, 32768);
					while (true) {
						if (!(remain < loaded))
							break;
						rslt = FDataSource.Read(buff, 0, (int) SBUtils.__Global.Min(32768, loaded - remain), remain);
						Stream.Write(buff, 0, (int) rslt);
						remain = remain + rslt;
					}
					if (FWriteHeader && FUndefSize)
					{
						SBUtils.__Global.SetLength(ref hdr, 2);
						hdr[0] = 0;
						hdr[1] = 0;
						Stream.Write(hdr, 0, 2);
					}
				}
			} finally {
				hdr = null;
				buff = null;
			}
		}
		
		protected internal TElASN1DataSource FDataSource;
		protected internal int FFragmentSize;
		
		public byte[] Content
		{
			// Each get rebuilds the value through ToBuffer, which rereads a stream source. Set
			// switches the source to buffer mode with the given array.
			get {
				TElASN1SimpleTag _this = this;
				return _this.GetContent();
			}
			set {
				TElASN1SimpleTag _this = this;
				_this.SetContent(value);
			}
		}
		
		public TElASN1DataSource DataSource
		{
			get => FDataSource;
		}

		/// <summary>
		/// Zero or less means no fragmenting; a positive value splits SaveToStream output into
		/// pieces of that many bytes.
		/// </summary>
		public int FragmentSize
		{
			get => FFragmentSize;
			set => FFragmentSize = value;
		}
	}
}
