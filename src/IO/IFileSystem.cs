/*
 * File system operations behind an interface: existence checks, creating and deleting files and
 * directories, listing by path and pattern, file and directory info, watchers, and opening
 * Thinktecture IStream wrappers with mode, access and share flags.
 */
using System.Collections.Generic;
using System.IO;
using Thinktecture.IO;

namespace Evvovik.IO
{
    public interface IFileSystem
    {
        IDirectoryInfo GetDirectoryInfo(string path);

        IFileInfo GetFileInfo(string path);
        void DeleteFile(string path);
        bool FileExists(string filePath);

        bool DirectoryExists(string path);
        void CreateDirectory(string path);

        IList<string> GetFiles(string path, string filePattern);

        IFileSystemWatcher GetWatcher(string path);

        IFileSystemWatcher GetWatcher(string path, string filePattern);

        IStream Open(string path, FileMode mode, FileAccess access, FileShare share);

        IList<string> GetDirectories(string path);

        void DeleteDirectory(string path);
    }
}
