// Stands in for Polenter.Serialization.Advanced.Deserializing.IPropertyDeserializer (SharpSerializer).
using System.IO;

namespace Polenter.Serialization.Advanced.Deserializing
{
	public interface IPropertyDeserializer
	{
		void Open(Stream stream);

		object Deserialize();

		void Close();
	}
}
