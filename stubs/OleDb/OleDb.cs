// Stand-in for the System.Data.OleDb classes that PdfQue calls, which Mono does not implement.
// Compiled into LabsakPdfClient only when not building on Windows; it hands every call on to
// MariaDB through MySqlConnector. The SQLOLEDB connection string is taken as it is (Provider
// dropped), "?" parameters stay positional, and "SELECT TOP n" is the one rewrite (to LIMIT n).
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal readonly MySqlConnection Connection;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            builder.Remove("Provider");
            Connection = new MySqlConnection(builder.ConnectionString);
        }

        public ConnectionState State
        {
            get { return Connection.State; }
        }

        public void Open()
        {
            Connection.Open();
        }
    }

    public class OleDbParameterCollection
    {
        private readonly MySqlCommand command;

        internal OleDbParameterCollection(MySqlCommand command)
        {
            this.command = command;
        }

        // OLE DB ignores the name and binds by position, so the parameter goes in unnamed.
        public void AddWithValue(string parameterName, object value)
        {
            command.Parameters.Add(new MySqlParameter { Value = value });
        }
    }

    public class OleDbCommand
    {
        internal readonly MySqlCommand Command;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            cmdText = Regex.Replace(cmdText, @"^\s*SELECT\s+TOP\s+(\d+)\s+(.*)$", "SELECT $2 LIMIT $1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Command = new MySqlCommand(cmdText, connection.Connection);
            Parameters = new OleDbParameterCollection(Command);
        }

        public OleDbParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            return Command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return Command.ExecuteScalar();
        }

        // Read whole before it is handed back, so no open reader keeps the connection busy (the
        // SQLOLEDB provider opens another connection for that case).
        public OleDbDataReader ExecuteReader()
        {
            DataTable table = new DataTable();
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(Command))
            {
                adapter.Fill(table);
            }
            return new OleDbDataReader(table.CreateDataReader());
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private readonly DataTableReader reader;

        internal OleDbDataReader(DataTableReader reader)
        {
            this.reader = reader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public void Close()
        {
            reader.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class OleDbDataAdapter
    {
        private readonly OleDbCommand selectCommand;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            this.selectCommand = selectCommand;
        }

        public int Fill(DataSet dataSet)
        {
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(selectCommand.Command))
            {
                return adapter.Fill(dataSet);
            }
        }
    }
}
