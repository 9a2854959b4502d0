using System.IO.Compression;

namespace DM2WebLib.Utils
{
    public class ZipUtil
    {
        /// <summary>
        /// Whether the zip archive holds an entry of that name.
        /// </summary>
        public static bool IsFilePresent(string zipFileName, string fileToCheck)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFileName))
            {
                return archive.GetEntry(fileToCheck) != null;
            }
        }
    }
}
