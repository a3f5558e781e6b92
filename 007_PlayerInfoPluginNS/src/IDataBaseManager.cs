/*
 * Declares two WCF service contracts. One sends SQL command text and gets back a string for
 * selects or an integer for inserts. The other sets and reads a database file name.
 */
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.Security.Principal;

namespace PlayerInfoPluginNS
{
    /// <summary>
    /// IDataBaseManager
    /// </summary>
    [ServiceContract]
    public interface IDataBaseManager
    {
        [OperationContract]
        string executeSelectCommand(string sqlCommandText);

        [OperationContract]
        int executeInsertCommand(string sqlCommandText);
    }

    /// <summary>
    /// IDataBaseConfig
    /// </summary>
    [ServiceContract]
    public interface IDataBaseConfig
    {
        [OperationContract]
        void setDataBaseFileName(string fileName);

        [OperationContract]
        string getDataBaseFileName();
    }
}
