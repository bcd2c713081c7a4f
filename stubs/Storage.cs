// Stand-in for the games console's storage service, which MonoGame does not have. The one
// storage device is a folder named for the game under the user's local application data;
// it is connected while that folder is there, and each container is a subfolder of it.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public static event EventHandler<EventArgs> DeviceChanged;

        /// <summary>
        /// The game's name, set by GamerServicesComponent; it names the device's folder.
        /// </summary>
        internal static string TitleName = "Game";

        // What the last poll saw; null until the first one.
        private static bool? wasConnected;

        private StorageDevice()
        {
        }

        private static string Folder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolderOption.DoNotVerify), TitleName);
            }
        }

        public bool IsConnected
        {
            get { return Directory.Exists(Folder); }
        }

        /// <summary>
        /// There is one device, so the selector picks it at once, making its folder if need be.
        /// </summary>
        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            Directory.CreateDirectory(Folder);
            wasConnected = true;
            return CompletedResult.Complete(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return CompletedResult.End<StorageDevice>(result);
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string path = Path.Combine(Folder, displayName);
            Directory.CreateDirectory(path);
            return CompletedResult.Complete(new StorageContainer(path), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return CompletedResult.End<StorageContainer>(result);
        }

        /// <summary>
        /// Raises DeviceChanged when the device's folder comes or goes; called each frame by
        /// GamerServicesComponent.
        /// </summary>
        internal static void Poll()
        {
            bool connected = Directory.Exists(Folder);
            bool changed = wasConnected.HasValue && connected != wasConnected.Value;
            wasConnected = connected;
            if (changed && DeviceChanged != null)
                DeviceChanged(null, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A folder of files. Disposing it closes every stream it handed out.
    /// </summary>
    public class StorageContainer : IDisposable
    {
        private readonly string path;
        private readonly List<Stream> streams = new List<Stream>();

        internal StorageContainer(string path)
        {
            this.path = path;
        }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return HandOut(new FileStream(Path.Combine(path, file), fileMode));
        }

        public Stream CreateFile(string file)
        {
            return HandOut(new FileStream(Path.Combine(path, file), FileMode.Create));
        }

        private Stream HandOut(Stream stream)
        {
            streams.Add(stream);
            return stream;
        }

        public void Dispose()
        {
            foreach (Stream stream in streams)
                stream.Dispose();
            streams.Clear();
        }
    }
}
