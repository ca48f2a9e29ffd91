// Stand-in for the rest of the library's generic set (g.Set<T>): bit index back to element.
public static partial class g
{
	public sealed partial class Set<T>
	{
		private static T EnumConverter(int val) { return (T)global::System.Enum.ToObject(typeof(T), val); }

		private static T SByteConverter(int val) { return (T)global::System.Convert.ChangeType(val, typeof(T)); }

		private static T UInt16Converter(int val) { return (T)global::System.Convert.ChangeType(val, typeof(T)); }

		private static T Int16Converter(int val) { return (T)global::System.Convert.ChangeType(val, typeof(T)); }

		private static T CharConverter(int val) { return (T)(object)(char)val; }

		private static T ByteConverter(int val) { return (T)global::System.Convert.ChangeType(val, typeof(T)); }
	}
}
