/*
 * Declares the data-access contract used to run stored procedures: calls that return a DataSet, a
 * single object, nothing, or a SqlDataReader, plus direct connection access. Most calls take a
 * DatabaseConnectionEnum key choosing the connection, and a command timeout that defaults to 30
 * seconds.
 */
using System.Data;
using System.Data.SqlClient;
using static Fenrario.Trinity.Common.Configuration.DatabaseConnections;

namespace Fenrario.Trinity.Server.Common.Data
{
    public interface ISqlDataAccess
    {
        SqlConnection GetSqlConnection(DatabaseConnectionEnum connectionKey);

        /// <summary>
        /// default(DatabaseConnectionEnum) is the enum's zero value, so omitting the key selects
        /// whichever member has value 0.
        /// </summary>
        DataSet StoredProcedureQuery(string procedureName, DatabaseConnectionEnum connectionKey = default(DatabaseConnectionEnum), int commandTimeoutSeconds = 30);

        /// <summary>
        /// The out sqlCommand hands back the command that ran, so the caller can inspect its
        /// parameters afterwards; this overload takes no connection key.
        /// </summary>
        DataSet StoredProcedureQuery(string procedureName, SqlParameter[] parameters, out SqlCommand sqlCommand, int commandTimeoutSeconds = 30);

        DataSet StoredProcedureQuery(string procedureName, SqlParameter[] parameters, DatabaseConnectionEnum connectionKey = default(DatabaseConnectionEnum), int commandTimeoutSeconds = 30);

        DataSet StoredProcedureQuery(string procedureName, SqlParameter[] parameters, DatabaseConnectionEnum connectionKey, out SqlCommand sqlCommand, int commandTimeoutSeconds = 30);

        object StoredProcedureScalarQuery(string procedureName, SqlParameter[] parameters, DatabaseConnectionEnum connectionKey = default(DatabaseConnectionEnum), int commandTimeoutSeconds = 30);

        object StoredProcedureScalarFromReturnQuery(string procedureName, SqlParameter[] parameters, DatabaseConnectionEnum connectionKey = default(DatabaseConnectionEnum), int commandTimeoutSeconds = 30);

        void StoredProcedureNonQuery(string procedureName, SqlParameter[] parameters, DatabaseConnectionEnum connectionKey = default(DatabaseConnectionEnum), int commandTimeoutSeconds = 30);

        /// <summary>
        /// A SqlDataReader reads only while its connection stays open, so the caller must finish
        /// with the reader and dispose it.
        /// </summary>
        SqlDataReader StoredProcedureDataReader(string procedureName, SqlParameter[] parameters, DatabaseConnectionEnum connectionKey = default(DatabaseConnectionEnum), int commandTimeoutSeconds = 30);
    }
}
