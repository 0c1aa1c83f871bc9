using System;
using System.Data;
using System.Data.SqlClient;
using Fenrario.Trinity.Common.Configuration;
using static Fenrario.Trinity.Common.Configuration.DatabaseConnections;

namespace Fenrario.Trinity.Server.Common.Data
{
    /// <summary>
    /// Data access class to connect to the database.
    /// Contains the required instance and static methods for performing database operations.
    /// </summary>
    public class SqlDataAccess : ISqlDataAccess
    {
        /// <summary>
        /// Private so that the only default instance is the static one below.
        /// </summary>
        private SqlDataAccess()
        {
        }

        /// <summary>
        /// Data access class to connect to the database.
        /// </summary>
        /// <remarks>Provides the required instance and static methods for performing database operations.</remarks>
        private static ISqlDataAccess instance = new SqlDataAccess();

        /// <summary>
        /// Gets or sets data access instance
        /// </summary>
        public static ISqlDataAccess Instance
        {
            get
            {
                return instance;
            }

            // Replaces the shared instance for every caller in the process, so it should be set
            // before any data access starts.
            set
            {
                instance = value;
            }
        }

        /// <summary>
        /// Gets the SqlConnection
        /// </summary>
        /// <param name="connectionKey">The connection key</param>
        /// <returns>SQL connection</returns>
        public SqlConnection GetSqlConnection(DatabaseConnectionEnum connectionKey)
        {
            try
            {
                // A missing or empty connection string fails here, not later on Open.
                string connectionString = ConfigurationManager.ConnectionString(connectionKey);
                if (!string.IsNullOrEmpty(connectionString))
                {
                    return new SqlConnection(connectionString);
                }

                throw new ApplicationException("Unable to create SqlConnection!");
            }
            catch (Exception ex)
            {
                // Every failure, including the one thrown just above, ends up wrapped in one outer
                // ApplicationException.
                throw new ApplicationException("Unable to create SqlConnection!", ex);
            }
        }

        /// <summary>
        /// Query a Stored Procedure
        /// </summary>
        /// <param name="procedureName">Procedure Name</param>
        /// <param name="connectionKey">The connection key</param>
        /// <param name="commandTimeoutSeconds">the command timeout in seconds</param>
        /// <returns>Query result</returns>
        public DataSet StoredProcedureQuery(string procedureName, DatabaseConnectionEnum connectionKey = DatabaseConnectionEnum.TrinityDb, int commandTimeoutSeconds = 30)
        {
            // No parameters are sent; the call goes through the overload that accepts a null
            // array.
            return this.StoredProcedureQuery(procedureName, null, connectionKey, commandTimeoutSeconds);
        }

        /// <summary>
        /// Query a Stored Procedure
        /// </summary>
        /// <param name="procedureName">Name of Stored Procedure</param>
        /// <param name="parameters">Parameters of Stored Procedure</param>
        /// <param name="sqlCommand">The SQL command.</param>
        /// <param name="commandTimeoutSeconds">The command timeout in seconds</param>
        /// <returns>Query result</returns>
        public DataSet StoredProcedureQuery(string procedureName, SqlParameter[] parameters, out SqlCommand sqlCommand, int commandTimeoutSeconds = 30)
        {
            return this.StoredProcedureQuery(procedureName, parameters, DatabaseConnectionEnum.TrinityDb, out sqlCommand, commandTimeoutSeconds);
        }

        /// <summary>
        /// Query a Stored Procedure
        /// </summary>
        /// <param name="procedureName">Name of Stored Procedure</param>
        /// <param name="parameters">Parameters of Stored Procedure</param>
        /// <param name="connectionKey">The connection key</param>
        /// <param name="commandTimeoutSeconds">the command timeout in seconds</param>
        /// <returns>Query result</returns>
        public DataSet StoredProcedureQuery(string procedureName, SqlParameter[] parameters, DatabaseConnectionEnum connectionKey = DatabaseConnectionEnum.TrinityDb, int commandTimeoutSeconds = 30)
        {
            // The command is needed only to satisfy the out overload and is discarded.
            SqlCommand command;
            return this.StoredProcedureQuery(procedureName, parameters, connectionKey, out command, commandTimeoutSeconds);
        }

