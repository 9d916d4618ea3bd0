// Stand-in for Windows.Storage (StorageFile, StorageFolder, FileIO, ApplicationData),
// Windows.ApplicationModel.Package and System.IO.WindowsRuntimeStorageExtensions, over System.IO.
// Paths come in Windows form (backslashes) and are used with '/'. The installed location is
// WINRT_INSTALLED_LOCATION or the program's folder; the app data folders (LocalState, TempState,
// RoamingState) are under WINRT_APPDATA or, without it, under <temp>/winrt-appdata.
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using IOPath = System.IO.Path;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public enum CreationCollisionOption { ReplaceExisting = 1, FailIfExists = 2, OpenIfExists = 3 }

    public interface IStorageFile
    {
        string Path { get; }
    }

    internal static class LocalPath
    {
        internal static string From(string path) { return path.Replace('\\', '/'); }

        /// <summary>Runs file work on the thread pool; its exceptions come out where it is awaited.</summary>
        internal static IAsyncOperation<T> Run<T>(Func<T> work) { return AsyncInfo.Run(token => Task.Run(work)); }

        internal static IAsyncAction Run(Action work) { return AsyncInfo.Run(token => Task.Run(work)); }
    }

    public sealed class StorageFile : IStorageFile
    {
        internal StorageFile(string path) { Path = path; }

        public string Path { get; }

        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path)
        {
            // Backslashes become '/' and Path keeps that form, whereas a Windows Runtime
            // StorageFile reports its Path with backslashes.
            return LocalPath.Run(() => Existing(LocalPath.From(path)));
        }

        /// <summary>ms-appx:///path (the installed location) or ms-appdata:///local|temp|roaming/path.</summary>
        public static IAsyncOperation<StorageFile> GetFileFromApplicationUriAsync(Uri uri)
        {
            return LocalPath.Run(() =>
            {
                string path = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
                string root;
                if (string.Equals(uri.Scheme, "ms-appx", StringComparison.OrdinalIgnoreCase))
                    root = Windows.ApplicationModel.Package.Current.InstalledLocation.Path;
                else if (!string.Equals(uri.Scheme, "ms-appdata", StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("Value does not fall within the expected range.", nameof(uri));
                else
                {
                    int slash = path.IndexOf('/');
                    string folder = slash < 0 ? path : path.Substring(0, slash);
                    path = slash < 0 ? "" : path.Substring(slash + 1);
                    if (string.Equals(folder, "local", StringComparison.OrdinalIgnoreCase))
                        root = ApplicationData.Current.LocalFolder.Path;
                    else if (string.Equals(folder, "temp", StringComparison.OrdinalIgnoreCase))
                        root = ApplicationData.Current.TemporaryFolder.Path;
                    else if (string.Equals(folder, "roaming", StringComparison.OrdinalIgnoreCase))
                        root = ApplicationData.Current.RoamingFolder.Path;
                    else
                        throw new ArgumentException("Value does not fall within the expected range.", nameof(uri));
                }
                return Existing(IOPath.Combine(root, LocalPath.From(path)));
            });
        }

        private static StorageFile Existing(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("The system cannot find the file specified.", path);
            return new StorageFile(path);
        }
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path) { Path = path; }

        public string Path { get; }

        public static IAsyncOperation<StorageFolder> GetFolderFromPathAsync(string path)
        {
            return LocalPath.Run(() =>
            {
                string folder = LocalPath.From(path);
                if (!Directory.Exists(folder))
                    throw new FileNotFoundException("The system cannot find the file specified.", folder);
                return new StorageFolder(folder);
            });
        }

        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            return LocalPath.Run(() =>
            {
                string file = IOPath.Combine(Path, LocalPath.From(desiredName));
                if (options == CreationCollisionOption.ReplaceExisting)
                    File.Create(file).Dispose();
                else if (options == CreationCollisionOption.OpenIfExists)
                    new FileStream(file, FileMode.OpenOrCreate, FileAccess.Write).Dispose();
                else
                {
                    try
                    {
                        new FileStream(file, FileMode.CreateNew, FileAccess.Write).Dispose();
                    }
                    catch (IOException) when (File.Exists(file) || Directory.Exists(file))
                    {
                        throw new IOException("Cannot create a file when that file already exists. (Exception from HRESULT: 0x800700B7)", unchecked((int)0x800700B7));
                    }
                }
                return new StorageFile(file);
            });
        }
    }

    public static class FileIO
    {
        public static IAsyncOperation<IBuffer> ReadBufferAsync(IStorageFile file)
        {
            return LocalPath.Run(() => (IBuffer)new ArrayBuffer(File.ReadAllBytes(file.Path)));
        }

        public static IAsyncAction AppendTextAsync(IStorageFile file, string contents)
        {
            return AppendTextAsync(file, contents, UnicodeEncoding.Utf8);
        }

        public static IAsyncAction AppendTextAsync(IStorageFile file, string contents, UnicodeEncoding encoding)
        {
            // The encoding argument is ignored and the text is always appended as UTF-8 without a
            // byte order mark, while the Windows Runtime writes in the encoding given.
            return LocalPath.Run(() => File.AppendAllText(file.Path, contents, new global::System.Text.UTF8Encoding(false)));
        }

        /// <summary>Replaces the file's content with buffer.</summary>
        public static IAsyncAction WriteBytesAsync(IStorageFile file, byte[] buffer)
        {
            return LocalPath.Run(() => File.WriteAllBytes(file.Path, buffer));
        }
    }

    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder { get { return Folder("LocalState"); } }

        public StorageFolder TemporaryFolder { get { return Folder("TempState"); } }

        public StorageFolder RoamingFolder { get { return Folder("RoamingState"); } }

        private static StorageFolder Folder(string name)
        {
            // The folders sit under WINRT_APPDATA or the temp folder, not in the package's own
            // data folder. Each read of LocalFolder, TemporaryFolder or RoamingFolder creates the
            // folder if it is missing and returns a new StorageFolder.
            string root = Environment.GetEnvironmentVariable("WINRT_APPDATA");
            if (string.IsNullOrEmpty(root))
                root = IOPath.Combine(IOPath.GetTempPath(), "winrt-appdata");
            return new StorageFolder(Directory.CreateDirectory(IOPath.Combine(root, name)).FullName);
        }
    }
}

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        public static Package Current { get; } = new Package();

        public StorageFolder InstalledLocation
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("WINRT_INSTALLED_LOCATION");
                if (string.IsNullOrEmpty(path))
                    path = AppContext.BaseDirectory;
                return new StorageFolder(IOPath.TrimEndingDirectorySeparator(path));
            }
        }
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStorageExtensions
    {
        /// <summary>The file opened for writing from its start (its content is not cut).</summary>
        public static Task<Stream> OpenStreamForWriteAsync(this IStorageFile windowsRuntimeFile)
        {
            return Task.Run(() => (Stream)new FileStream(windowsRuntimeFile.Path, FileMode.Open, FileAccess.Write));
        }
    }
}
