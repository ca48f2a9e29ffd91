// Stands in for the library's SBBzip2Utils unit (not shipped): the array and pointer classes its bzip2 port works on.
using System;

namespace SBBzip2Utils
{
	public class TSBByteArray
	{
		internal byte[] Data;
		public TSBByteArray(int Size) { Data = new byte[Size]; }
		public byte GetData(int Index) { return Data[Index]; }
		public void SetData(byte Value, int Index) { Data[Index] = Value; }
	}

	public class TSBInt32Array
	{
		internal int[] Data;
		public TSBInt32Array(int Size) { Data = new int[Size]; }
	}

	public class TSBUInt32Array
	{
		internal uint[] Data;
		public TSBUInt32Array(int Size) { Data = new uint[Size]; }
		public uint GetData(int Index) { return Data[Index]; }
		public void SetData(uint Value, int Index) { Data[Index] = Value; }
	}

	/// <summary>A byte view of a uint array (little-endian, as the C code's casts on x86).</summary>
	public class TSBByteonUInt32Array
	{
		private readonly TSBUInt32Array FBase;
		public TSBByteonUInt32Array(TSBUInt32Array Base, string Name) { FBase = Base; }
		public byte GetData(int Index) { return (byte)(FBase.Data[Index >> 2] >> ((Index & 3) * 8)); }
		public void SetData(byte Value, int Index)
		{
			int shift = (Index & 3) * 8;
			FBase.Data[Index >> 2] = (FBase.Data[Index >> 2] & ~(0xFFu << shift)) | ((uint)Value << shift);
		}
	}

	/// <summary>A ushort view of a uint array (little-endian).</summary>
	public class TSBUInt16onUInt32Array
	{
		private readonly TSBUInt32Array FBase;
		public TSBUInt16onUInt32Array(TSBUInt32Array Base, string Name) { FBase = Base; }
		public ushort GetData(int Index) { return (ushort)(FBase.Data[Index >> 1] >> ((Index & 1) * 16)); }
	}

	/// <summary>A moving position in a byte array, as the C code's byte pointers.</summary>
	public class TSBByteArrayPointer
	{
		public TSBByteArray Base_Array;
		public int Offset;
		public TSBByteArrayPointer(TSBByteArray Base, string Name) { Base_Array = Base; }
		public byte GetAtPtr() { return Base_Array.Data[Offset]; }
		public void SetAtPtr(char Value) { Base_Array.Data[Offset] = (byte)Value; }
		public void IncOffset(int Count) { Offset += Count; }
		public void SetOffset(int Value) { Offset = Value; }
	}

	public class TSBUInt32ArrayPointer
	{
		private readonly TSBUInt32Array FBase;
		public int Offset;
		public TSBUInt32ArrayPointer(TSBUInt32Array Base, string Name) { FBase = Base; }
		public uint GetData(int Index) { return FBase.Data[Offset + Index]; }
	}

	public class __Global
	{
		public static int IfThenInt(bool Condition, int Then, int Else) { return Condition ? Then : Else; }
		public static bool IfThenBool(bool Condition, bool Then, bool Else) { return Condition ? Then : Else; }
	}
}
