// Stands in for Polenter.Serialization.Advanced.Binary.SizeOptimizedBinaryWriter (SharpSerializer): numbers 7-bit encoded.
using System;
using System.IO;
using System.Text;
using Polenter.Serialization.Advanced.Serializing;
using Polenter.Serialization.Core.Binary;

namespace Polenter.Serialization.Advanced.Binary
{
	public sealed class SizeOptimizedBinaryWriter : IBinaryWriter
	{
		private readonly ITypeNameConverter _typeNameConverter;
		private readonly Encoding _encoding;
		private BinaryWriter _writer;

		public SizeOptimizedBinaryWriter(ITypeNameConverter typeNameConverter, Encoding encoding)
		{
			_typeNameConverter = typeNameConverter;
			_encoding = encoding;
		}

		public void WriteElementId(byte id)
		{
			_writer.Write(id);
		}

		public void WriteType(Type type)
		{
			WriteName(type == null ? null : _typeNameConverter.ConvertToTypeName(type));
		}

		public void WriteName(string name)
		{
			_writer.Write(name != null);
			if (name != null)
				_writer.Write(name);
		}

		public void WriteValue(object value)
		{
			BinaryWriterTools.WriteValue(value, _writer);
		}

		public void WriteNumber(int number)
		{
			BinaryWriterTools.WriteNumber(number, _writer);
		}

		public void WriteNumbers(int[] numbers)
		{
			WriteNumber(numbers.Length);
			foreach (var number in numbers)
				WriteNumber(number);
		}

		public void Open(Stream stream)
		{
			_writer = new BinaryWriter(stream, _encoding, true);
		}

		public void Close()
		{
			_writer.Flush();
			_writer.Dispose();
			_writer = null;
		}
	}
}
