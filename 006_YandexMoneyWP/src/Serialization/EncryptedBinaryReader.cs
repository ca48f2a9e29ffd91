/*
 * Reads the binary serializer's format with every value decrypted: element ids, types, names and
 * numbers pass straight to a size-optimized UTF-8 reader, while each value is read as one byte
 * array, unprotected with ProtectedData under the optional entropy, and then decoded from those
 * plain bytes. It undoes EncryptedBinaryWriter, and Unprotect throws if the entropy differs from
 * the one used there. Open must come before any read and Close after, both forwarded to the inner
 * reader.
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
    internal class EncryptedBinaryReader : IBinaryReader
    {
        private readonly byte[] _entropy;
        private readonly IBinaryReader _binaryReader = new SizeOptimizedBinaryReader(new TypeNameConverter(), Encoding.UTF8);

        public EncryptedBinaryReader(byte[] entropy = null)
        {
            _entropy = entropy;
        }

        public byte ReadElementId()
        {
            return _binaryReader.ReadElementId();
        }

        public Type ReadType()
        {
            return _binaryReader.ReadType();
        }

        public int ReadNumber()
        {
            return _binaryReader.ReadNumber();
        }

        public int[] ReadNumbers()
        {
            return _binaryReader.ReadNumbers();
        }

        public string ReadName()
        {
            return _binaryReader.ReadName();
        }

        /// <summary>
        /// expectedType is ignored when reading the stored block, which is always a byte array; it
        /// is used only to decode the decrypted bytes, so it must match the type the writer
        /// encoded.
        /// </summary>
        public object ReadValue(Type expectedType)
        {
            var protected_data = (byte[])_binaryReader.ReadValue(typeof(byte[]));
            var data = ProtectedData.Unprotect(protected_data, _entropy);

            using (var memory_stream = new MemoryStream(data))
            {
                using (var binary_reader = new BinaryReader(memory_stream, Encoding.UTF8))
                {
                    return BinaryReaderTools.ReadValue(expectedType, binary_reader);
                }
            }
        }

        public void Open(Stream stream)
        {
            _binaryReader.Open(stream);
        }

        public void Close()
        {
            _binaryReader.Close();
        }
    }
}
