using System.IO;
using Polenter.Serialization;
using Yandex.Serialization.Interfaces;

namespace Yandex.Serialization
{
	/// <summary>
	/// IGenericXmlSerializer over SharpSerializer; subclasses say how the SharpSerializer is made.
	/// </summary>
	public abstract class SharpXmlSerializer<T> : IGenericXmlSerializer<T> where T : class
	{
		protected abstract SharpSerializer GetSerializer();

		protected abstract SharpSerializer GetDeserializer();

		public void Serialize(T value, Stream stream)
		{
			GetSerializer().Serialize(value, stream);
		}

		public T Deserialize(Stream stream)
		{
			return (T)GetDeserializer().Deserialize(stream);
		}
	}
}
