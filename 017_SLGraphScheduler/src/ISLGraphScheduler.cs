using System;
using System.ServiceModel;

namespace SLGraphScheduler
{
    /// <summary>
    /// The scheduler's WCF contract, as SLGraphScheduler implements it: a client opens a session,
    /// keeps it alive with UpdateSessionState and sends XML requests naming their target object.
    /// </summary>
    [ServiceContract]
    public interface ISLGraphScheduler
    {
        [OperationContract]
        bool OpenSession(out Guid sessionId, int secondsToDeath);

        [OperationContract]
        bool CloseSession(Guid sessionId);

        [OperationContract]
        bool UpdateSessionState(Guid sessionId, int secondsToDeath);

        [OperationContract]
        bool ProcessRequest(Guid sessionId, string obj, string request, out string result);
    }
}
