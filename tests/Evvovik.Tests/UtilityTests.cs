/*
 * Checks several small utilities: the case-insensitive Cache, the FileSystem wrapper on a
 * throwaway temp folder, string and stream helpers, the default log format layout, and
 * extension-based MIME lookup.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evvovik.Caching;
using Evvovik.IO;
using Evvovik.Logging;
using Evvovik.Web;
using Microsoft.Extensions.Logging.Abstractions;
using Thinktecture;
using Thinktecture.IO.Adapters;
using Xunit;

namespace Evvovik.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void CacheInsertsUpdatesAndRemovesIgnoringCase()
        {
            var cache = new Cache<int>();
            Assert.True(cache.Insert("Key", 1));
            // Insert on a key that differs only in case returns false and keeps the first value,
            // as the Get below shows.
            Assert.False(cache.Insert("KEY", 2));
            Assert.Equal(1, cache.Get("key"));
            // Update on a missing key returns false and does not add the key.
            Assert.False(cache.Update("other", 3));
            Assert.False(cache.Contains("other"));
            Assert.True(cache.Update("kEy", 4));
            Assert.Equal(4, cache.Remove("KEY"));
            Assert.Equal(0, cache.Count);
        }

        [Fact]
        public void FileSystemWorksInAFolder()
        {
            // A fresh GUID folder keeps runs apart; CreateDirectory must also create this missing
            // root for the nested sub folder.
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var folder = Path.Combine(root, "sub");
            var file = Path.Combine(folder, "a.txt");
            var fileSystem = new FileSystem(NullLogger.Instance, new FileAdapter(), new DirectoryAdapter());

            fileSystem.CreateDirectory(folder);
            Assert.True(fileSystem.DirectoryExists(folder));
            using (var stream = fileSystem.Open(file, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                // ToImplementation unwraps the adapter to the underlying stream for the raw write.
                stream.ToImplementation().Write(new byte[] { 1, 2 }, 0, 2);
            }

            Assert.True(fileSystem.FileExists(file));
            Assert.Equal(2, fileSystem.GetFileInfo(file).ToImplementation().Length);
            Assert.Equal(new[] { file }, fileSystem.GetFiles(folder, "*.txt"));
            Assert.Empty(fileSystem.GetFiles(folder, "*.ini"));
            Assert.Equal(new[] { folder }, fileSystem.GetDirectories(root));

            fileSystem.DeleteFile(file);
            Assert.False(fileSystem.FileExists(file));
            // Putting a file back before deleting the root makes DeleteDirectory remove a folder
            // that is not empty.
            File.WriteAllText(file, "again");
            fileSystem.DeleteDirectory(root);
            Assert.False(fileSystem.DirectoryExists(root));
        }

        [Fact]
        public async Task HelpersTrimAndReadFromThePosition()
        {
            Assert.Equal("a b", " a b ".TrimAndNullify());
            Assert.Null(" \t".TrimAndNullify());
            Assert.Null(((string)null).TrimAndNullify());

            var stream = new MemoryStream(new byte[] { 1, 2, 3, 4 }) { Position = 1 };
            // ReadAllBytes starts at the current position, so position 1 yields the last three
            // bytes.
            Assert.Equal(new byte[] { 2, 3, 4 }, await stream.ReadAllBytes());
        }

        [Fact]
        public void DefaultLogFormatJoinsUnitsAndEndsARecord()
        {
            var format = new LogFormatInfo().BuildDefaultFileFormatString();
            Assert.EndsWith(LogFormatInfo.RecordSeparator, format);
            // Only the first character of each separator is used for trimming and splitting; the
            // default format has eight units, with the timestamp first and newline plus exception
            // last.
            var units = format.TrimEnd(LogFormatInfo.RecordSeparator[0]).Split(LogFormatInfo.UnitSeparator[0]);
            Assert.Equal(8, units.Length);
            Assert.Equal("{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz}", units.First());
            Assert.Equal("{NewLine}{Exception}", units.Last());
        }

        [Fact]
        public void MimeTypeFollowsTheExtension()
        {
            var lookup = new MimeTypeLookup();
            Assert.Equal("application/pdf", lookup.GetMimeType("report.pdf"));
            // Upper-case extensions still match, and unknown ones fall back to
            // application/octet-stream.
            Assert.Equal("image/png", lookup.GetMimeType("Photo.PNG"));
            Assert.Equal("application/octet-stream", lookup.GetMimeType("data.unknownext"));
            Assert.Throws<ArgumentNullException>(() => lookup.GetMimeType(null));
        }
    }
}
