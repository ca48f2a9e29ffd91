/*
 * Base class for character-set converters. A charset converts single code points to and from its
 * own encoding and writes the encoded bytes into an attached IPlConvBuffer. Subclasses supply
 * ConvertFromUCS, ConvertToUCS and GetCategory, whose base versions report an abstract error. Each
 * IPlCharset member is implemented explicitly by forwarding to a protected virtual method, so
 * calls made through the interface reach subclass overrides. The nested MetaClass provides factory
 * methods, a little-endian integer reader and a lazily created conversion-table hash table shared
 * through __Global.
 */
using System;
using SBUtils;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.IO;
using SBChSConvBase;
using SBConvert;

namespace SBChSConvBase {
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public partial class TPlCharset : IPlCharset
	{internal  IPlConvBuffer fBuffer;

	internal  int fShift;

/// <summary>
/// The Buffer property setter routes through here, so an override sees every buffer assignment.
/// </summary>
protected internal virtual void  SetBuffer(IPlConvBuffer Value) {
	fBuffer = Value;
}

void   IPlCharset.SetBuffer(IPlConvBuffer Value) {
	   SetBuffer(Value);
}


protected internal virtual string GetAliases()
{
	return "";
}

string   IPlCharset.GetAliases() {
	   return GetAliases() ;
}


protected internal virtual uint GetDefaultChar()
{
	return 63;// CHARSET character to use as default
}

uint   IPlCharset.GetDefaultChar() {
	   return GetDefaultChar() ;
}


protected internal virtual void  Reset()
{
	if (Buffer != null) Buffer.Clear();
}

void   IPlCharset.Reset() {
 	Reset();
}


protected internal virtual void  FinalizeCharset()
{
}


/// <summary>
/// Joins the charset name and the runtime type name: name "abc" on class TFoo gives "abc:TFoo", and
/// a null or empty name gives "@:TFoo".
/// </summary>
protected internal string GetResID()
{
	string Result;
	Result = GetName();
	if (Result != null && Result.Length > 0) Result = Result + ":" + GetType().Name; else Result = "@:" + GetType().Name;
	return Result;
}


/// <summary>
/// Encodes GetDefaultChar through ConvertFromUCS. The base ConvertFromUCS reports an abstract
/// error, so only subclasses that override it produce output here.
/// </summary>
protected internal virtual uint WriteDefaultChar()
{
	return (uint)ConvertFromUCS(GetDefaultChar());
}

uint   IPlCharset.WriteDefaultChar() {
	   return WriteDefaultChar() ;
}


protected internal virtual uint WriteFileHeader()
{
	return 0;
}

uint   IPlCharset.WriteFileHeader() {
	   return WriteFileHeader() ;
}


protected internal virtual uint WriteLineBegin()
{
	return 0;
}

uint   IPlCharset.WriteLineBegin() {
	   return WriteLineBegin() ;
}


protected internal virtual uint WriteLineEnd()
{
	return 0;
}

uint   IPlCharset.WriteLineEnd() {
	   return WriteLineEnd() ;
}


/// <summary>
/// Puts each byte of Str into Buffer one at a time through a reused one-byte array and returns the
/// byte count. A null or empty Str writes nothing and returns 0; any non-empty Str needs Buffer to
/// be set.
/// </summary>
protected internal uint WriteString(byte[] Str)
{
int N;

int Index;
	byte[] Data = new byte[1];
	if (Str != null) N = Str.Length; else N = 0;
	if (N > 0) {
		{int stop = (N - 1);Index = 0; if (Index <= stop)do {	Data[0] = Str[Index];
			Buffer.Put(Data,0,1);
			Index++;
}while(!(Index > stop));}
	}
	return (uint)N;
}

uint   IPlCharset.WriteString(byte[] Str) {
	   return WriteString(Str) ;
}


public TPlCharset() : base()
{
}

public TPlCharset(bool NoInit) : base()
{}



public virtual bool CanConvert(uint Char)
{
	return true;
}


public virtual int ConvertFromUCS(uint Char)
{
	__Global.AbstractError(GetType().Name,"ConvertFromUCS");
		return 0;
}


public virtual int ConvertToUCS(Stream Stream,out uint Char)
{
	Char = 65533;
	__Global.AbstractError(GetType().Name,"ConvertToUCS");
	return 0;
}


public virtual string GetCategory()
{
    __Global.AbstractError(GetType().Name,"GetCategory");
	return "";
}


public virtual string GetDescription()
{
	return "";
}


/// <summary>
/// Keeps only the text of GetAliases before the first comma, so the first alias serves as the name.
/// Without a comma the whole alias string, possibly empty, is returned.
/// </summary>
public virtual string GetName()
{
	string S;
	int C;
	S = GetAliases();
	C = SBUtils.__Global.Pos(",",S);
	if (C > 0) S = SBUtils.__Global.Copy(S,1,C - 1);
	return S;
}


public virtual SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
{
   return MetaClass.instance;
  }

protected internal static int IntegerFromBytes(byte[] B,int iOffset) { return TPlCharset.MetaClass.instance.IntegerFromBytes(B,iOffset); }
protected internal static bool AllowSerializationData() { return TPlCharset.MetaClass.instance.AllowSerializationData(); }
protected internal static HashTable GetConversionTablesHashTable() { return TPlCharset.MetaClass.instance.GetConversionTablesHashTable(); }
protected internal IPlConvBuffer Buffer 
	{ get {
		 return this.fBuffer; 
	}
	 set {
		 SetBuffer(value); 
	} 	 
}

	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public class MetaClass
    {
        internal static readonly TPlCharset.MetaClass instance = new TPlCharset.MetaClass();
        public static TPlCharset.MetaClass Instance { get { return instance; } }
        protected internal MetaClass() { }
        public virtual Type ActualType { get { return typeof(TPlCharset); } }
        public virtual object @new(bool NoInit ) {
            return new TPlCharset( NoInit );
        }
        public virtual object @new(int Shift ) {
            return new TPlCharset( Shift );
        }
        public virtual object @new() {
            return new TPlCharset( );
        }
        protected internal int IntegerFromBytes(byte[] B,int iOffset)
        {
        	// Reads four bytes at iOffset as a little-endian 32-bit value, so bytes 01 02 03 04
        	// give 0x04030201. B must hold at least iOffset + 4 bytes, or indexing throws.
        	return B[iOffset + 0] | (B[iOffset + 1] << 8) | (B[iOffset + 2] << 16) | (B[iOffset + 3] << 24);
        }
        protected internal virtual bool AllowSerializationData()
        {
        	return false;
        }
        protected internal HashTable GetConversionTablesHashTable()
        {
        	// Double-checked creation: the outer test skips the lock once the table exists. The
        	// repeated test inside the lock stops two threads that both saw null from each
        	// creating a table.
        	if (__Global.ConversionTablesHashTable == null)
            {
            	lock(TPlTableCharset.MetaClass.Instance)
                {
            		if (__Global.ConversionTablesHashTable == null)
                        __Global.ConversionTablesHashTable = new HashTable();
            	}
            }
        	 return __Global.ConversionTablesHashTable;
        }
    }
}
}
