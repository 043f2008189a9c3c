// Stand-in for the Thinktecture adapter packages, which no registry here serves: the file system
// types that src uses, each handing on to System.IO.
using System;
using System.IO;

namespace Thinktecture.IO
{
    /// <summary>
    /// Exposes only the wrapped stream and Dispose, unlike the library's IStream, which mirrors
    /// Stream's read, write and seek members.
    /// </summary>
    public interface IStream : IWrapper<Stream>, IDisposable
    {
    }

    public interface IFileInfo : IWrapper<FileInfo>
    {
    }

    public interface IDirectoryInfo : IWrapper<DirectoryInfo>
    {
    }

    public interface IFileSystemWatcher : IWrapper<FileSystemWatcher>, IDisposable
    {
    }

    /// <summary>
    /// Offers only three of File's operations, whereas the library's IFile mirrors the whole static
    /// File class.
    /// </summary>
    public interface IFile
    {
        void Delete(string path);

        bool Exists(string path);

        IStream Open(string path, FileMode mode, FileAccess access, FileShare share);
    }

    public interface IDirectory
    {
        bool Exists(string path);

        void CreateDirectory(string path);

        string[] GetFiles(string path, string searchPattern);

        string[] GetDirectories(string path);

        void Delete(string path, bool recursive);
    }
}

namespace Thinktecture.IO.Adapters
{
    public class StreamAdapter : DisposableAdapter<Stream>, IStream
    {
        public StreamAdapter(Stream stream)
            : base(stream)
        {
        }
    }

    public class FileInfoAdapter : Adapter<FileInfo>, IFileInfo
    {
        public FileInfoAdapter(string fileName)
            : base(new FileInfo(fileName))
        {
        }
    }

    public class DirectoryInfoAdapter : Adapter<DirectoryInfo>, IDirectoryInfo
    {
        public DirectoryInfoAdapter(string path)
            : base(new DirectoryInfo(path))
        {
        }
    }

    public class FileSystemWatcherAdapter : DisposableAdapter<FileSystemWatcher>, IFileSystemWatcher
    {
        public FileSystemWatcherAdapter(string path)
            : base(new FileSystemWatcher(path))
        {
        }

        public FileSystemWatcherAdapter(string path, string filter)
            : base(new FileSystemWatcher(path, filter))
        {
        }
    }

    public class FileAdapter : IFile
    {
        public void Delete(string path) => File.Delete(path);

        public bool Exists(string path) => File.Exists(path);

        public IStream Open(string path, FileMode mode, FileAccess access, FileShare share) => new StreamAdapter(File.Open(path, mode, access, share));
    }

    public class DirectoryAdapter : IDirectory
    {
        public bool Exists(string path) => Directory.Exists(path);

        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public string[] GetFiles(string path, string searchPattern) => Directory.GetFiles(path, searchPattern);

        public string[] GetDirectories(string path) => Directory.GetDirectories(path);

        public void Delete(string path, bool recursive) => Directory.Delete(path, recursive);
    }
}
