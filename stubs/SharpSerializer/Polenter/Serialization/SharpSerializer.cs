// Stands in for Polenter.Serialization.SharpSerializer (SharpSerializer, not served): writes and reads an object graph.
using System.IO;
using Polenter.Serialization.Advanced;
using Polenter.Serialization.Advanced.Deserializing;
using Polenter.Serialization.Advanced.Serializing;

namespace Polenter.Serialization
{
	public sealed class SharpSerializer
	{
		private readonly IPropertySerializer _serializer;
		private readonly IPropertyDeserializer _deserializer;

		public SharpSerializer(IPropertySerializer serializer, IPropertyDeserializer deserializer)
		{
			_serializer = serializer;
			_deserializer = deserializer;
			PropertyProvider = new PropertyProvider();
		}

		public PropertyProvider PropertyProvider { get; private set; }

		public void Serialize(object data, Stream stream)
		{
			_serializer.Open(stream);
			try
			{
				_serializer.Serialize(data, PropertyProvider);
			}
			finally
			{
				_serializer.Close();
			}
		}

		public object Deserialize(Stream stream)
		{
			_deserializer.Open(stream);
			try
			{
				return _deserializer.Deserialize();
			}
			finally
			{
				_deserializer.Close();
			}
		}
	}
}
