/*
 * Declares two WCF service contracts: one that takes raw SQL command text, and one that stores and
 * returns a database file name.
 */
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel.Configuration;

namespace FensaZo
{
    [ServiceContract()]
    public interface IDataBaseManager
    {
        /// <summary>
        /// Select results come back as a single string, while inserts return an int.
        /// </summary>
        [OperationContract]
        string executeSelectCommand(string sqlCommandText);

        [OperationContract()]
        int executeInsertCommand(string sqlCommandText);
    }

    [ServiceContract()]
    public interface IDataBaseConfig
    {
        [OperationContract()]
        void setDataBaseFileName(string fileName);

        [OperationContract()]
        string getDataBaseFileName();
    }
}