        /// <summary>
        /// Query a Stored Procedure
        /// </summary>
        /// <param name="procedureName">Name of Stored Procedure</param>
        /// <param name="parameters">Parameters of Stored Procedure</param>
        /// <param name="connectionKey">The connection key</param>
        /// <param name="sqlCommand">The sql command</param>
        /// <param name="commandTimeoutSeconds">The command timeout in seconds</param>
        /// <returns>Query result</returns>
        public DataSet StoredProcedureQuery(string procedureName, SqlParameter[] parameters, DatabaseConnectionEnum connectionKey, out SqlCommand sqlCommand, int commandTimeoutSeconds = 30)
        {
            DataSet retValue = new DataSet();

            try
            {
                // The connection is not opened here; SqlDataAdapter.Fill opens and closes it
                // itself when it finds it closed.
                using (SqlConnection sqlConnection = this.GetSqlConnection(connectionKey))
                {
                    sqlCommand = new SqlCommand(procedureName) { CommandType = CommandType.StoredProcedure, CommandTimeout = commandTimeoutSeconds };
                    
                    if (parameters != null)
                    {
                        // The SqlParameter objects are attached to this command, so the same array
                        // cannot be passed to another command while this one holds them.
                        sqlCommand.Parameters.AddRange(parameters);
                    }

                    sqlCommand.Connection = sqlConnection;

                    SqlDataAdapter adapter = new SqlDataAdapter(sqlCommand);
                    adapter.Fill(retValue);

                    // The using block also disposes the connection, so this close is not the only
                    // cleanup.
                    sqlConnection.Close();
                }
            }
            catch (SqlException ex)
            {
                // Error numbers above 50000 are user errors raised by the procedures and go out as
                // TrinityDataAccessException; system errors are rethrown unchanged.
                if (ex.Number > 50000)
                {
                    throw new TrinityDataAccessException(ex.Message, null, ex);
                }

                throw;
            }

            // A procedure that returns no result set gives an empty DataSet, never null.
            return retValue;
        }

        /// <summary>
        /// Query a Stored Procedure to retrieve a single value
        /// </summary>
        /// <param name="procedureName">Procedure Name</param>
        /// <param name="parameters">Parameters of Stored Procedure</param>
        /// <param name="connectionKey">The connection key</param>
        /// <param name="commandTimeoutSeconds">the command timeout in seconds</param>
        /// <returns>Single value result</returns>
        public object StoredProcedureScalarQuery(string procedureName, SqlParameter[] parameters, DatabaseConnectionEnum connectionKey = DatabaseConnectionEnum.TrinityDb, int commandTimeoutSeconds = 30)
        {
            object retValue;

            // Unlike the query method, a SqlException raised while opening is not wrapped and
            // escapes as a raw SqlException.
            using (SqlConnection sqlConnection = this.GetSqlConnection(connectionKey))
            {
                SqlCommand cmd = new SqlCommand(procedureName) { CommandType = CommandType.StoredProcedure, CommandTimeout = commandTimeoutSeconds };

                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }

                cmd.Connection = sqlConnection;

                sqlConnection.Open();

                try
                {
                    // Returns null when there are no rows and DBNull when the first column is
                    // NULL.
                    retValue = cmd.ExecuteScalar();
                }
                catch (SqlException ex)
                {
                    if (ex.Number > 50000)
                    {
                        throw new TrinityDataAccessException(ex.Message, null, ex);
                    }

                    throw;
                }

                sqlConnection.Close();
            }

            return retValue;
        }

