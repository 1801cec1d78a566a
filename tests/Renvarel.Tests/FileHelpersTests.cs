/*
 * Runs the static FileHelpers path checks, entry counting and directory copy against real folders
 * under the system temp path. Every fact makes its folders through NewFolder, so each run works in
 * fresh, uniquely named directories.
 */
using System;
using System.IO;
using Renvarel.IO;
using Xunit;

namespace Renvarel.Tests
{
    public class FileHelpersTests
    {
        /// <summary>
        /// A GUID name gives each call a new, empty folder.
        /// </summary>
        private static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void PathsAreCheckedForShapeAndExtension()
        {
            // The extension match ignores case (".CSV" against ".csv"), a path with no extension
            // argument is accepted, and null yields false rather than an exception.
            Assert.True(FileHelpers.IsValidFilePath("/data/tags.CSV", ".csv"));
            Assert.True(FileHelpers.IsValidFilePath("/data/tags.txt"));
            Assert.False(FileHelpers.IsValidFilePath("/data/tags.txt", "csv"));
            Assert.False(FileHelpers.IsValidFilePath(null));

            var folder = NewFolder();
            var file = Path.Combine(folder, "a.txt");
            File.WriteAllText(file, "a");
            // Only an existing folder passes; a file path or a missing folder gives false.
            Assert.True(FileHelpers.IsValidDirectoryPath(folder));
            Assert.False(FileHelpers.IsValidDirectoryPath(file));
            Assert.False(FileHelpers.IsValidDirectoryPath(Path.Combine(folder, "missing")));
        }

        [Fact]
        public void CopyDirectoryCopiesNestedFoldersAndOverwritesOnlyWhenAsked()
        {
            var source = NewFolder();
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "b.txt"), "b");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "sub", "c.txt"), "c");
            // Four entries are counted: a.txt, b.txt, sub and sub/c.txt, so files and folders are
            // counted at every depth. A missing folder counts 0 instead of throwing.
            Assert.Equal(4, FileHelpers.CountFilesAndSubDirectories(source));
            Assert.Equal(0, FileHelpers.CountFilesAndSubDirectories(Path.Combine(source, "missing")));

            // The "copy" folder does not exist yet, and CopyDirectory must create it along with
            // nested content.
            var destination = Path.Combine(NewFolder(), "copy");
            FileHelpers.CopyDirectory(source, destination, false);
            Assert.Equal("c", File.ReadAllText(Path.Combine(destination, "sub", "c.txt")));

            File.WriteAllText(Path.Combine(destination, "extra.txt"), "x");
            // Once the destination holds extra.txt, a copy without overwrite fails. With
            // overwrite, extra.txt is gone afterwards, so the destination is replaced rather than
            // merged.
            Assert.Throws<AggregateException>(() => FileHelpers.CopyDirectory(source, destination, false));
            FileHelpers.CopyDirectory(source, destination, true);
            Assert.False(File.Exists(Path.Combine(destination, "extra.txt")));
            Assert.Equal(4, FileHelpers.CountFilesAndSubDirectories(destination));

            // A missing source throws even when overwrite is allowed.
            Assert.Throws<DirectoryNotFoundException>(() => FileHelpers.CopyDirectory(Path.Combine(source, "missing"), destination, true));
            // Adding 298 files brings the source to 302 entries. The copy then refuses and leaves
            // no destination folder behind.
            for (var i = 0; i < 298; i++)
                File.WriteAllText(Path.Combine(source, i + ".txt"), "");
            var tooMany = Path.Combine(NewFolder(), "copy");
            Assert.Throws<NotSupportedException>(() => FileHelpers.CopyDirectory(source, tooMany, false));
            Assert.False(Directory.Exists(tooMany));
        }
    }
}
