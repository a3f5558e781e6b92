// Stand-in for the Community.CsharpSqlite.SQLiteClient ADO.NET classes, which no registry serves.
// A thin adapter that hands every call on to System.Data.SQLite; only the members the callers use.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace Community.CsharpSqlite.SQLiteClient
{
    /// <summary>
    /// Takes the connection string form "Version=3, uri=file:PATH"; the file is created on Open
    /// when missing.
    /// </summary>
    public class SqliteConnection : IDisposable
    {
        internal readonly SQLiteConnection Inner;

        public SqliteConnection(string connectionString)
        {
            SQLiteConnectionStringBuilder b = new SQLiteConnectionStringBuilder();
            b.DataSource = FileOf(connectionString);
            Inner = new SQLiteConnection(b.ToString());
        }

        /// <summary>
        /// The path is everything after "uri=file:", so it may hold commas.
        /// </summary>
        internal static string FileOf(string connectionString)
        {
            const string uri = "uri=file:";
            int n = connectionString.IndexOf(uri, StringComparison.OrdinalIgnoreCase);
            if (n < 0)
                throw new ArgumentException("The connection string has no uri=file: part.", "connectionString");
            return connectionString.Substring(n + uri.Length).Trim();
        }

        public ConnectionState State
        {
            get { return Inner.State; }
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }

        public SqliteCommand CreateCommand()
        {
            return new SqliteCommand(null, this);
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public class SqliteParameter
    {
        public SqliteParameter(string parameterName, DbType dbType)
        {
            ParameterName = parameterName;
            DbType = dbType;
        }

        public string ParameterName { get; set; }
        public DbType DbType { get; set; }
        public object Value { get; set; }
    }

    public class SqliteParameterCollection
    {
        private readonly List<SqliteParameter> _items = new List<SqliteParameter>();

        public SqliteParameter Add(SqliteParameter parameter)
        {
            _items.Add(parameter);
            return parameter;
        }

        public SqliteParameter this[string parameterName]
        {
            get
            {
                SqliteParameter p = _items.Find(x => String.Equals(x.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
                if (p == null)
                    throw new IndexOutOfRangeException("No parameter " + parameterName);
                return p;
            }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public void Clear()
        {
            _items.Clear();
        }

        internal IEnumerable<SqliteParameter> Items
        {
            get { return _items; }
        }
    }

    /// <summary>
    /// The parameters are bound afresh on each execution, with null sent as NULL.
    /// </summary>
    public class SqliteCommand : IDisposable
    {
        private readonly SqliteConnection _connection;

        public SqliteCommand(string commandText, SqliteConnection connection)
        {
            CommandText = commandText;
            _connection = connection;
            Parameters = new SqliteParameterCollection();
        }

        public string CommandText { get; set; }
        public SqliteParameterCollection Parameters { get; private set; }

        private SQLiteCommand Build()
        {
            SQLiteCommand c = _connection.Inner.CreateCommand();
            c.CommandText = CommandText;
            foreach (SqliteParameter p in Parameters.Items)
            {
                SQLiteParameter sp = new SQLiteParameter(p.ParameterName, p.DbType);
                sp.Value = p.Value ?? DBNull.Value;
                c.Parameters.Add(sp);
            }
            return c;
        }

        public int ExecuteNonQuery()
        {
            using (SQLiteCommand c = Build())
                return c.ExecuteNonQuery();
        }

        /// <summary>
        /// The first column of the first row, typed as the reader types it; null without rows.
        /// </summary>
        public object ExecuteScalar()
        {
            using (SqliteDataReader r = ExecuteReader())
                return r.Read() ? r[0] : null;
        }

        public SqliteDataReader ExecuteReader()
        {
            SQLiteCommand c = Build();
            return new SqliteDataReader(c, c.ExecuteReader());
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Values are typed by what they hold (integer, real, text, blob or NULL), not by the declared
    /// type, which System.Data.SQLite would apply (it cuts values of INT columns to 32 bits).
    /// Integers of columns declared exactly INT or INTEGER (any case) come back as Int32 when they
    /// fit, all other integers as Int64.
    /// </summary>
    public class SqliteDataReader : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteDataReader _reader;

        internal SqliteDataReader(SQLiteCommand command, SQLiteDataReader reader)
        {
            _command = command;
            _reader = reader;
        }

        public int FieldCount
        {
            get { return _reader.FieldCount; }
        }

        public bool Read()
        {
            return _reader.Read();
        }

        public string GetName(int i)
        {
            return _reader.GetName(i);
        }

        public string GetDataTypeName(int i)
        {
            return _reader.GetDataTypeName(i);
        }

        public object this[int i]
        {
            get
            {
                switch (_reader.GetFieldAffinity(i))
                {
                    case TypeAffinity.Null:
                        return DBNull.Value;
                    case TypeAffinity.Int64:
                        long v = _reader.GetInt64(i);
                        string t = _reader.GetDataTypeName(i);
                        if ((String.Equals(t, "int", StringComparison.OrdinalIgnoreCase) || String.Equals(t, "integer", StringComparison.OrdinalIgnoreCase))
                            && v >= Int32.MinValue && v <= Int32.MaxValue)
                            return (int)v;
                        return v;
                    case TypeAffinity.Double:
                        return _reader.GetDouble(i);
                    case TypeAffinity.Text:
                        return _reader.GetString(i);
                    default:
                        return _reader.GetValue(i);
                }
            }
        }

        public object this[string name]
        {
            get { return this[_reader.GetOrdinal(name)]; }
        }

        public int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++)
                values[i] = this[i];
            return n;
        }

        public void Close()
        {
            _reader.Close();
        }

        public void Dispose()
        {
            _reader.Dispose();
            _command.Dispose();
        }
    }
}
