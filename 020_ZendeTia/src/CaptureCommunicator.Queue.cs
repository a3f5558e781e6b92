using System;
using SLMessageQueue2Lib;

namespace ZendeTia
{
    public partial class CaptureCommunicator
    {
        /// <summary>
        /// Creates (or opens) the capture's own reply queue on this machine's message server.
        /// </summary>
        private bool CreateNewQueue(string queueName)
        {
            if (_msConnecton == null)
                return false;

            SLMSErrorCode errorCode = SLMSErrorCode.SLMSEC_NO_ERROR;
            int resultCode = 0;
            _msQueue = _msConnecton.CreateQueue(ref errorCode, ref resultCode, queueName);

            m_lastErrorCode = errorCode;
            _lastResultCode = resultCode;
            return _msQueue != null && errorCode == SLMSErrorCode.SLMSEC_NO_ERROR && resultCode == 0;
        }
    }
}
