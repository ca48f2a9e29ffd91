// Stands in for Polenter.Serialization.Core.Binary.BinaryReaderTools (SharpSerializer): reads simple values.
using System;
using System.IO;

namespace Polenter.Serialization.Core.Binary
{
	public static class BinaryReaderTools
	{
		public static int ReadNumber(BinaryReader reader)
		{
			uint value = 0;
			int shift = 0;
			byte b;
			do
			{
				b = reader.ReadByte();
				value |= (uint)(b & 0x7F) << shift;
				shift += 7;
			} while ((b & 0x80) != 0);
			return (int)value;
		}

		public static object ReadValue(Type expectedType, BinaryReader reader)
		{
			if (!reader.ReadBoolean())
				return null;

			var type = Nullable.GetUnderlyingType(expectedType) ?? expectedType;
			if (type.IsEnum) return Enum.ToObject(type, reader.ReadInt64());
			if (type == typeof(byte[])) return reader.ReadBytes(ReadNumber(reader));
			if (type == typeof(string)) return reader.ReadString();
			if (type == typeof(bool)) return reader.ReadBoolean();
			if (type == typeof(byte)) return reader.ReadByte();
			if (type == typeof(sbyte)) return reader.ReadSByte();
			if (type == typeof(char)) return reader.ReadChar();
			if (type == typeof(short)) return reader.ReadInt16();
			if (type == typeof(ushort)) return reader.ReadUInt16();
			if (type == typeof(int)) return reader.ReadInt32();
			if (type == typeof(uint)) return reader.ReadUInt32();
			if (type == typeof(long)) return reader.ReadInt64();
			if (type == typeof(ulong)) return reader.ReadUInt64();
			if (type == typeof(float)) return reader.ReadSingle();
			if (type == typeof(double)) return reader.ReadDouble();
			if (type == typeof(decimal)) return reader.ReadDecimal();
			if (type == typeof(DateTime)) return DateTime.FromBinary(reader.ReadInt64());
			if (type == typeof(DateTimeOffset))
			{
				var ticks = reader.ReadInt64();
				return new DateTimeOffset(ticks, TimeSpan.FromMinutes(reader.ReadInt16()));
			}
			if (type == typeof(TimeSpan)) return new TimeSpan(reader.ReadInt64());
			if (type == typeof(Guid)) return new Guid(reader.ReadBytes(16));
			if (type == typeof(Uri)) return new Uri(reader.ReadString(), UriKind.RelativeOrAbsolute);
			if (typeof(Type).IsAssignableFrom(type)) return Type.GetType(reader.ReadString(), true);
			throw new InvalidOperationException("Not a simple value: " + type.FullName);
		}
	}
}
