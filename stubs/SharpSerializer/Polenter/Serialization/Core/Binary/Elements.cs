// Stands in for Polenter.Serialization.Core.Binary.Elements (SharpSerializer): the ids of the written elements.
namespace Polenter.Serialization.Core.Binary
{
	public static class Elements
	{
		public const byte Null = 0;
		public const byte SimpleObject = 1;
		public const byte ComplexObject = 2;
		public const byte Collection = 3;
		public const byte SingleArray = 4;
		public const byte Dictionary = 5;
		public const byte Reference = 6;
	}
}
