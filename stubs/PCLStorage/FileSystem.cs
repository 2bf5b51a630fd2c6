// Small replacement for the PCLStorage package (no registry serves it): only the members the app calls.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PCLStorage
{
    /// <summary>What to do when the folder exists; the app only opens it.</summary>
    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }

    public interface IFile
    {
        Task DeleteAsync(CancellationToken cancellationToken = default);
    }

    public interface IFolder
    {
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default);
        Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default);
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    /// <summary>The file system of the device; the platform sets where its local storage is.</summary>
    public static class FileSystem
    {
        /// <summary>The folder of the app's local storage; the platform sets it at start.</summary>
        public static string LocalStoragePath { get; set; } = AppContext.BaseDirectory;

        public static IFileSystem Current { get; } = new LocalFileSystem();

        private class LocalFileSystem : IFileSystem
        {
            public IFolder LocalStorage => new LocalFolder(LocalStoragePath);
        }

        private class LocalFolder : IFolder
        {
            public LocalFolder(string path) { Path = path; }

            public string Path { get; }

            public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default)
            {
                var path = System.IO.Path.Combine(Path, desiredName);
                Directory.CreateDirectory(path);
                return Task.FromResult<IFolder>(new LocalFolder(path));
            }

            public Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default)
            {
                var path = System.IO.Path.Combine(Path, name);
                if (!File.Exists(path))
                    throw new FileNotFoundException("File not found: " + path, path);
                return Task.FromResult<IFile>(new LocalFile(path));
            }
        }

        private class LocalFile : IFile
        {
            public LocalFile(string path) { Path = path; }

            public string Path { get; }

            public Task DeleteAsync(CancellationToken cancellationToken = default)
            {
                File.Delete(Path);
                return Task.CompletedTask;
            }
        }
    }
}
