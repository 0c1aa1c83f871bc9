/*
 * Wraps the application-state procedures on the Default connection. The per-application and
 * overview variants of each read call the same procedure. The overviews use the SqlDataAccess
 * overload without a parameter array, while the others send @appName.
 */
using System.Data;
using Fenrario.Trinity.Common.Configuration;
using Fenrario.Trinity.Server.Common.Data;

namespace Fenrario.Trinity.Server.Common.Services
{
  public class SystemStateData
  {
    /// <summary>
    /// appState is a byte. TrinityServiceBase writes 0, which SystemStateLogic reads back as
    /// "operating".
    /// </summary>
    public static void UpdateAppState(string appName, byte appState, string comment = null)
    {
      var parameters = new[]
      {
        new System.Data.SqlClient.SqlParameter("@appName", appName),
        new System.Data.SqlClient.SqlParameter("@appState", appState),
        new System.Data.SqlClient.SqlParameter("@comment", comment)
      };

      SqlDataAccess.Instance.StoredProcedureNonQuery("[UpdateAppState]", parameters, DatabaseConnections.DatabaseConnectionEnum.Default);
    }

    public static DataSet GetAppState(string appName)
    {
      var parameters = new[]
      {
        new System.Data.SqlClient.SqlParameter("@appName", appName)
      };

      return SqlDataAccess.Instance.StoredProcedureQuery("[GetAppState]", parameters, DatabaseConnections.DatabaseConnectionEnum.Default);
    }

    public static DataSet GetAppStateOverview()
    {
      return SqlDataAccess.Instance.StoredProcedureQuery("[GetAppState]", DatabaseConnections.DatabaseConnectionEnum.Default);
    }

    public static DataSet GetAppStateHistory(string appName)
    {
      var parameters = new[]
      {
        new System.Data.SqlClient.SqlParameter("@appName", appName)
      };

      return SqlDataAccess.Instance.StoredProcedureQuery("[GetAppStateHistory]", parameters, DatabaseConnections.DatabaseConnectionEnum.Default);
    }

    public static DataSet GetAppStateHistoryOverview()
    {
      return SqlDataAccess.Instance.StoredProcedureQuery("[GetAppStateHistory]", DatabaseConnections.DatabaseConnectionEnum.Default);
    }
  }
}
