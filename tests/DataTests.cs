/*
 * Calls SqlDataAccess's stored-procedure helpers in each form (data set, scalar, return value,
 * non-query, data reader) and checks how SQL errors surface. The plant-unit user error 50001 comes
 * wrapped in TrinityDataAccessException, while a missing procedure stays a plain SqlException.
 */
using System;
using System.Data.SqlClient;
using Fenrario.Trinity.Common.Entities;
using Fenrario.Trinity.Server.Common.Data;
using Fenrario.Trinity.Server.Common.PlantModel;
using Xunit;
using static Fenrario.Trinity.Common.Configuration.DatabaseConnections;

namespace Fenrario.Trinity.Server.Common.Tests
{
  public class DataTests
  {
    /// <summary>
    /// A fresh array is built per call, since a SqlParameter can belong to only one command at a
    /// time.
    /// </summary>
    private static SqlParameter[] Category(int id)
    {
      return new[] { new SqlParameter("@settingCategoryID", id) };
    }

    [Fact]
    public void RunsStoredProceduresInEachForm()
    {
      var data = SqlDataAccess.Instance;
      Assert.Equal(3, data.StoredProcedureQuery("[cfg].GetAccessLevelList", DatabaseConnectionEnum.TrinityServer).Tables[0].Rows.Count);
      SqlCommand command;
      // The out overload hands back the SqlCommand it ran.
      Assert.Equal("Database", data.StoredProcedureQuery("cfg.GetSettingCategory", Category(2), out command).Tables[0].Rows[0]["SettingCategoryName"]);
      Assert.Equal("cfg.GetSettingCategory", command.CommandText);
      Assert.Equal(2, data.StoredProcedureScalarQuery("cfg.GetSettingCategory", Category(2)));
      var permission = new[] { new SqlParameter("@userName", "alice"), new SqlParameter("@permissionName", "ViewPlants") };
      // The return-value form gives what CheckPermission returns, 1 for a permitted user.
      Assert.Equal(1, data.StoredProcedureScalarFromReturnQuery("CheckPermission", permission, DatabaseConnectionEnum.Default));
      // The state written here is read back through the reader.
      data.StoredProcedureNonQuery("UpdateAppState", new[] { new SqlParameter("@appName", "Tests.Data"), new SqlParameter("@appState", (byte)3) });
      using (var reader = data.StoredProcedureDataReader("GetAppState", new[] { new SqlParameter("@appName", "Tests.Data") }))
      {
        Assert.True(reader.Read());
        Assert.Equal(3, reader["AppState"]);
      }
    }

    [Fact]
    public void UserErrorsAbove50000BecomeTrinityDataAccessExceptionsAndOthersStaySqlExceptions()
    {
      // The SqlException stays reachable through OriginalException.
      var error = Assert.Throws<TrinityDataAccessException>(() => PlantUnitLogic.UpdatePlantUnitLocation(new PlantUnit(999)));
      Assert.Equal(50001, error.OriginalException.Number);
      error.Handle();

      var missing = Assert.Throws<SqlException>(() => SqlDataAccess.Instance.StoredProcedureQuery("NoSuchProcedure"));
      Assert.Equal(2812, missing.Number);
      // An undefined connection enum value gives ApplicationException.
      Assert.Throws<ApplicationException>(() => SqlDataAccess.Instance.GetSqlConnection((DatabaseConnectionEnum)99));
    }

    [Fact]
    public void LogsActivity()
    {
      // Passes if logging completes without throwing; nothing is read back.
      ActivityLogData.LogActivity(TestHost.Alice, DateTime.Now, 24, "alice", TimeSpan.FromSeconds(1.5));
    }
  }
}
