using System;

namespace SLGraphClient
{
    /// <summary>
    /// Results of the client's methods, HRESULT values as COM callers see them.
    /// </summary>
    public static class SLGErrorCodes
    {
        public const int S_OK = 0;
        public const int S_TRUE = 1;
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
    }

    public static class HR
    {
        public const int S_OK = SLGErrorCodes.S_OK;
    }
}
