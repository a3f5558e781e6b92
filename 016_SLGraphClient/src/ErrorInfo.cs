using System;

namespace SLGraphClient
{
    /// <summary>
    /// The last error of an object: the scheduler's error code (or an HRESULT when the call itself
    /// failed) and its details text.
    /// </summary>
    internal class ErrorInfo
    {
        internal int code;
        internal string details;

        internal void Clear()
        {
            code = SLGErrorCodes.S_OK;
            details = null;
        }
    }
}
