/*
 * Runs SQL against a connection string. Each helper opens its own SqlConnection, adds the given
 * parameters, runs the command as text or, when isStoredProc is set, as a stored procedure, and
 * disposes the connection before returning. GetReaderFromSql instead hands the open connection to
 * the caller through its reader. The session overload of GetScalarFromSql runs on a connection and
 * transaction that belong to an NHibernate session. GetDataSetFromSql reads inside a transaction
 * with a chosen isolation level.
 */
using System;
using System.Data.SqlClient;
using System.Data;


namespace DMTransferClient {
    static public class DBUtils {
        /// <summary>
        /// Returns an unopened connection; the caller opens it and must dispose of it.
        /// </summary>
        static public SqlConnection GetConnection(string connectionString) {
            return new SqlConnection(connectionString);
        }

        /// <summary>
        /// Returns an open reader; its connection closes only when the reader is closed. Callers
        /// must close it, also on error, or the connection stays open. If the query itself fails,
        /// the connection is closed here before the error is thrown on.
        /// </summary>
        static public IDataReader GetReaderFromSql(string connectionString,string sql,bool isStoredProc,params SqlParameter[] parameters) { 
            SqlConnection con = GetConnection(connectionString);
            con.Open();
            SqlCommand cmd = new SqlCommand(sql,con);
            if(isStoredProc) {
                cmd.CommandType = CommandType.StoredProcedure;
            }
            foreach (SqlParameter sp in parameters) {
                cmd.Parameters.Add(sp);
            }
            try {
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            } catch {
                con.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Runs a stored procedure and returns its return value, which is read from the added
        /// "retVal" return-value parameter and not from ExecuteScalar's result. A NULL value gives
        /// default(T); any other value is cast to T, which throws InvalidCastException when T is
        /// not the returned type.
        /// </summary>
        static public T GetScalarFromFunction<T>(string connectionString,string function,params SqlParameter[] parameters) {
            T retVal = default(T);
            using(SqlConnection con = GetConnection(connectionString)) {
                con.Open();
                using(SqlCommand com = new SqlCommand()) {
                    com.Connection = con;
                    com.CommandText = function;
                    com.CommandType = CommandType.StoredProcedure;

                    foreach (SqlParameter sp in parameters) {
                        com.Parameters.Add(sp);
                    }
                    com.Parameters.Add("retVal",SqlDbType.UniqueIdentifier);
                    com.Parameters["retVal"].Direction = ParameterDirection.ReturnValue;
                    com.ExecuteScalar();
                    object res = com.Parameters["retVal"].Value;
                    if(res != DBNull.Value) {
                        retVal = (T)res;
                    }
                }
                con.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Returns the first column of the first row. No rows (null) and a NULL value (DBNull) both
        /// give default(T), for example 0 for int. The cast unboxes, so T must match the column
        /// type exactly: an int column read as long throws InvalidCastException.
        /// </summary>
        static public T GetScalarFromSql<T>(string connectionString,string sql,bool isStoredProc,params SqlParameter[] parameters) {
            T retVal = default(T);
            using(SqlConnection con = GetConnection(connectionString)) {
                con.Open();
                using(SqlCommand com = new SqlCommand()) {
                    com.Connection = con;
                    com.CommandText = sql;
                    if(isStoredProc) {
                        com.CommandType = CommandType.StoredProcedure;
                    }

                    foreach (SqlParameter sp in parameters) {
                        com.Parameters.Add(sp);
                    }
                    object ret = com.ExecuteScalar();
                    if(ret != null && ret != DBNull.Value) {
                        retVal = (T)ret;
                    }
                }
                con.Close();
            }

            return retVal;
        }

        /// <summary>
        /// The same on the session's connection, inside its transaction, so that the rows written in
        /// that transaction are seen rather than waited on.
        /// </summary>
        static public T GetScalarFromSql<T>(NHibernate.ISession session,string sql,params SqlParameter[] parameters) {
            T retVal = default(T);
            // The command uses the session's own connection, which stays open and belongs to the
            // session; only the command is disposed here.
            using(var com = session.Connection.CreateCommand()) {
                // SqlClient will not run a command on a connection with a pending local
                // transaction unless the command is tied to that transaction; Enlist ties it.
                NHibernate.SessionExtensions.GetCurrentTransaction(session).Enlist(com);
                com.CommandText = sql;
                com.Parameters.AddRange(parameters);
                object ret = com.ExecuteScalar();
                if(ret != null && ret != DBNull.Value) {
                    retVal = (T)ret;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns ExecuteNonQuery's count of affected rows, which is -1 for statements other than
        /// INSERT, UPDATE and DELETE, or when NOCOUNT is on.
        /// </summary>
        static public int Execute(string connectionString,string sql,bool isStoredProc,params SqlParameter[] parameters) {
            int recs = 0;
            using (SqlConnection con = GetConnection(connectionString)) {
                con.Open();
                using (SqlCommand com = new SqlCommand()) {
                    com.Connection = con;
                    com.CommandText = sql;
                    if (isStoredProc) {
                        com.CommandType = CommandType.StoredProcedure;
                    }
                    foreach (SqlParameter sp in parameters) {
                        com.Parameters.Add(sp);
                    }
                    recs = com.ExecuteNonQuery(); 
                }
                con.Close();
            }
            return recs;
        }

        static public DataTable GetDataTableFromSql(string connectionString,string sql,bool isStoredProc,params SqlParameter[] parameters) {
            DataTable dt = null;
            using (SqlConnection con = GetConnection(connectionString)) {
                con.Open();
                using (SqlCommand com = new SqlCommand()) {
                    com.Connection = con;
                    com.CommandText = sql;
                    if (isStoredProc) {
                        com.CommandType = CommandType.StoredProcedure;
                    }
                    foreach (SqlParameter sp in parameters) {
                        com.Parameters.Add(sp);
                    }
                    // The connection is already open, so Fill leaves it open, and the using block
                    // closes it.
                    using (SqlDataAdapter adap = new SqlDataAdapter(com)) {
                        dt = new DataTable();
                        adap.Fill(dt);
                    }
                }
                con.Close();
            }
            return dt;
        }

        /// <summary>
        /// Reads at read committed isolation when the caller passes no isolation level.
        /// </summary>
        static public DataSet GetDataSetFromSql(string connectionString,string sql,bool isStoredProc,params SqlParameter[] parameters) {
            return GetDataSetFromSql(connectionString, sql, isStoredProc, IsolationLevel.ReadCommitted, parameters);
        }

        static public DataSet GetDataSetFromSql(string connectionString, string sql, bool isStoredProc, IsolationLevel isolationLevel, params SqlParameter[] parameters)
        {
            DataSet ds = null;
            using (SqlConnection con = GetConnection(connectionString))
            {
                con.Open();
                // Every command on a connection with an open transaction must carry that
                // transaction, which is why com.Transaction is set below.
                using (SqlTransaction tr = con.BeginTransaction(isolationLevel))
                {
                    using (SqlCommand com = new SqlCommand())
                    {
                        com.Connection = con;
                        com.Transaction = tr;
                        com.CommandText = sql;
                        if (isStoredProc)
                        {
                            com.CommandType = CommandType.StoredProcedure;
                        }
                        foreach (SqlParameter sp in parameters)
                        {
                            com.Parameters.Add(sp);
                        }
                        using (SqlDataAdapter adap = new SqlDataAdapter(com))
                        {
                            ds = new DataSet();
                            // Each result set becomes one table, starting at Tables[0]; a query
                            // that returns no rows still gives an empty table.
                            adap.Fill(ds);
                        }

                        // Commits after the fill; if Fill throws, disposing the uncommitted
                        // transaction rolls it back.
                        tr.Commit();
                    }
                }
                con.Close();
            }
            return ds;
        }
    }
}
