/*
 * Declares two WCF service contracts: one runs SQL text and returns the result as a string or an
 * affected-row count, and the other sets and reads a database file name.
 */
using System.ServiceModel;

namespace FensaZo
{
    // SERVICE CONTRACT
    //
    [ServiceContract]
    public interface IDataBaseManager
    {
        [OperationContract]
        string executeSelectCommandResTable(string sqlCommandText);
        [OperationContract]
        string executeSelectCommand(string sqlCommandText);
        [OperationContract]
        int executeInsertCommand(string sqlCommandText);    
    }

    [ServiceContract]
    public interface IDataBaseConfig
    {
        [OperationContract]
        void setDataBaseFileName(string fileName);
        [OperationContract]
        string getDataBaseFileName();
    }
}
