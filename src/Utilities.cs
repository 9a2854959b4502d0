/*
 * Provides hex encoding of byte arrays and an MD5-based identifier built from a file's GUID,
 * modified time and size.
 */
using System.Security.Cryptography;
using System.Text;
using DM2WebLib.Utils;

namespace DM2WebLib
{
    public class Utilities
    {

        public static bool isSharePointTypeIDA(int appId)
        {
            return false;
        }

        public static bool isCloudTypeIDA(int appType)
        {
            return false;
        }

        public static bool isEmailTypeIDA(int appType, int dataType)
        {
            return false;
        }

        public static bool isFileSystemTypeIDA(int appId)
        {
            return false;
        }

        public static bool isLotusNotesTypeIDA(int appId)
        {
            return false;
        }

        public static bool IsFileSystemRecall(int appTypeId)
        {
            return false;
        }

        public static string ByteArrayToHexString(byte[] msgKey)
        {
            StringBuilder Sb = new StringBuilder();
            foreach (byte b in msgKey)
            {
                // x2 gives two lowercase hex digits per byte, with a leading zero, so {0x0A, 0xFF}
                // becomes 0aff and the output is twice the input length.
                Sb.Append(b.ToString("x2"));
            }
            return Sb.ToString();
        }

        public static string GenerateturboGUID(string fileGUID, int fileModifiedTime, long fileSizeInBytes)
        {
            string returnValue = string.Empty;
            using (MD5 md5Hash = MD5.Create())
            {
                // Fields are joined with colons, so abc, 100 and 2048 give abc:100:2048. The MD5
                // digest of its UTF-8 bytes is 16 bytes long, so the result is 32 hex characters.
                string hashInput = string.Format("{0}:{1}:{2}", fileGUID, fileModifiedTime.ToString(), fileSizeInBytes.ToString());
                returnValue = ByteArrayToHexString(md5Hash.ComputeHash(Encoding.UTF8.GetBytes(hashInput)));
                LogUtil.getLogger().DebugLvl("Utilities::GenerateturboGUID", 10, "TurboGUID is generated [{0}] for hashInput [{1}].", returnValue, hashInput);
            }
            return returnValue;
        }
    }//End of class

}//End of Namesapce
