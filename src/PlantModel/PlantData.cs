/*
 * Runs the plant-model stored procedures on the Default connection through SqlDataAccess.Instance.
 * Each method builds its SqlParameter array from its arguments and hands back the raw DataSet,
 * except the map save, which pulls a single id out of the result. PlantLogic is the caller that
 * turns these results into entities.
 */
using System;
using System.Data;
using Fenrario.Trinity.Server.Common.Data;
using Fenrario.Trinity.Common.Configuration;
using Fenrario.Trinity.Common.Utilities;
using System.Data.SqlClient;

namespace Fenrario.Trinity.Server.Common.PlantModel
{
  public class PlantData
  {
    public static DataSet GetPlantData(Guid userID)
    {
      var parameters = new []
      {
        new System.Data.SqlClient.SqlParameter("@adminUserID", userID)
      };

      return SqlDataAccess.Instance.StoredProcedureQuery("GetPlantList", parameters, DatabaseConnections.DatabaseConnectionEnum.Default);
    }

    public static DataSet GetPlantProperties(Guid userID, int plantID)
    {
      var parameters = new[]
      {
        new System.Data.SqlClient.SqlParameter("@userID", userID),
        new System.Data.SqlClient.SqlParameter("@plantID", plantID)
      };

      return SqlDataAccess.Instance.StoredProcedureQuery("TRINITY_GetPlantProperties", parameters, DatabaseConnections.DatabaseConnectionEnum.Default);
    }

    public static DataSet GetPlantMapInfo(Guid userID, int plantID)
    {
      var parameters = new[]
      {
        new System.Data.SqlClient.SqlParameter("@userID", userID),
        new System.Data.SqlClient.SqlParameter("@plantID", plantID)
      };

      return SqlDataAccess.Instance.StoredProcedureQuery("TRINITY_GetPlantMapInfo", parameters, DatabaseConnections.DatabaseConnectionEnum.Default);
    }

    /// <summary>
    /// plantMapID is sent as given; PlantLogic.SavePlantMapInfo passes null when the map has no
    /// positive id yet. The argument order is top, bottom, left, right, not the top, left, bottom,
    /// right order of the PlantMapInfo constructor.
    /// </summary>
    public static int? InsertUpdatePlantMapInfo(Guid userID, int? plantMapID, int plantID, double latitudeTop, double latitudeBottom, double longitudeLeft, double longitudeRight, Guid? imageFileGUID)
    {
      int? result = null;

      var parameters = new[]
      {
        new System.Data.SqlClient.SqlParameter("@userID", userID),
        new System.Data.SqlClient.SqlParameter("@plantMapID", plantMapID),
        new System.Data.SqlClient.SqlParameter("@plantID", plantID),
        new System.Data.SqlClient.SqlParameter("@latitudeTop", latitudeTop),
        new System.Data.SqlClient.SqlParameter("@latitudeBottom", latitudeBottom),
        new System.Data.SqlClient.SqlParameter("@longitudeLeft", longitudeLeft),
        new System.Data.SqlClient.SqlParameter("@longitudeRight", longitudeRight),
        new System.Data.SqlClient.SqlParameter("@imageFileGUID", imageFileGUID)
      };

      // Only the first row of the first table is read. When the procedure returns no row, the
      // method returns null.
      var returnRow = DataUtil.GetFirstDataRowFromDataSet(SqlDataAccess.Instance.StoredProcedureQuery("[TRINITY_InsertUpdatePlantMapInfo]", parameters, DatabaseConnections.DatabaseConnectionEnum.Default));
      if (returnRow != null)
      {
        // The first column of that row is taken as the map id.
        result = (int?)returnRow[0];
      }

      return result;
    }

    /// <summary>
    /// Takes the same two parameters as GetPlantTree and differs only in the procedure it calls.
    /// </summary>
    public static DataSet GetPlantUnitTree(Guid userID, string plantUnitCategory)
    {
      var parameters = new[]
      {
        new System.Data.SqlClient.SqlParameter("@userID", userID),
        new System.Data.SqlClient.SqlParameter("@plantUnitCategory", plantUnitCategory)
      };

      return SqlDataAccess.Instance.StoredProcedureQuery("GetPlantUnitTree", parameters, DatabaseConnections.DatabaseConnectionEnum.Default);
    }

    public static DataSet GetPlantTree(Guid userID, string plantUnitCategory)
    {
      var parameters = new[]
      {
        new System.Data.SqlClient.SqlParameter("@userID", userID),
        new System.Data.SqlClient.SqlParameter("@plantUnitCategory", plantUnitCategory)
      };

      return SqlDataAccess.Instance.StoredProcedureQuery("GetPlantTree", parameters, DatabaseConnections.DatabaseConnectionEnum.Default);
    }
  }
}
