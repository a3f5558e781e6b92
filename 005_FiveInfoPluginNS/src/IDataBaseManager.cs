/*
 * A WCF service contract that runs SQL text: select returns a string, insert returns an int.
 */
using System.ServiceModel;

namespace FiveInfoPluginNS
{
    [ServiceContract]
    public interface IDataBaseManager
    {
        [OperationContract]
        string executeSelectCommand(string sqlCommandText);

        [OperationContract]
        int executeInsertCommand(string sqlCommandText);
    }
}
