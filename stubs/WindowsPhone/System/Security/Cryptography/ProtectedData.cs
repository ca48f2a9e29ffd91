// Stands in for the phone's System.Security.Cryptography.ProtectedData: AES-CBC with an HMAC, under a key kept in the app's isolated store.
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;

namespace System.Security.Cryptography
{
    public static class ProtectedData
    {
        private const string KeyFile = "__ProtectedDataKey";
        private static byte[] _key;
        private static readonly object Sync = new object();

        public static byte[] Protect(byte[] userData, byte[] optionalEntropy)
        {
            if (userData == null)
                throw new ArgumentNullException("userData");
            using (var aes = Aes.Create())
            {
                aes.Key = Key().Take(32).ToArray();
                aes.GenerateIV();
                byte[] cipher;
                using (var encryptor = aes.CreateEncryptor())
                    cipher = encryptor.TransformFinalBlock(userData, 0, userData.Length);
                var body = aes.IV.Concat(cipher).ToArray();
                return body.Concat(Mac(body, optionalEntropy)).ToArray();
            }
        }

        public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy)
        {
            if (encryptedData == null)
                throw new ArgumentNullException("encryptedData");
            if (encryptedData.Length < 16 + 16 + 32)
                throw new CryptographicException("The data is invalid.");
            var body = encryptedData.Take(encryptedData.Length - 32).ToArray();
            if (!Mac(body, optionalEntropy).SequenceEqual(encryptedData.Skip(body.Length)))
                throw new CryptographicException("The data is invalid.");
            using (var aes = Aes.Create())
            {
                aes.Key = Key().Take(32).ToArray();
                aes.IV = body.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                    return decryptor.TransformFinalBlock(body, 16, body.Length - 16);
            }
        }

        private static byte[] Mac(byte[] body, byte[] entropy)
        {
            using (var hmac = new HMACSHA256(Key().Skip(32).ToArray()))
                return hmac.ComputeHash(body.Concat(entropy ?? new byte[0]).ToArray());
        }

        /// <summary>The store's key: 32 bytes for AES and 32 for the HMAC, made on first use.</summary>
        private static byte[] Key()
        {
            lock (Sync)
            {
                if (_key != null)
                    return _key;
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists(KeyFile))
                    {
                        using (var stream = store.OpenFile(KeyFile, FileMode.Open, FileAccess.Read))
                        using (var reader = new BinaryReader(stream))
                            _key = reader.ReadBytes(64);
                    }
                    if (_key == null || _key.Length != 64)
                    {
                        _key = new byte[64];
                        using (var rng = RandomNumberGenerator.Create())
                            rng.GetBytes(_key);
                        using (var stream = store.OpenFile(KeyFile, FileMode.Create, FileAccess.Write))
                            stream.Write(_key, 0, _key.Length);
                    }
                }
                return _key;
            }
        }
    }
}
