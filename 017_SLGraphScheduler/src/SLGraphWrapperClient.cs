using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using SLGraphWrapper;

namespace SLGraphScheduler
{
    /// <summary>
    /// WCF proxy of the graph wrapper service, one per GraphServer connection.
    /// </summary>
    class SLGraphWrapperClient : ClientBase<ISLGraphWrapper>
    {
        internal SLGraphWrapperClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        internal bool OpenSession(string sessionId, int secondsToDeath)
        {
            return Channel.OpenSession(sessionId, secondsToDeath);
        }

        internal bool UpdateSessionState(string sessionId, int secondsToDeath)
        {
            return Channel.UpdateSessionState(sessionId, secondsToDeath);
        }

        internal bool ProcessRequest(out string result, string sessionId, string obj, string request)
        {
            return Channel.ProcessRequest(sessionId, obj, request, out result);
        }
    }
}
