/*
 * Serializes objects of type T through SharpSerializer in binary form, with an encrypting writer
 * and reader. Serialization reuses one lazily built SharpSerializer, while each deserialization
 * builds a new one. CreateAndInitSharpSerializer sets up both kinds the same way.
 */
using System.Xml.Serialization;
using Polenter.Serialization;
using Polenter.Serialization.Advanced;
using Polenter.Serialization.Advanced.Binary;
using Polenter.Serialization.Advanced.Serializing;
using Yandex.Serialization;

namespace Yandex.Money.WP.Serialization
{
    public class SharpEncryptedBinarySerializer<T> : SharpXmlSerializer<T> where T : class
    {
        /// <summary>
        /// Cached serializer used by every serialization call; it stays null until GetSerializer
        /// first runs.
        /// </summary>
        private SharpSerializer _sharpSerializer;

        /// <summary>
        /// Выполняет создание <see cref="SharpSerializer"/>
        /// </summary>
        /// <returns>Нативный сериализатор пакета SharpXmlSerializer</returns>
        protected override SharpSerializer GetSerializer()
        {
            return _sharpSerializer ?? (_sharpSerializer = CreateAndInitSharpSerializer());
        }

        /// <summary>
        /// Выполняет создание <see cref="SharpSerializer"/>
        /// </summary>
        /// <returns>Нативный сериализатор пакета SharpXmlSerializer</returns>
        protected override SharpSerializer GetDeserializer()
        {
            return CreateAndInitSharpSerializer();
        }

        private static SharpSerializer CreateAndInitSharpSerializer()
        {
            var binaryWriter = new EncryptedBinaryWriter();
            var binaryReader = new EncryptedBinaryReader();
            var serializer = new BinaryPropertySerializer(binaryWriter);
            var deserializer = new BinaryPropertyDeserializer(binaryReader);
            var sharpSerializer = new SharpSerializer(serializer, deserializer);
            // The default ignore list is replaced with XmlIgnoreAttribute alone, so properties
            // marked [XmlIgnore] are left out of the binary output, as they would be with XML
            // serialization.
            sharpSerializer.PropertyProvider.AttributesToIgnore.Clear();
            sharpSerializer.PropertyProvider.AttributesToIgnore.Add(typeof(XmlIgnoreAttribute));
            return sharpSerializer;
        }
    }
}
