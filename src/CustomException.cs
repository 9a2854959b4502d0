using System;

namespace DM2WebLib
{
    /// <summary>
    /// An exception that carries an error code for the log.
    /// </summary>
    public class CustomException : Exception
    {
        public string ErrorCode { get; private set; }

        public CustomException(string errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
