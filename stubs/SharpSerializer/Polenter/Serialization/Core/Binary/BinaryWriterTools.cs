// Stands in for Polenter.Serialization.Core.Binary.BinaryWriterTools (SharpSerializer): writes simple values.
using System;
using System.IO;

namespace Polenter.Serialization.Core.Binary
{
	public static class BinaryWriterTools
	{
		public static void WriteNumber(int number, BinaryWriter writer)
		{
			var value = (uint)number;
			while (value >= 0x80)
			{
				writer.Write((byte)(value | 0x80));
				value >>= 7;
			}
			writer.Write((byte)value);
		}

		/// <summary>A presence flag, then the value in the form its type has.</summary>
		public static void WriteValue(object value, BinaryWriter writer)
		{
			writer.Write(value != null);
			if (value == null)
				return;

			var type = value.GetType();
			if (type.IsEnum)
				writer.Write(Convert.ToInt64(value));
			else if (value is byte[] bytes)
			{
				WriteNumber(bytes.Length, writer);
				writer.Write(bytes);
			}
			else if (value is string s) writer.Write(s);
			else if (value is bool b) writer.Write(b);
			else if (value is byte by) writer.Write(by);
			else if (value is sbyte sb) writer.Write(sb);
			else if (value is char c) writer.Write(c);
			else if (value is short sh) writer.Write(sh);
			else if (value is ushort ush) writer.Write(ush);
			else if (value is int i) writer.Write(i);
			else if (value is uint ui) writer.Write(ui);
			else if (value is long l) writer.Write(l);
			else if (value is ulong ul) writer.Write(ul);
			else if (value is float f) writer.Write(f);
			else if (value is double d) writer.Write(d);
			else if (value is decimal m) writer.Write(m);
			else if (value is DateTime dt) writer.Write(dt.ToBinary());
			else if (value is DateTimeOffset dto)
			{
				writer.Write(dto.Ticks);
				writer.Write((short)dto.Offset.TotalMinutes);
			}
			else if (value is TimeSpan ts) writer.Write(ts.Ticks);
			else if (value is Guid g) writer.Write(g.ToByteArray());
			else if (value is Uri u) writer.Write(u.OriginalString);
			else if (value is Type t) writer.Write(t.AssemblyQualifiedName);
			else
				throw new InvalidOperationException("Not a simple value: " + type.FullName);
		}

		public static bool IsSimple(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
			       || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan)
			       || type == typeof(Guid) || type == typeof(Uri) || typeof(Type).IsAssignableFrom(type)
			       || type == typeof(byte[]);
		}
	}
}
