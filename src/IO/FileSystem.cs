using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Logging;
using Thinktecture.IO;
using Thinktecture.IO.Adapters;

namespace Evvovik.IO
{
    /// <summary>
    /// Represents an virtual file system.
    /// </summary>
    public class FileSystem : IFileSystem
    {
        private readonly IDirectory _directory;
        private readonly IFile _file;
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of <see cref="FileSystem"/>.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public FileSystem(ILogger logger, IFile file, IDirectory directory)
        {
            // Each dependency is checked in the order written, so when several are null the
            // exception names logger first. None of them is checked again later.
            _logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
            _file = file ?? throw new System.ArgumentNullException(nameof(file));
            _directory = directory ?? throw new System.ArgumentNullException(nameof(directory));
        }

        /// <summary>
        /// Gets information about the directory with the specified path.
        /// </summary>
        /// <param name="path">The path of the directory.</param>
        /// <returns>A <see cref="IDirectoryInfo"/> instance.</returns>
        public IDirectoryInfo GetDirectoryInfo(string path)
        {
            // Info objects and watchers are built straight from the path, not through the injected
            // _file or _directory, so substituting those abstractions does not change what these
            // members return.
            return new DirectoryInfoAdapter(path);
        }

        /// <summary>
        /// Gets information about the file with the specified path.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <returns>A <see cref="IFileInfo"/> instance.</returns>
        public IFileInfo GetFileInfo(string path)
        {
            return new FileInfoAdapter(path);
        }

        /// <summary>
        /// Deletes a file at the specified path.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        public void DeleteFile(string path)
        {
            // The injected IFile decides what happens on a missing file or an invalid path.
            _file.Delete(path);
        }

        /// <summary>
        /// A value indicating whether a file exists at the specified path.
        /// </summary>
        /// <param name="filePath">The path of the file.</param>
        /// <returns>Boolean.</returns>
        public bool FileExists(string filePath)
        {
            return _file.Exists(filePath);
        }

        /// <summary>
        /// A value indicating whether a directory exists at the specified path.
        /// </summary>
        /// <param name="path">The path of the directory.</param>
        /// <returns>Boolean.</returns>
        public bool DirectoryExists(string path)
        {
            return _directory.Exists(path);
        }

        /// <summary>
        /// Creates a directory at the specified path.
        /// </summary>
        /// <param name="path">The path of the directory.</param>
        public void CreateDirectory(string path)
        {
            _directory.CreateDirectory(path);
        }

        /// <summary>
        /// Gets all files at the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="filePattern">A file pattern.</param>
        public IList<string> GetFiles(string path, string filePattern)
        {
            return _directory.GetFiles(path, filePattern);
        }

        /// <summary>
        /// Returns a new file system watcher.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>A <see cref="IFileSystemWatcher"/> instance.</returns>
        public IFileSystemWatcher GetWatcher(string path)
        {
            // Every call creates a new watcher and nothing here keeps a reference to it, so the
            // caller owns it and must dispose it.
            return new FileSystemWatcherAdapter(path);
        }

        /// <summary>
        /// Returns a new file system watcher.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="filter">A file filter.</param>
        /// <returns>A <see cref="IFileSystemWatcher"/> instance.</returns>
        public IFileSystemWatcher GetWatcher(string path, string filter)
        {
            return new FileSystemWatcherAdapter(path, filter);
        }

        /// <summary>
        /// Opens a file.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="mode">The filemode.</param>
        /// <param name="access">The file access.</param>
        /// <param name="share">The fileshare.</param>
        public IStream Open(string path, FileMode mode, FileAccess access, FileShare share)
        {
            // The returned stream belongs to the caller, who must dispose it to release the file
            // and its share lock.
            return _file.Open(path, mode, access, share);
        }

        /// <summary>
        /// Gets all directories at the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        public IList<string> GetDirectories(string path)
        {
            return _directory.GetDirectories(path);
        }

        /// <summary>
        /// Deletes a directory at the specified path.
        /// </summary>
        /// <param name="path">The path of the directory.</param>
        public void DeleteDirectory(string path)
        {
            // Passing true deletes recursively, so a non-empty directory is removed with all its
            // files and subdirectories.
            _directory.Delete(path, true);
        }
    }
}
