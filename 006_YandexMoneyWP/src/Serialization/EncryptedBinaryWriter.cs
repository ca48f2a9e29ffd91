/*
 * Writes the binary serializer's format with every value encrypted: element ids, types, names and
 * numbers go unchanged to a size-optimized UTF-8 writer, while each value is first encoded into a
 * memory buffer, protected with ProtectedData under the optional entropy, and written as a byte
 * array. EncryptedBinaryReader reverses this and needs the same entropy. Open and Close are
 * forwarded to the inner writer, so Open must precede any write.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Polenter.Serialization.Advanced;
using Polenter.Serialization.Advanced.Binary;
using Polenter.Serialization.Advanced.Serializing;
using Polenter.Serialization.Core.Binary;

namespace Yandex.Money.WP.Serialization
{
    internal class EncryptedBinaryWriter : IBinaryWriter
    {
        private readonly byte[] _entropy;
        private readonly IBinaryWriter _binaryWriter = new SizeOptimizedBinaryWriter(new TypeNameConverter(), Encoding.UTF8);

        public EncryptedBinaryWriter(byte[] entropy = null)
        {
            _entropy = entropy;
        }

        public void WriteElementId(byte id)
        {
            _binaryWriter.WriteElementId(id);
        }

        public void WriteType(Type type)
        {
            _binaryWriter.WriteType(type);
        }

        public void WriteName(string name)
        {
            _binaryWriter.WriteName(name);
        }

        public void WriteValue(object value)
        {
            byte[] protected_data;

            using (var memory_stream = new MemoryStream())
            {
                using (var binary_writer = new BinaryWriter(memory_stream, Encoding.UTF8))
                {
                    BinaryWriterTools.WriteValue(value, binary_writer);
                    // The whole encoded value is protected as one opaque block, which the inner
                    // writer stores as an ordinary byte-array value, matching the reader's
                    // ReadValue(typeof(byte[])) call.
                    protected_data = ProtectedData.Protect(memory_stream.ToArray(), _entropy);
                }
            }

            _binaryWriter.WriteValue(protected_data);
        }

        public void WriteNumber(int number)
        {
            _binaryWriter.WriteNumber(number);
        }

        public void WriteNumbers(int[] numbers)
        {
            _binaryWriter.WriteNumbers(numbers);
        }

        public void Open(Stream stream)
        {
            _binaryWriter.Open(stream);
        }

        public void Close()
        {
            _binaryWriter.Close();
        }
    }
}
