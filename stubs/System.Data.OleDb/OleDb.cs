// Stand-in for System.Data.OleDb, whose package works on Windows only: each class hands its calls
// on to System.Data.Odbc, which binds the ? markers by position as OleDb does.
namespace System.Data.OleDb
{
    using System.Data.Odbc;

    public class OleDbFactory
    {
        /// <summary>
        /// Takes the connection string, whereas the library's OleDbFactory.CreateConnection takes
        /// none and gives a connection without one.
        /// </summary>
        public OleDbConnection CreateConnection(string szConnectionString)
        {
            return new OleDbConnection(szConnectionString);
        }
    }

    public class OleDbConnection : IDisposable
    {
        internal OdbcConnection OdbcConnection;

        public OleDbConnection(string szConnectionString)
        {
            OdbcConnection = new OdbcConnection(szConnectionString);
        }

        public void Open()
        {
            OdbcConnection.Open();
        }

        public OleDbCommand CreateCommand()
        {
            OleDbCommand command = new OleDbCommand();
            command.Connection = this;
            return command;
        }

        public void Dispose()
        {
            OdbcConnection.Dispose();
        }
    }

    public class OleDbCommand : IDisposable
    {
        internal OdbcCommand OdbcCommand = new OdbcCommand();
        private OleDbConnection connection;

        public OleDbConnection Connection
        {
            get
            {
                return connection;
            }
            set
            {
                connection = value;
                // A null connection throws NullReferenceException here, while the library's
                // OleDbCommand accepts null.
                OdbcCommand.Connection = value.OdbcConnection;
            }
        }

        public string CommandText
        {
            get
            {
                return OdbcCommand.CommandText;
            }
            set
            {
                OdbcCommand.CommandText = value;
            }
        }

        public OleDbParameterCollection Parameters
        {
            get
            {
                // A new wrapper on each get, whereas the library returns the same collection each
                // time; added parameters still reach the one OdbcCommand.
                return new OleDbParameterCollection(OdbcCommand.Parameters);
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(OdbcCommand.ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            return OdbcCommand.ExecuteNonQuery();
        }

        public void Dispose()
        {
            OdbcCommand.Dispose();
        }
    }

    public class OleDbParameterCollection
    {
        private OdbcParameterCollection parameters;

        internal OleDbParameterCollection(OdbcParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        public void AddWithValue(string szParameterName, object value)
        {
            parameters.AddWithValue(szParameterName, value);
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private OdbcDataReader reader;

        internal OleDbDataReader(OdbcDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public object this[string szName]
        {
            get
            {
                return reader[szName];
            }
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }

    public class OleDbDataAdapter
    {
        private OdbcDataAdapter adapter;

        public OleDbDataAdapter(OleDbCommand command)
        {
            adapter = new OdbcDataAdapter(command.OdbcCommand);
        }

        public int Fill(DataTable dataTable)
        {
            return adapter.Fill(dataTable);
        }
    }
}
