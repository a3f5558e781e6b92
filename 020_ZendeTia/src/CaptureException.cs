using System;

namespace ZendeTia
{
    /// <summary>
    /// Raised when a capture's connection or queue cannot be set up; the message is shown to the user.
    /// </summary>
    public class CaptureException : Exception
    {
        public CaptureException(string message)
            : base(message)
        {
        }
    }
}
