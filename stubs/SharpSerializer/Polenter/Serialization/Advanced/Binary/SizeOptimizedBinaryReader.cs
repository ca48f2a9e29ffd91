// Stands in for Polenter.Serialization.Advanced.Binary.SizeOptimizedBinaryReader (SharpSerializer).
using System;
using System.IO;
using System.Text;
using Polenter.Serialization.Advanced.Serializing;
using Polenter.Serialization.Core.Binary;

namespace Polenter.Serialization.Advanced.Binary
{
	public sealed class SizeOptimizedBinaryReader : IBinaryReader
	{
		private readonly ITypeNameConverter _typeNameConverter;
		private readonly Encoding _encoding;
		private BinaryReader _reader;

		public SizeOptimizedBinaryReader(ITypeNameConverter typeNameConverter, Encoding encoding)
		{
			_typeNameConverter = typeNameConverter;
			_encoding = encoding;
		}

		public byte ReadElementId()
		{
			return _reader.ReadByte();
		}

		public Type ReadType()
		{
			var name = ReadName();
			return name == null ? null : _typeNameConverter.ConvertToType(name);
		}

		public int ReadNumber()
		{
			return BinaryReaderTools.ReadNumber(_reader);
		}

		public int[] ReadNumbers()
		{
			var numbers = new int[ReadNumber()];
			for (int i = 0; i < numbers.Length; i++)
				numbers[i] = ReadNumber();
			return numbers;
		}

		public string ReadName()
		{
			return _reader.ReadBoolean() ? _reader.ReadString() : null;
		}

		public object ReadValue(Type expectedType)
		{
			return BinaryReaderTools.ReadValue(expectedType, _reader);
		}

		public void Open(Stream stream)
		{
			_reader = new BinaryReader(stream, _encoding, true);
		}

		public void Close()
		{
			_reader.Dispose();
			_reader = null;
		}
	}
}
