/*
 * A WCF service contract for setting and reading a database file name.
 */
using System.ServiceModel;

namespace FiveInfoPluginNS
{
    [ServiceContract]
    public interface IDataBaseConfig
    {
        [OperationContract]
        void setDataBaseFileName(string fileName);

        [OperationContract]
        string getDataBaseFileName();
    }
}
