// Stand-in for the platform SDK's QSDKApiCsWrapper, whose password cipher can't be had here: the
// decryption gives its input back unchanged.
using System.Text;

namespace QSDKApiCsWrapper.QSDKApi
{
    public static class QsdkApiWrapper
    {
        public static void QDecryptPasswordAnsi(string encrypted, StringBuilder output, ref int size)
        {
            output.Append(encrypted);
            size = encrypted.Length;
        }
    }
}
