// Stands in for System.Data.Linq.Binary (the phone's local database): a row's version stamp.
namespace System.Data.Linq
{
	public sealed class Binary
	{
		private readonly byte[] _bytes;

		public Binary(byte[] value)
		{
			_bytes = (byte[])value.Clone();
		}

		public byte[] ToArray()
		{
			return (byte[])_bytes.Clone();
		}
	}
}
