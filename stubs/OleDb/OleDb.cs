// Stand-in for System.Data.OleDb off Windows: Mono has no OLE DB and the Jet/ACE providers have no
// Linux build. The code's SQL runs unchanged on a SQLite database found at the connection string's
// Data Source, through Mono.Data.Sqlite. Only the members that the code calls are here.
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal class OleDbConnection : IDisposable
    {
        internal SqliteConnection sqliteConnection;

        /// <summary>
        /// Keeps Data Source only; Provider, Mode and Persist Security Info mean nothing here.
        /// </summary>
        public OleDbConnection(string sConnectionString)
        {
            DbConnectionStringBuilder csbOleDb = new DbConnectionStringBuilder { ConnectionString = sConnectionString };
            // SQLite opens the file itself, so the backslashes that the code joins paths with
            // become '/'; a missing file fails to open, as it does under Jet.
            string sDataSource = ((string)csbOleDb["Data Source"]).Replace('\\', '/');
            sqliteConnection = new SqliteConnection("Data Source=" + sDataSource + ";FailIfMissing=True");
        }

        public void Open() { sqliteConnection.Open(); }

        public void Close() { sqliteConnection.Close(); }

        public void Dispose() { sqliteConnection.Dispose(); }

        /// <summary>
        /// Lists the tables of the database in a TABLE_NAME column.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            DataTable dtTables = new DataTable();
            new SqliteDataAdapter(new SqliteCommand("SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'table'", sqliteConnection)).Fill(dtTables);
            return dtTables;
        }
    }

    internal static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    internal class OleDbCommand
    {
        public OleDbCommand() { }

        public OleDbCommand(string sCommandText, OleDbConnection cnConnection)
        {
            CommandText = sCommandText;
            Connection = cnConnection;
        }

        public string CommandText { get; set; }

        public OleDbConnection Connection { get; set; }

        public OleDbDataReader ExecuteReader() { return new OleDbDataReader(ToSqlite().ExecuteReader()); }

        internal SqliteCommand ToSqlite() { return new SqliteCommand(CommandText, Connection.sqliteConnection); }
    }

    internal class OleDbDataReader
    {
        private SqliteDataReader sqliteReader;

        internal OleDbDataReader(SqliteDataReader sqliteDataReader) { sqliteReader = sqliteDataReader; }

        public bool Read() { return sqliteReader.Read(); }

        public int GetOrdinal(string sName) { return sqliteReader.GetOrdinal(sName); }

        public object GetValue(int iOrdinal) { return sqliteReader.GetValue(iOrdinal); }
    }

    internal class OleDbDataAdapter
    {
        public OleDbDataAdapter() { }

        public OleDbDataAdapter(OleDbCommand cmdSelect) { SelectCommand = cmdSelect; }

        public OleDbCommand SelectCommand { get; set; }

        public int Fill(DataSet dsTarget, string sTableName) { return new SqliteDataAdapter(SelectCommand.ToSqlite()).Fill(dsTarget, sTableName); }

        public int Fill(DataTable dtTarget) { return new SqliteDataAdapter(SelectCommand.ToSqlite()).Fill(dtTarget); }
    }
}
