using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Caldanix.Agent
{
    /// <summary>
    /// Stores a List&lt;CaldanixExtension&gt; at mPath in isolated storage using
    /// DataContractSerializer.
    /// </summary>
    class StoreLogHelper
    {
        public StoreLogHelper(String path)
        {
            this.mPath = path;
        }

        public List<CaldanixExtension> Load()
        {
            try
            {
                loadedObject = null;
                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // OpenOrCreate makes a missing file an empty one, so a first run loads an
                    // empty list.
                    using (var stream = new IsolatedStorageFileStream(this.mPath, FileMode.OpenOrCreate, storage))
                    {
                        if (stream.Length > 0) // don't deserialize if stream is empty
                        {
                            DataContractSerializer serializer = new DataContractSerializer(typeof(List<CaldanixExtension>));
                            loadedObject = serializer.ReadObject(stream) as List<CaldanixExtension>;
                        }
                        if (loadedObject == null) // if there is nothing loaded then instantiate
                        {
                            loadedObject = new List<CaldanixExtension>();
                        }
                    }
                }
                return loadedObject;
            }
            catch (Exception)
            {
                // If opening or deserializing fails, this returns an empty list.
                loadedObject = new List<CaldanixExtension>();
                return loadedObject;
            }
        }

        public void Save(List<CaldanixExtension> objectToSave)
        {
            try
            {
                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // OpenOrCreate keeps the existing length. Callers delete the file first so
                    // that no stale bytes stay past the new content.
                    using (var stream = new IsolatedStorageFileStream(this.mPath, FileMode.OpenOrCreate, storage))
                    {
                        DataContractSerializer serializer = new DataContractSerializer(typeof(List<CaldanixExtension>));
                        // Write errors are swallowed, so the file can fall behind the caller's
                        // in-memory list.
                        serializer.WriteObject(stream, objectToSave);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void Delete()
        {
            try
            {
                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // A missing file is not an error.
                    if (storage.FileExists(this.mPath))
                    {
                        storage.DeleteFile(this.mPath);
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        private string mPath;
        private List<CaldanixExtension> loadedObject;
    }
}
