/*
 * Implements the query contract against a SQLite file as a single WCF service instance. Every
 * operation reads the database file name from the registry again, opens a new connection, runs the
 * caller's SQL text as given, and returns XML or an affected-row count. Exceptions are written to
 * a trace source and not rethrown, so callers get an empty string or 0 when something fails. The
 * configuration operations throw NotSupportedException.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;
using System.Data.SQLite;
using System.Data;
using System.IO;
using Microsoft.Win32;

namespace FensaZo
{
    /// <summary>
    /// Single instance mode lets one object serve every call, so _dataBaseFileName is shared across
    /// all requests.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class RalleNiaDataBase : IDataBaseManager, IDataBaseConfig
    {
        /// <summary>
        /// This path is taken under HKEY_LOCAL_MACHINE.
        /// </summary>
        static readonly string s_path_Reg_ApplSettings = @"Software\PrivaDor-Nsk\HockeyDataBase\";
        private string _dataBaseFileName = string.Empty;
        private readonly TraceSource _traceSrc = new TraceSource("ServiceTraceSource");

        /// <summary>
        /// CreateSubKey opens the key and creates it if it is missing. If the key exists but has no
        /// value, the name becomes empty. If the registry access throws, the error is only traced
        /// and _dataBaseFileName keeps the value from an earlier call.
        /// </summary>
        private void LoadDatabaseFileName()
        {
            try
            {
                using (RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(s_path_Reg_ApplSettings))
                {
                    _dataBaseFileName = (string)rk.GetValue("DataBaseFileName", string.Empty);
                }
            }
            catch (Exception e)
            {
                _traceSrc.TraceEvent(TraceEventType.Error, 1, string.Format("Unable to load database file name from registry. {0}.", e.ToString()));
            }
        }

        public RalleNiaDataBase()
        {
        }
        /// <summary>
        /// Loads the result into a DataTable named ResultTable and returns its WriteXml output,
        /// with one ResultTable element per row. An empty name or any failure returns an empty
        /// string.
        /// </summary>
        public string executeSelectCommandResTable(string sqlCommandText)
        {
            try
            {
                LoadDatabaseFileName();
                if (!string.IsNullOrEmpty(_dataBaseFileName))
                {
                    using (SQLiteConnection connection = new SQLiteConnection(string.Format("Data Source={0}", _dataBaseFileName)))
                    {
                        connection.Open();
                        using (SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(sqlCommandText, connection))
                        using (DataTable dataTable = new DataTable("ResultTable"))
                        {
                            dataAdapter.Fill(dataTable);
                            using (StringWriter writer = new StringWriter())
                            {
                                dataTable.WriteXml(writer);
                                return writer.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _traceSrc.TraceEvent(TraceEventType.Error, 1, string.Format("Exception during executeSelectCommandResTable. Command: {0}. exception: {1}.", sqlCommandText, e.ToString()));
            }

            return string.Empty;
        }
        /// <summary>
        /// Fills an unnamed DataSet and returns GetXml, so the rows come out as Table elements
        /// under the NewDataSet root, without a schema. An empty name or any failure returns an
        /// empty string.
        /// </summary>
        public string executeSelectCommand(string sqlCommandText)
        {
            try
            {
                LoadDatabaseFileName();

                if (!string.IsNullOrEmpty(_dataBaseFileName))
                {
                    using (SQLiteConnection connection = new SQLiteConnection(String.Format("Data Source={0}", _dataBaseFileName)))
                    {
                        connection.Open();

                        using (SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(sqlCommandText, connection)) 
                        using (DataSet dataSet = new DataSet())
                        {
                            dataAdapter.Fill(dataSet);
                            return dataSet.GetXml();
                        }
                    }
                }
            }
			catch (Exception e)
            {
                _traceSrc.TraceEvent(TraceEventType.Error, 1, string.Format("Exception during executeSelectCommand. Command: {0}. exception: {1}.", sqlCommandText, e.ToString()));
            }
            
            return string.Empty;
        }
        /// <summary>
        /// Runs any non-query statement, not only inserts, and returns the count from
        /// ExecuteNonQuery.
        /// </summary>
        public int executeInsertCommand(string sqlCommandText)
        {
            try
            {
                LoadDatabaseFileName();

                if (!string.IsNullOrEmpty(_dataBaseFileName))
                {
                    using (SQLiteConnection connection = new SQLiteConnection(String.Format("Data Source={0}", _dataBaseFileName)))
                    {
                        connection.Open();
                        using (SQLiteCommand command = new SQLiteCommand())
                        {
                            command.Connection = connection;
                            command.CommandText = sqlCommandText;

                            return command.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _traceSrc.TraceEvent(TraceEventType.Error, 1, string.Format("Exception during executeInsertCommand. Command: {0}. exception: {1}.", sqlCommandText, e.ToString()));
            }

            // This 0 is returned both on failure and when no file name is set, so the caller
            // cannot tell these apart from a statement that changed no rows.
            return 0;
        }

        /// <summary>
        /// The configuration contract is not implemented here; the database file name comes only
        /// from the registry.
        /// </summary>
        public void setDataBaseFileName(string fileName)
        {
            throw new NotSupportedException();
        }

        public string getDataBaseFileName()
        {
            throw new NotSupportedException();
        }
    }
}
