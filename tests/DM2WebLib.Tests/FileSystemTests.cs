/*
 * Exercises CVDirectory's directory helpers, ZipUtil and Commands against real folders under a
 * per-test root beneath TestRegistry.Root. Each test instance gets its own GUID-named root, so
 * tests never share folders. Helpers build a deeply nested long path and strip the root from
 * results, so assertions compare relative paths with leading slashes. The tests cover creating,
 * listing, walking and deleting directories on short and long paths, finding an entry in a zip
 * archive, and running a script from the folder named by the Base/dBASEHOME registry value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DM2WebLib.Utils;
using Xunit;

namespace DM2WebLib.Tests
{
    public class FileSystemTests
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets a fresh folder name. Only
        /// the tests that need the folder create it. The "N" format gives 32 hex digits without
        /// hyphens.
        /// </summary>
        private readonly string root = Path.Combine(TestRegistry.Root, "fs-" + Guid.NewGuid().ToString("N"));

        private string LongPath()
        {
            // Two 120-character segments plus the root and "long" make the path exceed 248
            // characters however short the root is. The assertion stops a test from quietly
            // running on a short path.
            string path = Path.Combine(root, new string('a', 120), new string('b', 120), "long");
            Assert.True(path.Length > 248);
            return path;
        }

        private string[] Relative(IEnumerable<string> paths)
        {
            // Cuts the root prefix off each path, so root/a/a.txt becomes "/a/a.txt". Every input
            // is expected to start with root.
            return paths.Select(p => p.Substring(root.Length)).ToArray();
        }

        [Fact]
        public void CreateDirectoryAndExistsOnShortAndLongPaths()
        {
            string longPath = LongPath();
            // Every missing parent is created too, root included, which is why the next lines can
            // expect root to exist.
            CVDirectory.CreateDirectory(longPath);

            Assert.True(CVDirectory.Exists(root));
            Assert.True(CVDirectory.Exists(longPath));
            Assert.False(CVDirectory.Exists(Path.Combine(root, "missing")));
            // Only checks that the access time falls within the last day, not an exact value.
            Assert.True(CVDirectory.GetLastAccessTimeUtc(longPath) > DateTime.UtcNow.AddDays(-1));
            Assert.True(CVDirectory.GetLastAccessTimeUtc(root) > DateTime.UtcNow.AddDays(-1));
            // A whitespace-only path is expected to raise ArgumentNullException rather than a
            // plain ArgumentException.
            Assert.Throws<ArgumentNullException>(() => CVDirectory.CreateDirectory(" "));
        }

        [Fact]
        public void ListingsOfALongPathFolder()
        {
            string longPath = LongPath();
            CVDirectory.CreateDirectory(Path.Combine(longPath, "sub"));
            File.WriteAllText(Path.Combine(longPath, "x.log"), "x");
            File.WriteAllText(Path.Combine(longPath, "y.txt"), "y");

            Assert.Equal(new[] { "sub" }, CVDirectory.GetDirectories(longPath).Select(Path.GetFileName));
            // Names are sorted before comparing, so the assertion does not depend on listing
            // order.
            Assert.Equal(new[] { "x.log", "y.txt" }, CVDirectory.GetFiles(longPath).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "x.log" }, CVDirectory.GetFiles(longPath, "*.log").Select(Path.GetFileName));
            // An empty search pattern is expected to match both files rather than none.
            // GetFileSystemEntries counts the two files plus the sub folder, three in all.
            Assert.Equal(2, CVDirectory.GetFiles(longPath, string.Empty).Count);
            Assert.Equal(3, CVDirectory.GetFileSystemEntries(longPath).Length);
            // A blank path gives an empty result instead of throwing, unlike CreateDirectory
            // above.
            Assert.Empty(CVDirectory.GetFiles(" "));
        }

        [Fact]
        public void GetAllFilesWalksLevelByLevelSkippingIgnoredAndLinkedFolders()
        {
            Directory.CreateDirectory(Path.Combine(root, "a", "a1"));
            Directory.CreateDirectory(Path.Combine(root, "ignored"));
            Directory.CreateDirectory(Path.Combine(root, "target"));
            File.WriteAllText(Path.Combine(root, "r.txt"), "");
            File.WriteAllText(Path.Combine(root, "a", "a.txt"), "");
            File.WriteAllText(Path.Combine(root, "a", "a1", "a1.txt"), "");
            File.WriteAllText(Path.Combine(root, "ignored", "i.txt"), "");
            File.WriteAllText(Path.Combine(root, "target", "t.txt"), "");
            // link is a symbolic link to target, so a walk that enters links sees t.txt a second
            // time under /link.
            Directory.CreateSymbolicLink(Path.Combine(root, "link"), Path.Combine(root, "target"));

            // The first and last results show the walk order: files in root come before those one
            // level down, and the deepest file, /a/a1/a1.txt, comes last.
            string[] all = Relative(CVDirectory.GetAllFiles(root));
            Assert.Equal("/r.txt", all[0]);
            Assert.Equal("/a/a1/a1.txt", all[all.Length - 1]);
            // The default call does not enter the linked folder, so only these five files appear
            // and /link/t.txt is absent.
            Assert.Equal(new[] { "/a/a.txt", "/a/a1/a1.txt", "/ignored/i.txt", "/r.txt", "/target/t.txt" }, all.OrderBy(p => p, StringComparer.Ordinal));

            // The ignore set holds full paths. Leaving out the ignored folder drops its one file,
            // leaving 4 of the 5.
            string[] kept = Relative(CVDirectory.GetAllFiles(root, new HashSet<string> { Path.Combine(root, "ignored") }));
            Assert.DoesNotContain("/ignored/i.txt", kept);
            Assert.Equal(4, kept.Length);

            // With false the walk goes into the linked folder and finds the target's file under
            // /link as well.
            Assert.Contains("/link/t.txt", Relative(CVDirectory.GetAllFiles(root, false)));
        }

        [Fact]
        public void DeleteRemovesOnlyEmptyFolders()
        {
            string empty = Path.Combine(root, "empty");
            string full = Path.Combine(root, "full");
            string longEmpty = Path.Combine(LongPath(), "empty");
            CVDirectory.CreateDirectory(empty);
            CVDirectory.CreateDirectory(full);
            CVDirectory.CreateDirectory(longEmpty);
            File.WriteAllText(Path.Combine(full, "f.txt"), "");

            CVDirectory.Delete(empty);
            Assert.False(Directory.Exists(empty));
            Assert.True(CVDirectory.TryDelete(longEmpty));
            Assert.False(Directory.Exists(longEmpty));
            // TryDelete still reports true on a folder holding a file, and the file stays, because
            // only empty folders are removed.
            Assert.True(CVDirectory.TryDelete(full));
            Assert.True(File.Exists(Path.Combine(full, "f.txt")));
        }

        [Fact]
        public void DeleteEmptyDirectoryRecursiveKeepsTheRootFilesAndIgnoredFolders()
        {
            Directory.CreateDirectory(Path.Combine(root, "empty", "inner"));
            Directory.CreateDirectory(Path.Combine(root, "kept", "inner"));
            Directory.CreateDirectory(Path.Combine(root, "ignored", "inner"));
            Directory.CreateDirectory(Path.Combine(LongPath(), "inner"));
            File.WriteAllText(Path.Combine(root, "kept", "f.txt"), "");

            // Removes empty and empty/inner, kept/inner, and the whole chain of empty folders
            // along the long path. kept stays because of its file, and ignored stays with its
            // empty inner folder because it is listed. root itself is never removed.
            Assert.True(CVDirectory.DeleteEmptyDirectoryRecursive(root, new List<string> { Path.Combine(root, "ignored") }));

            Assert.Equal(new[] { "/ignored", "/ignored/inner", "/kept" },
                Relative(Directory.GetDirectories(root, "*", SearchOption.AllDirectories)).OrderBy(p => p, StringComparer.Ordinal));
        }

        [Fact]
        public void ZipUtilFindsAnEntryByName()
        {
            Directory.CreateDirectory(root);
            string zip = Path.Combine(root, "archive.zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                // Only the entry is created, with no content. The using block closes the archive
                // so that ZipUtil can open it afterwards.
                archive.CreateEntry("doc/readme.txt");
            }

            Assert.True(ZipUtil.IsFilePresent(zip, "doc/readme.txt"));
            // Matching uses the full entry name, so the bare file name without its doc/ folder is
            // not found.
            Assert.False(ZipUtil.IsFilePresent(zip, "readme.txt"));
        }

        [Fact]
        [System.Runtime.Versioning.UnsupportedOSPlatform("windows")]
        public void ExecuteQcommandsRunsAProgramOfTheBaseFolder()
        {
            Directory.CreateDirectory(root);
            string program = Path.Combine(root, "greet");
            File.WriteAllText(program, "#!/bin/sh\necho \"hello $1\"\n");
            // The owner must be able to execute the script, and the shebang line makes /bin/sh run
            // it.
            File.SetUnixFileMode(program, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            // Points Base/dBASEHOME at the test root, the folder the program is expected to come
            // from.
            TestRegistry.Set("Base", "dBASEHOME", root);

            // The program's standard output is returned as a string with its trailing newline. An
            // unknown program gives the string "false" instead of throwing.
            Assert.Equal("hello world\n", Commands.executeQcommands("greet", "world"));
            Assert.Equal("false", Commands.executeQcommands("no-such-program", "world"));
        }
    }
}
