namespace DM2WebLib.Utils
{
    public class ZipUtil
    {
        /// <summary>
        /// Always returns false.
        /// </summary>
        public static bool IsFilePresent(string zipFileName, string fileToCheck)
        {
            return false;
        }
    }
}
