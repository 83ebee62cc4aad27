// Stand-in for Microsoft.Xna.Framework.Storage, which MonoGame does not have: a StorageDevice and its StorageContainer
// over a real folder on disk (sRootFolder, under the user's application data unless a test points it elsewhere).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        public static string sRootFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "WindowsGame1");

        /// <summary>
        /// This stub always reports connected; XNA's StorageDevice.IsConnected reports whether the
        /// device is still attached.
        /// </summary>
        public bool IsConnected
        {
            get { return true; }
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return Complete(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return Complete(new StorageContainer(this, Path.Combine(sRootFolder, displayName)), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).Result;
        }

        static IAsyncResult Complete<T>(T value, AsyncCallback callback, object state)
        {
            TaskCompletionSource<T> source = new TaskCompletionSource<T>(state);
            source.SetResult(value);
            if (callback != null)
                callback(source.Task);
            return source.Task;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        readonly StorageDevice mDevice;
        readonly string mFolder;

        internal StorageContainer(StorageDevice device, string folder)
        {
            mDevice = device;
            mFolder = folder;
            Directory.CreateDirectory(folder);
        }

        public StorageDevice StorageDevice
        {
            get { return mDevice; }
        }

        public bool IsDisposed { get; private set; }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(mFolder, file));
        }

        public Stream OpenFile(string file, FileMode mode, FileAccess access)
        {
            return File.Open(Path.Combine(mFolder, file), mode, access);
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(mFolder, file));
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
