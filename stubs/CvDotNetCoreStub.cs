// Stand-in for the platform's CvDotNetCoreStub library: the registry, the instance focus and the
// string comparison it names. The registry is a folder tree below CV_REGISTRY_ROOT; a key is a
// folder and its values are the lines "name value" of the file .properties in that folder.
using System;
using System.IO;

namespace CvDotNetCoreStub
{
    public static class CvStringComparison
    {
        public const StringComparison InvariantCultureIgnoreCase = StringComparison.InvariantCultureIgnoreCase;
    }

    public static class CvRegistry
    {
        /// <summary>
        /// Opens the key whose levels are split on '/' and '\'; null when CV_REGISTRY_ROOT is unset
        /// or the key's folder doesn't exist.
        /// </summary>
        public static CvRegistryKey OpenKey(string path)
        {
            string root = Environment.GetEnvironmentVariable("CV_REGISTRY_ROOT");
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                return null;
            }
            string folder = root;
            foreach (string level in path.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                folder = Path.Combine(folder, level);
            }
            return Directory.Exists(folder) ? new CvRegistryKey(folder) : null;
        }
    }

    public class CvRegistryKey : IDisposable
    {
        private readonly string folder;

        public CvRegistryKey(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// The rest of the first line that starts with the name and white space, or null. Names
        /// match without regard to case, as the platform registry's do.
        /// </summary>
        public object GetValue(string name)
        {
            string file = Path.Combine(folder, ".properties");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    int end = 0;
                    while (end < line.Length && !char.IsWhiteSpace(line[end]))
                    {
                        end++;
                    }
                    if (end > 0 && string.Equals(line.Substring(0, end), name, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(end).TrimStart();
                    }
                }
            }
            return null;
        }

        public void Dispose()
        {
        }
    }
}

namespace CvDotNetCoreStub.CvStubs.Pelvevel
{
    public static class CvFocus
    {
        /// <summary>
        /// The instance name: CV_FOCUS, else Instance001.
        /// </summary>
        public static string getFocus()
        {
            string focus = Environment.GetEnvironmentVariable("CV_FOCUS");
            return string.IsNullOrEmpty(focus) ? "Instance001" : focus;
        }
    }
}
