/*
 * Runs the user-related stored procedures on the Default connection. The methods use three
 * different access styles: a DataSet query for the profile, a scalar for permission checks, and a
 * non-query for the login action. The password lookup uses a data reader that is closed before the
 * method returns.
 */
using System;
using System.Data;
using Fenrario.Trinity.Common.Configuration;
using Fenrario.Trinity.Common.Logging;
using Fenrario.Trinity.Server.Common.Data;
using System.Data.SqlClient;

namespace Fenrario.Trinity.Server.Common.Security
{
  public class UserData
  {
    public static DataSet GetUserProfile(Guid userId)
    {
      var parameters = new[]
      {
        new System.Data.SqlClient.SqlParameter("@UserID", userId)
      };

      return SqlDataAccess.Instance.StoredProcedureQuery("GetUserProfile", parameters, DatabaseConnections.DatabaseConnectionEnum.Default);
    }

    public static object UserIsInRole(string userName, string roleName)
    {
      var parameters = new[]
      {
        new System.Data.SqlClient.SqlParameter("@userName", userName),
        new System.Data.SqlClient.SqlParameter("@permissionName", roleName)
      };
      return SqlDataAccess.Instance.StoredProcedureScalarFromReturnQuery("CheckPermission", parameters, DatabaseConnections.DatabaseConnectionEnum.Default);
    }

    public static void LoginAction(Guid userId)
    {
      var parameters = new[]
      {
        new System.Data.SqlClient.SqlParameter("@UserId", userId),
      };

      SqlDataAccess.Instance.StoredProcedureNonQuery("Trinity_LoginAction", parameters, DatabaseConnections.DatabaseConnectionEnum.Default);
    }

    /// <summary>
    /// Reads only the first row: column 0 must be a string and column 1 an int. When no row exists,
    /// the out values become null and 0 and the method returns false, so callers should test the
    /// return value first.
    /// </summary>
    public static bool GetUserPassword(string userName, out string storedPassword, out int  storedPasswordFormat)
    {
      var parameters = new[]
      {
        new System.Data.SqlClient.SqlParameter("@UserName", userName)
      };

      using (var reader = SqlDataAccess.Instance.StoredProcedureDataReader("Permission_GetPassword", parameters, DatabaseConnections.DatabaseConnectionEnum.Default))
      {
        bool userInfoFound;

        if (reader.Read())
        {
          storedPassword = reader.GetString(0);
          storedPasswordFormat = reader.GetInt32(1);
          userInfoFound = true;
        }
        else
        {
          storedPassword = null;
          storedPasswordFormat = 0;
          userInfoFound = false;
        }

        // The using block disposes the reader as well.
        reader.Close();

        return userInfoFound;
      }
    }
  }
}
