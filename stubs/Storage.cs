// Stand-in for XNA's Storage (the Xbox storage device), which MonoGame lacks. The selector and
// containers complete at once; each container is a real folder under the user's local
// application data (Explosive/<container name>), and its files are real files there.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        /// <summary>
        /// Always true in this stub. In XNA, IsConnected turns false once the chosen device is
        /// removed.
        /// </summary>
        public bool IsConnected
        {
            get { return true; }
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return Complete(new StorageResult(state, null), callback);
        }

        /// <summary>
        /// Ignores the result and always returns a new device. XNA's EndShowSelector returns null
        /// when the player cancels the selector.
        /// </summary>
        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return new StorageDevice();
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return Complete(new StorageResult(state, displayName), callback);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return new StorageContainer(((StorageResult)result).Name);
        }

        static IAsyncResult Complete(StorageResult result, AsyncCallback callback)
        {
            if (callback != null)
                callback(result);
            return result;
        }

        sealed class StorageResult : IAsyncResult
        {
            readonly ManualResetEvent done = new ManualResetEvent(true);

            public StorageResult(object state, string name)
            {
                AsyncState = state;
                Name = name;
            }

            public string Name { get; private set; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return done; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        readonly string folder;

        internal StorageContainer(string name)
        {
            folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Explosive", name);
            Directory.CreateDirectory(folder);
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Path.Combine(folder, file), mode);
        }

        public void Dispose()
        {
        }
    }
}
