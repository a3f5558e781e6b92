using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using SLGraphWrapper;

namespace SLGraphScheduler
{
    /// <summary>
    /// WCF proxy of the graph wrapper service, one per GraphServer connection. The checking,
    /// schedule and request threads share it, so calls and Close go one at a time: Mono's net.tcp
    /// channel does not match concurrent replies to their calls, and a call cut by Close stalls
    /// the wrapper's listener.
    /// </summary>
    class SLGraphWrapperClient : ClientBase<ISLGraphWrapper>
    {
        internal SLGraphWrapperClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        readonly object _callLock = new object();

        internal new void Close()
        {
            lock (_callLock)
                base.Close();
        }

        internal bool OpenSession(string sessionId, int secondsToDeath)
        {
            lock (_callLock)
                return Channel.OpenSession(sessionId, secondsToDeath);
        }

        internal bool UpdateSessionState(string sessionId, int secondsToDeath)
        {
            lock (_callLock)
                return Channel.UpdateSessionState(sessionId, secondsToDeath);
        }

        internal bool ProcessRequest(out string result, string sessionId, string obj, string request)
        {
            lock (_callLock)
                return Channel.ProcessRequest(sessionId, obj, request, out result);
        }
    }
}
