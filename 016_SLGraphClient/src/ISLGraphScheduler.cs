using System;
using System.ServiceModel;

namespace SLGraphClient
{
    /// <summary>
    /// The scheduler service's contract as the client calls it (the service's copy is in
    /// SLGraphScheduler): contract name ISLGraphScheduler in the default namespace.
    /// </summary>
    [ServiceContract(Name = "ISLGraphScheduler")]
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
