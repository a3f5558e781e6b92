/*
 * Declares two WCF service contracts: one reads and sets a database file name, the other runs SQL
 * select and insert command text.
 */
using System.ServiceModel;

namespace TeamInfoPluginNS
{
  #region Service interfaces
  [ServiceContract]
  public interface IDataBaseConfig
  {
    [OperationContract]
    void setDataBaseFileName(string fileName);
    [OperationContract]
    string getDataBaseFileName();
  }
  [ServiceContract]
  public interface IDataBaseManager
  {
    [OperationContract]
    string executeSelectCommand(string sqlCommandText);

    [OperationContract]
    int executeInsertCommand(string sqlCommandText);
  }
  #endregion

}
