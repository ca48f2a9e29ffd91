// Stands in for Polenter.Serialization.Advanced.Serializing.IPropertySerializer (SharpSerializer).
using System.IO;

namespace Polenter.Serialization.Advanced.Serializing
{
	public interface IPropertySerializer
	{
		void Open(Stream stream);

		void Serialize(object data, PropertyProvider propertyProvider);

		void Close();
	}
}
