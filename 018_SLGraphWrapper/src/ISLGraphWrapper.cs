using System.ServiceModel;

namespace SLGraphWrapper
{
    /// <summary>
    /// The wrapper's WCF contract, as SLGraphWrapper implements it; 017's SLGraphWrapperClient
    /// calls it through this same type.
    /// </summary>
    [ServiceContract]
    public interface ISLGraphWrapper
    {
        [OperationContract]
        bool OpenSession(string sessionId, int secondsToDeath);

        [OperationContract]
        bool CloseSession(string sessionId);

        [OperationContract]
        bool UpdateSessionState(string sessionId, int secondsToDeath);

        [OperationContract]
        bool ProcessRequest(string sessionId, string obj, string request, out string result);
    }
}
