using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Renvarel.IO
{
    /// <summary>
    /// Static Helper functions for checking on valid file paths, etc.
    /// </summary>
    public static class FileHelpers
    {
        /// <summary>
        /// Returns whether the path is valid or hits specific conditions required like a specific file extension.
        /// </summary>
        /// <param name="path">A full path to a file to be tested</param>
        /// <param name="extension">An optional file parameter to check for particular file extensions</param>
        [Obsolete]
        public static bool CheckValidFilePath(string path, string extension = null)
        {
            return IsValidFilePath(path, extension);
        }

        /// <summary>
        /// Returns whether the path is valid or hits specific conditions required like a specific file extension.
        /// </summary>
        /// <param name="path">A full path to a file to be tested</param>
        /// <param name="extension">An optional file parameter to check for particular file extensions</param>
        public static bool IsValidFilePath(string path, string extension = null)
        {
            try
            {
                // FileInfo throws for null, empty or malformed paths, and the catch turns that
                // into false. The file does not need to exist.
                var fileInfo = new FileInfo(path);

                // Extensions are compared without leading dots and ignoring case, so "csv" matches
                // ".CSV".
                if (fileInfo == null || extension != null && !string.Equals(fileInfo.Extension.Trim('.'), extension.Trim('.'), StringComparison.InvariantCultureIgnoreCase))
                    return false;
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the file structure is valid
        /// </summary>
        /// <param name="path">Directory path to test validity</param>
        /// <returns>True if the directory exists and is valid, false otherwise</returns>
        public static bool IsValidDirectoryPath(string path)
        {
            try
            {
                // GetAttributes throws for a missing path, so a missing path returns false, and so
                // does a path to a file.
                var attributes = File.GetAttributes(path);
                return attributes.HasFlag(FileAttributes.Directory);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Copies a directory and its contents including subdirectories.
        /// </summary>
        /// <param name="sourceDirectoryPath">The path to the directory to be copied</param>
        /// <param name="destinationDirectoryPath">The path you wish to copy the directory to</param>
        /// <param name="overwriteIfExists">Whether to overwrite contents if they already exist at the destination</param>
        public static void CopyDirectory(string sourceDirectoryPath, string destinationDirectoryPath, bool overwriteIfExists)
        {
            var source = new DirectoryInfo(sourceDirectoryPath);

            if (!source.Exists)
            {
                throw new DirectoryNotFoundException($"Source directory does not exist or could not be found: {sourceDirectoryPath}");
            }

            // Counts every file and folder under the source, recursively. Above 300 it throws
            // before anything is created or deleted.
            if (CountFilesAndSubDirectories(source) > 300)
            {
                throw new NotSupportedException(@"For the sake of safety, this function does not support copying directories with greater than 300 files or subdirectories.
                    Don't ask why the arbitrary number of 300. Sam Example made it up one day, and that's the end of it.  Make your own build if that bothers you.");
            }

            // With overwrite, the destination's contents are deleted first. Without it, CopyTo
            // throws when a file already exists, because CopyTo does not overwrite.
            if (!Directory.Exists(destinationDirectoryPath))
            {
                Directory.CreateDirectory(destinationDirectoryPath);
            }
            else if (overwriteIfExists)
            {
                // Kill'em All! let the computer sort them out
                var destination = new DirectoryInfo(destinationDirectoryPath);
                Parallel.ForEach(destination.GetDirectories(), d => d.Delete(true));
                Parallel.ForEach(destination.GetFiles(), f => f.Delete());
            }

            // Copy all the files
            var subdirectories = source.GetDirectories();
            // Files are copied in parallel in no set order. Subfolders then recurse with overwrite
            // off; if overwrite was on, those folders were just deleted, so they are created anew.
            Parallel.ForEach(source.GetFiles(), f => f.CopyTo(Path.Combine(destinationDirectoryPath, f.Name)));

            // Alright!  Let's go deeper
            Parallel.ForEach(subdirectories, d => CopyDirectory(d.FullName, Path.Combine(destinationDirectoryPath, d.Name), false));
        }

        /// <summary>
        /// Counts total files AND subdirectories (recursive)
        /// </summary>
        /// <param name="directory"></param>
        /// <returns>sum of recursive files and subdirectories</returns>
        public static int CountFilesAndSubDirectories(DirectoryInfo directory)
        {
            if (!directory.Exists)
            {
                return 0;
            }

            // Each subfolder counts once for itself plus everything in it. A folder with 2 files
            // and 1 subfolder holding 3 files gives 2 + 1 + 3 = 6.
            return directory.GetFiles().Count()
                + directory.GetDirectories().Count()
                + directory.GetDirectories().AsParallel().Sum(d => CountFilesAndSubDirectories(d));
        }

        /// <summary>
        /// Counts total files AND subdirectories (recursive)
        /// </summary>
        /// <param name="directoryPath">Directory path to examine</param>
        /// <returns>sum of recursive files and subdirectories</returns>
        public static int CountFilesAndSubDirectories(string directoryPath)
        {
            // A missing directory yields 0 rather than throwing.
            if (!Directory.Exists(directoryPath))
            {
                return 0;
            }

            return CountFilesAndSubDirectories(new DirectoryInfo(directoryPath));
        }
    }
}
