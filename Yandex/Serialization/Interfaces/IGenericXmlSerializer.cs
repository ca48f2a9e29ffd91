using System.IO;

namespace Yandex.Serialization.Interfaces
{
	/// <summary>
	/// Writes and reads objects of one type to and from a stream.
	/// </summary>
	public interface IGenericXmlSerializer<T> where T : class
	{
		void Serialize(T value, Stream stream);

		T Deserialize(Stream stream);
	}
}
