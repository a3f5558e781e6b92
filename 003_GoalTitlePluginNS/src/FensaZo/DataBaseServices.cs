/*
 * Declares two WCF service contracts: one stores and returns a database file name, and the other
 * runs SQL command text, returning a string for selects and an int for inserts.
 */
using System.ServiceModel;

namespace FensaZo
{
    [ServiceContractAttribute()]
    public interface IDataBaseConfig
    {
        [OperationContractAttribute()]
        void setDataBaseFileName(string fileName);

        [OperationContractAttribute()]
        string getDataBaseFileName();
    }

    [ServiceContractAttribute()]
    public interface IDataBaseManager
    {
        [OperationContractAttribute()]
        string executeSelectCommand(string sqlCommandText);

        [OperationContractAttribute()]
        int executeInsertCommand(string sqlCommandText);
    }
}
