// Stands in for the charset interfaces and callbacks of the library's SBChSConvBase unit (not shipped), as TPlCharset, TPlConvBuffer and their callers use them.
using System.IO;
using SBUtils;

namespace SBChSConvBase
{
	public interface IPlCharset
	{
		void SetBuffer(IPlConvBuffer Value);
		string GetAliases();
		uint GetDefaultChar();
		void Reset();
		uint WriteDefaultChar();
		uint WriteFileHeader();
		uint WriteLineBegin();
		uint WriteLineEnd();
		uint WriteString(byte[] Str);
		int ConvertFromUCS(uint Char);
		int ConvertToUCS(Stream Stream, out uint Char);
		string GetName();
		string GetDescription();
	}

	public interface IPlConvBuffer
	{
		void Clear();
		void Restart();
		bool CheckString(Stream Stream, byte[] Str, int Shift = 0);
		byte GetByte(Stream Stream, ref TSBBoolean Exists);
		ushort GetWide(Stream Stream, ref TSBBoolean Exists);
		uint GetLong(Stream Stream, ref TSBBoolean Exists);
		void ReturnByte();
		void ReturnByte(byte Value);
		void ReturnBytes(int Count);
		void Flush(Stream Stream);
		void Put(byte[] Data, int Offset, int Count);
		void PutByte(byte Value);
		byte RevokeByte();
	}

	public delegate IPlCharset TCharsetCreateProc(TPlCharset.MetaClass Handle);

	public delegate void TCharsetLibraryRegProc(string Category, string Description, string Aliases, TPlCharset.MetaClass Handle, TCharsetCreateProc CreateProc);

	public delegate void TOnResourceGarbageCollector(object Sender);
}
