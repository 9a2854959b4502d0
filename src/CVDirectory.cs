/*
 * Sends existence, creation, deletion and access-time calls to System.IO for short paths and to
 * the long-path library for long ones, while directory listings always go through
 * LongPathDirectory. GetAllFiles walks a tree breadth-first and yields file paths lazily, using
 * GetDirectories and GetFiles at each level. DeleteEmptyDirectoryRecursive drives the private
 * DeleteDirRecurse, which clears empty directories bottom-up through TryDelete and Delete. Delete
 * removes a directory only when it has no entries. Failures are logged through the shared logger
 * and then either swallowed or rethrown, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LongPath;
using DM2WebLib.Utils;

namespace DM2WebLib
{
    //Wrapper class for PAL Directory class which can handle long file/directory path
    public class CVDirectory
    {
        private static EvDebugDM2Wrapper logger = LogUtil.getLogger();
        /// <summary>
        /// Length threshold for choosing the path: Exists, CreateDirectory and Delete use System.IO
        /// below it and the long-path library at or above it.
        /// </summary>
        private const Int32 MAX_NORMAL_DIR_LENGTH = 248;
        /// <summary>
        /// Starts from dmConf when the type loads. Only setSkipReparsePoint and getSkipReparsePoint
        /// read or write it; the traversal and delete methods take their own parameter of the same
        /// name instead.
        /// </summary>
        private static bool skipReparsePoint = dmConf.doSkipReparsePoint();

        /// <summary>
        /// Util function to set the skipReparsePoint to true/false
        /// </summary>
        /// <param name="value"> true to skip reparse point, false to traverse to reparse point</param>
        public static void setSkipReparsePoint(bool value)
        {
            skipReparsePoint = value;
        }

        /// <summary>
        /// Util function to get the skipReparsePoint value
        /// </summary>
        public static bool getSkipReparsePoint()
        {
            return skipReparsePoint;
        }

        /// <summary>
        /// Check whether directory exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Boolean Exists(String path)
        {
            string mod = "CVDirectory::Exists";
            Boolean Exists = false;
            try
            {
                // A null or blank input skips both lookups and reports false.
                if (!string.IsNullOrWhiteSpace(path))
                {
                    // For example, a 100-character path goes through Directory.Exists and a
                    // 300-character one through LongPathDirectory.Exists.
                    Exists = (path.Length < MAX_NORMAL_DIR_LENGTH) ? Directory.Exists(path) : LongPathDirectory.Exists(path);
                }
                // Logs at level 10 when the directory is found and at level 3 when it is not, so
                // missing directories appear at lower log levels.
                logger.DebugLvl(mod, Exists ? 10 : 3, "Input file [{0}],value returned [{1}]", path ?? "NULL/Empty", Exists);
            }
            catch (Exception exc)
            {
                // An exception from the lookup is logged and the method returns false, the same
                // result as for a missing directory.
                logger.logException(mod, exc);
            }
            return Exists;
        }

        public static IEnumerable<string> GetAllFiles(string path, bool skipReparsePoint = true)
        {
            // Passes no ignore list, so every subdirectory is traversed.
            return GetAllFiles(path, null, skipReparsePoint);
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the result is enumerated. Each directory is
        /// listed only when the consumer reaches it, so the tree is read in step with consumption.
        /// </summary>
        public static IEnumerable<string> GetAllFiles(string path, HashSet<string> ignoreFolders, bool skipReparsePoint = true)
        {
            string mod = "CVDirectory::GetAllFiles";

            //BFS Implementation.

            Queue<string> directories = new Queue<string>();
            // A null or empty ignore list disables the prefix test, so Any is never called on a
            // null set.
            bool skipIgnoreCheck = (ignoreFolders == null || ignoreFolders.Count == 0) ? true : false;
            // The root itself is never tested against ignoreFolders; only the subdirectories found
            // below it are.
            directories.Enqueue(path);
            while (directories.Count > 0)
            {
                path = directories.Dequeue();
                // A reparse-point directory is skipped whole, so neither its subdirectories nor
                // its own files are listed. This also applies to the root.
                if (skipReparsePoint && LongPathDirectory.IsReparsedPoint(path))
                {
                    logger.DebugLvl(mod, 2, " Current path[{0}] is reparse directory, ignored traversing ", path);
                    continue;
                }
                else
                {
                    try
                    {
                        foreach (var subDir in GetDirectories(path))
                        {
                            // This is a case-insensitive prefix match on the full subdirectory
                            // path, so entries must be full paths. An entry X\tmp also matches
                            // X\tmp2, and nothing beneath a matched folder is ever queued.
                            if (skipIgnoreCheck || !ignoreFolders.Any(s => subDir.StartsWith(s, CvDotNetCoreStub.CvStringComparison.InvariantCultureIgnoreCase)))
                            {
                                directories.Enqueue(subDir);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A listing failure only stops descent below this directory; its own files
                        // are still attempted below.
                        logger.DebugLvl(mod, 1, " Error while getting directories for : [{0}] ", path);
                        logger.logException(mod, ex);
                    }
                }

                List<string> files = null;
                try
                {
                    // A directory's files are yielded after its subdirectories have been queued,
                    // so the output is grouped per directory in breadth-first order.
                    files = GetFiles(path);

                }
                catch (Exception ex)
                {
                    logger.DebugLvl(mod, 1, " Error while getting files for : [{0}] ", path);
                    logger.logException(mod, ex);
                }


                // files stays null when GetFiles threw, so that directory contributes nothing and
                // the walk continues with the queue.
                if (files != null)
                {
                    for (int i = 0; i < files.Count; i++)
                    {
                        yield return files[i];
                    }
                }

                files = null;
            }
        }

        /// <summary>
        /// Not to use this function to delete unless recursive directory
        /// functionality [better performance] should be used.
        /// <para> Use it to delete single file or empty dir </para>
        /// 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool TryDelete(string path)
        {
            bool retVal = false;
            try
            {
                // Delete removes only empty directories and returns quietly for a missing or
                // non-empty one, so true means only that no exception occurred.
                Delete(path, true);
                retVal = true;
            }
            catch
            {
                // Exceptions, already logged by Delete, are turned into false.
                retVal = false;
            }
            return retVal;
        }

        public static void CreateDirectory(String path)
        {
            string mod = "CVDirectory::CreateDirectory";
            try
            {
                // Blank input raises ArgumentNullException, which the catch below logs and
                // rethrows like any other failure.
                if (string.IsNullOrWhiteSpace(path))
                    throw new ArgumentNullException("Empty Path");
                // Uses the same 248-character split as Exists.
                if (path.Length < MAX_NORMAL_DIR_LENGTH)
                    Directory.CreateDirectory(path);
                else
                    LongPathDirectory.CreateRecursiverly(path);
                logger.DebugLvl(mod, 2, "Directory path : [{0}] created", path);
            }
            catch (Exception ex)
            {
                logger.DebugLvl(mod, 1, "Exception while creating path : [{0}]", path);
                logger.logException(mod, ex);
                throw ex;
            }
        }

        public static void Delete(string dirPath, bool skipReparsePoint = true)
        {
            string mod = "CVDirectory::Delete";
            try
            {
                // A missing or empty path returns without error. Exists also returns false when
                // its own lookup fails, which leads to the same quiet return.
                if (string.IsNullOrEmpty(dirPath) || !Exists(dirPath))//always Delete recursive in DM2
                    return;

                //If directory is empty, delete directory

                IEnumerable<string> directories = LongPathDirectory.EnumerateFileSystemEntries(dirPath);
                // Only an empty directory is deleted. A directory with any file or subdirectory
                // falls through to the return with nothing removed.
                if (directories == null || !directories.Any())
                {
                    if (dirPath.Length < MAX_NORMAL_DIR_LENGTH)
                    {
                        DirectoryInfo di = new DirectoryInfo(dirPath);
                        //if it is reparsePoint directory, ignore the deletion
                        if ((di.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                        {
                            logger.DebugLvl(mod, 2, "Current path is reparse point directory, skipped deleted . Path : [{0}]", dirPath);
                            return;
                        }
                        if ((di.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                            //Remove readonly attribute
                            di.Attributes = di.Attributes & ~FileAttributes.ReadOnly;
                        Directory.Delete(dirPath);
                        logger.DebugLvl(mod, 2, "Empty directory deleted . Path : [{0}]", dirPath);
                    }
                    else
                    {
                        // The long-path branch makes the same reparse-point check through
                        // LongPathDirectory instead of DirectoryInfo.
                        if (LongPathDirectory.IsReparsedPoint(dirPath))
                        {
                            logger.DebugLvl(mod, 2, "Current path is reparse point directory, skipped deleted . Path : [{0}]", dirPath);
                            return;
                        }
                        LongPathDirectory.Delete(dirPath);
                        logger.DebugLvl(mod, 2, "Empty directory deleted . Path : [{0}]", dirPath);
                    }

                }
                return;
            }
            catch (Exception ex)
            {
                logger.DebugLvl(mod, 1, "Exception while deleting path : [{0}]", dirPath);
                logger.logException(mod, ex);
                // Failures are logged here and rethrown; TryDelete converts them to false.
                throw ex;
            }
        }
        public static DateTime GetLastAccessTimeUtc(String path)
        {
            String mod = "CVDirectory::GetLastAccessTimeUtc";
            try
            {
                // Only lengths above 248 use LongPathFile. A path of exactly 248 characters, and a
                // null or blank path, go to Directory.GetLastAccessTimeUtc, and any exception is
                // logged and rethrown.
                return (!string.IsNullOrWhiteSpace(path) && path.Length > MAX_NORMAL_DIR_LENGTH) ? LongPathFile.GetLastAccessTimeUtc(path) : Directory.GetLastAccessTimeUtc(path);

            }
            catch (Exception ex)
            {
                logger.logException(mod, ex);
                throw ex;
            }

        }

        public static List<string> GetDirectories(string path)
        {
            // Never returns null: a blank path or a directory without subdirectories yields an
            // empty list. LongPathDirectory is used at every length, and its exceptions reach the
            // caller unlogged.
            List<string> dirList = new List<string>();
            if (!string.IsNullOrWhiteSpace(path))
            {
                var dirListEnumerable = LongPathDirectory.EnumerateDirectories(path);
                if (dirListEnumerable != null && dirListEnumerable.Any())
                {
                    dirList = dirListEnumerable.ToList();
                }
            }
            return dirList;
        }

        public static List<string> GetFiles(string path)
        {
            // Same contract as GetDirectories, but it lists files only.
            List<string> dirList = new List<string>();
            if (!string.IsNullOrWhiteSpace(path))
            {
                var dirListEnumerable = LongPathDirectory.EnumerateFiles(path);
                if (dirListEnumerable != null && dirListEnumerable.Any())
                {
                    dirList = dirListEnumerable.ToList();
                }
            }
            return dirList;
        }

        /// <summary>
        /// Use it with proper search pattern for faster result.
        /// <para> searchpattern can specify listing only or more types of path, ex : string.empty</para>
        /// </summary>
        /// <param name="path">Path of directory</param>
        /// <param name="searchpattern">file pattern like filename, *.log, string.empty</param>
        /// <returns></returns>
        public static List<string> GetFiles(string path, string searchPattern)
        {
            List<string> fileList = new List<string>();
            if (!string.IsNullOrWhiteSpace(path))
            {
                // searchPattern is passed straight to LongPathDirectory.EnumerateFiles.
                var fileListEnumuerable = LongPathDirectory.EnumerateFiles(path, searchPattern);
                if (fileListEnumuerable != null && fileListEnumuerable.Any())
                {
                    fileList = fileListEnumuerable.ToList();
                }
            }
            return fileList;
        }
        public static string[] GetFileSystemEntries(string path)
        {
            // Lists files and subdirectories together. It returns an empty array rather than null
            // for a blank path or an empty directory, and DeleteDirRecurse treats that as "empty".
            if (!string.IsNullOrWhiteSpace(path))
            {
                var dirListEnumerable = LongPathDirectory.EnumerateFileSystemEntries(path);
                if (dirListEnumerable != null && dirListEnumerable.Count() > 0)
                {
                    return dirListEnumerable.ToArray();
                }
            }
            return new List<string>().ToArray();
        }

        public static bool DeleteEmptyDirectoryRecursive(string dirPath, bool skipReparsePoint = true)
        {
            // An empty ignore list means every subdirectory is visited.
            return DeleteEmptyDirectoryRecursive(dirPath, new List<string>(), skipReparsePoint);
        }

        /// <summary>
        /// 
        /// <para> Recursively delete the empty dir. </para>
        /// </summary>
        /// <param name="dirPath"></param>
        /// <param name="skipReparsePoint"></param>
        /// <returns></returns>
        public static bool DeleteEmptyDirectoryRecursive(string dirPath, List<string> ignoreFolders, bool skipReparsePoint = true)
        {
            bool retVal = true;
            try
            {
                Int32 deletedCount = 0;
                // A missing directory counts as success and returns true.
                if (!Exists(dirPath))
                {
                    logger.DebugLvl("CVDirectory::DeleteEmptyDirectoryRecursive", 1, "Directory path [{0}] doesnt exists", dirPath);
                    return retVal;
                }
                // dirPath itself is never deleted, even when it ends up empty; only directories
                // below it are.
                List<string> subDirs = GetDirectories(dirPath);

                bool skipIgnoreCheck = (ignoreFolders == null || ignoreFolders.Count == 0) ? true : false;
                if (subDirs != null && subDirs.Count() > 0)
                {
                    foreach (var subDir in subDirs)
                    {
                        // Ignore prefixes are tested only for the immediate children of dirPath.
                        // All deeper directories under a non-ignored child are visited.
                        if (skipIgnoreCheck || (!ignoreFolders.Any(s => subDir.StartsWith(s, CvDotNetCoreStub.CvStringComparison.InvariantCultureIgnoreCase))))
                        {
                            DeleteDirRecurse(subDir, ref deletedCount, skipReparsePoint);
                        }
                        else
                        {
                            logger.DebugLvl("CVDirectory::DeleteEmptyDirectoryRecursive", 2, "Skipping {0}", subDir);
                        }

                    }
                }

                logger.DebugLvl("CVDirectory::DeleteEmptyDirectoryRecursive", 1, "Total empty directory deleted [{0}] under [{1}]", deletedCount, dirPath);
                return retVal;
            }
            catch (Exception ex)
            {
                logger.DebugLvl("CVDirectory::DeleteEmptyDirectoryRecursive", 1, "Exception Message : [{1}] while deleting DirectoryPath : [{0}]", string.IsNullOrEmpty(dirPath) ? "Empty File Path" : dirPath, ex.Message);
                logger.DebugLvl("CVDirectory::DeleteEmptyDirectoryRecursive", 1, ex.StackTrace);
                // Returns false only when an exception escapes, such as a listing failure inside
                // DeleteDirRecurse. Directories removed before the failure stay removed.
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Post-order walk: children are handled before the directory itself, so a chain of empty
        /// directories collapses in one call. For example, with a\b\c all empty, c is removed
        /// first, then b, then a, and deletedCount rises by 3.
        /// </summary>
        private static void DeleteDirRecurse(string dirPath, ref Int32 deletedCount, bool skipReparsePoint = true)
        {
            string mod = "CVDirectory::DeleteDirRecurse";
            if (!string.IsNullOrEmpty(dirPath) && Exists(dirPath))
            {
                if (skipReparsePoint && LongPathDirectory.IsReparsedPoint(dirPath))
                {
                    logger.DebugLvl(mod, 2, " Current path[{0}] is reparse directory, ignored traversing ", dirPath);
                    return;
                }

                List<string> subDirs = GetDirectories(dirPath);
                if (subDirs != null && subDirs.Count() > 0)
                {
                    foreach (var subDir in subDirs)
                    {
                        DeleteDirRecurse(subDir, ref deletedCount, skipReparsePoint: true);
                    }

                }

                // Listing again after the recursion sees only what is left, so a directory whose
                // subdirectories were all just deleted now counts as empty.
                var fileSystemItems = GetFileSystemEntries(dirPath);
                if (fileSystemItems == null || fileSystemItems.Length == 0)
                {
                    // TryDelete goes through Delete, which clears a read-only attribute and leaves
                    // reparse points in place. A failed delete is not counted and does not stop
                    // the walk.
                    if (TryDelete(dirPath))
                    {
                        deletedCount = deletedCount + 1;
                        logger.DebugLvl(mod, 10, "Path : [{0}]", dirPath);
                    }
                }
            }
        }
    }
}
