// Stand-in for the platform's LongPath library, which reaches paths past the Windows length
// limit. Here System.IO has no such limit, so each call is the System.IO one.
using System;
using System.Collections.Generic;
using System.IO;

namespace LongPath
{
    public static class LongPathDirectory
    {
        public static bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// True when the folder carries the reparse-point attribute: a symbolic link here.
        /// </summary>
        public static bool IsReparsedPoint(string path)
        {
            return (File.GetAttributes(path) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
        }

        public static void CreateRecursiverly(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static IEnumerable<string> EnumerateFileSystemEntries(string path)
        {
            return Directory.EnumerateFileSystemEntries(path);
        }

        /// <summary>
        /// Deletes an empty folder; a folder with entries throws.
        /// </summary>
        public static void Delete(string path)
        {
            Directory.Delete(path, false);
        }

        public static IEnumerable<string> EnumerateDirectories(string path)
        {
            return Directory.EnumerateDirectories(path);
        }

        public static IEnumerable<string> EnumerateFiles(string path)
        {
            return Directory.EnumerateFiles(path);
        }

        /// <summary>
        /// An empty pattern lists every file.
        /// </summary>
        public static IEnumerable<string> EnumerateFiles(string path, string searchPattern)
        {
            return Directory.EnumerateFiles(path, string.IsNullOrEmpty(searchPattern) ? "*" : searchPattern);
        }
    }

    public static class LongPathFile
    {
        public static DateTime GetLastAccessTimeUtc(string path)
        {
            return File.GetLastAccessTimeUtc(path);
        }
    }
}
