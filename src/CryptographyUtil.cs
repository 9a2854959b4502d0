/*
 * Hashes the UTF-8 bytes of a string with SHA-256 and returns the digest as uppercase hex text.
 * Any failure is logged and gives null instead of a hash.
 */
using DM2WebLib.Utils;
using System;
using System.Security.Cryptography;
using System.Text;

namespace DM2WebLib
{
    public class CryptographyUtil
    {
        /// <summary>
        /// Get SHA256 hash of input string.
        /// </summary>
        /// <param name="inputStr"></param>
        /// <returns>SHA256 hash of input string</returns>
        public static string GetSha256Hash(string inputStr, SHA256 sha = null)
        {
            string funcLabel = "CryptographyUtil:GetShaHash";
            string hashStr = null;
            try
            {
                byte[] bytes;
                // A SHA256 instance passed in by the caller is used as is and left open. Without
                // one, a new instance is created and disposed on each call.
                if (sha != null)
                {
                    bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(inputStr));
                }
                else
                {
                    using (SHA256 shaa = SHA256.Create())
                    {
                        bytes = shaa.ComputeHash(Encoding.UTF8.GetBytes(inputStr));
                    }
                }

                var builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // "X2" writes two uppercase hex digits per byte, so byte 10 becomes "0A". The
                    // 32-byte digest therefore always becomes 64 characters.
                    builder.Append(bytes[i].ToString("X2"));
                }
                hashStr = builder.ToString();
            }
            catch (Exception ex)
            {
                // A null inputStr makes Encoding.UTF8.GetBytes throw. The exception is caught
                // here, so the method returns null.
                LogUtil.getLogger().DebugLvl(funcLabel, 1, "Exception while processing input [{0}] with message [{1}]", inputStr, ex.Message);
                LogUtil.getLogger().logException(funcLabel, ex);
            }
            return hashStr;
        }
    }
}