        /// <summary>
        /// Query a Stored Procedure to retrieve a single value from the Return
        /// </summary>
        /// <param name="procedureName">Procedure Name</param>
        /// <param name="parameters">Parameters of Stored Procedure</param>
        /// <param name="connectionKey">The connection key</param>
        /// <param name="commandTimeoutSeconds">the command timeout in seconds</param>
        /// <returns>The object</returns>
        public object StoredProcedureScalarFromReturnQuery(string procedureName, SqlParameter[] parameters, DatabaseConnectionEnum connectionKey = DatabaseConnectionEnum.TrinityDb, int commandTimeoutSeconds = 30)
        {
            object retValue;

            using (SqlConnection sqlConnection = this.GetSqlConnection(connectionKey))
            {
                SqlCommand cmd = new SqlCommand(procedureName) { CommandType = CommandType.StoredProcedure, CommandTimeout = commandTimeoutSeconds, Connection = sqlConnection };

                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }

                // The RETURN value of the procedure is read through an extra parameter added after
                // the caller's ones.
                SqlParameter returnParam = new SqlParameter("@RETURN_VALUE", SqlDbType.Int) { Direction = ParameterDirection.ReturnValue };
                cmd.Parameters.Add(returnParam);

                sqlConnection.Open();

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    if (ex.Number > 50000)
                    {
                        throw new TrinityDataAccessException(ex.Message, null, ex);
                    }

                    throw;
                }

                sqlConnection.Close();
                // Read after execution; the value is only filled once the command has finished.
                retValue = returnParam.Value;
            }

            return retValue;
        }

        /// <summary>
        /// Query a Stored Procedure where no data is returned
        /// </summary>
        /// <param name="procedureName">Procedure Name</param>
        /// <param name="parameters">Parameters of Stored Procedure</param>
        /// <param name="connectionKey">The connection key</param>
        /// <param name="commandTimeoutSeconds">the command timeout in seconds</param>
        public void StoredProcedureNonQuery(string procedureName, SqlParameter[] parameters, DatabaseConnectionEnum connectionKey = DatabaseConnectionEnum.TrinityDb, int commandTimeoutSeconds = 30)
        {
            using (SqlConnection sqlConnection = this.GetSqlConnection(connectionKey))
            {
                SqlCommand cmd = new SqlCommand(procedureName) { CommandType = CommandType.StoredProcedure, CommandTimeout = commandTimeoutSeconds };
                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }

                cmd.Connection = sqlConnection;

                sqlConnection.Open();

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    if (ex.Number > 50000)
                    {
                        throw new TrinityDataAccessException(ex.Message, null, ex);
                    }

                    throw;
                }

                sqlConnection.Close();
            }
        }

        /// <summary>
        /// Query a Stored Procedure and retrieve a DataReader
        /// </summary>
        /// <param name="procedureName">Procedure Name</param>
        /// <param name="parameters">Parameters of Stored Procedure</param>
        /// <param name="connectionKey">The connection key</param>
        /// <param name="commandTimeoutSeconds">the command timeout in seconds</param>
        /// <returns>Result of Procedure</returns>
        public SqlDataReader StoredProcedureDataReader(string procedureName, SqlParameter[] parameters, DatabaseConnectionEnum connectionKey = DatabaseConnectionEnum.TrinityDb, int commandTimeoutSeconds = 30)
        {
            // Not in a using block, because the reader returned below owns the connection.
            SqlConnection sqlConnection = this.GetSqlConnection(connectionKey);
            SqlCommand cmd = new SqlCommand(procedureName) { CommandType = CommandType.StoredProcedure, CommandTimeout = commandTimeoutSeconds };

            if (parameters != null)
            {
                cmd.Parameters.AddRange(parameters);
            }

            cmd.Connection = sqlConnection;

            sqlConnection.Open();

            try
            {
                // CloseConnection makes the connection close when the caller disposes the reader,
                // so the caller must always dispose it.
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException ex)
            {
                // No reader owns the connection opened above, so it is closed here.
                sqlConnection.Close();
                if (ex.Number > 50000)
                {
                    throw new TrinityDataAccessException(ex.Message, null, ex);
                }

                throw;
            }
        }
    }
}
