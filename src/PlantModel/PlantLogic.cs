/*
 * Maps plant-map rows from PlantData into PlantMapInfo and FileDescriptor entities and back. It
 * passes the plant property and tree queries straight through. Reading and saving use matching
 * conventions: a missing image file is an empty Guid in the entity and null in the database, and a
 * map id of zero or less means none has been assigned yet.
 */
using System;
using System.Data;
using System.IO;
using Fenrario.Trinity.Common.Entities;
using Fenrario.Trinity.Common.Utilities;

namespace Fenrario.Trinity.Server.Common.PlantModel
{
  public class PlantLogic
  {
    /// <summary>
    /// Null parts become empty strings because Path.Combine rejects null. For example, directory
    /// "maps" with name "a.png" combines to "maps\a.png" on Windows. If both parts are null, the
    /// result is an empty string.
    /// </summary>
    private static string GetFullImageFileName(string imageFileName, string imageFileDir)
    {
      imageFileName = imageFileName ?? string.Empty;
      imageFileDir = imageFileDir ?? string.Empty;

      return Path.Combine(imageFileDir, imageFileName);
    }

    public static PlantMapInfo GetPlantMapInfo(Guid userId, int plantId)
    {
      PlantMapInfo result = null;

      var returnRow = DataUtil.GetFirstDataRowFromDataSet(PlantData.GetPlantMapInfo(userId, plantId));
      if (returnRow != null)
      {
        int plantMapId = (int)returnRow["PlantMapID"];
        // The coordinate columns must arrive boxed as decimal. A boxed value can only be unboxed
        // to its exact type before it is converted to double.
        double latitudeTop = (double)(decimal)returnRow["LatitudeTop"];
        double longitudeLeft = (double)(decimal)returnRow["LongitudeLeft"];
        double latitudeBottom = (double)(decimal)returnRow["LatitudeBottom"];
        double longitudeRight = (double)(decimal)returnRow["LongitudeRight"];
        // A map saved without an image has null file columns: an empty Guid, as SavePlantMapInfo sends it.
        Guid imageFileGUID = returnRow["ImageFileGUID"] as Guid? ?? Guid.Empty;
        string fileName = GetFullImageFileName(returnRow["ImageFileName"] as string, returnRow["ImageFileDirectory"] as string);
        long fileSize;
        // The size goes through ToString so that a DBNull column, which yields an empty string,
        // fails the parse and falls back to 0.
        if (!long.TryParse(returnRow["ImageFileSize"].ToString(), out fileSize))
          fileSize = 0;
        // A missing import time becomes DateTime.MinValue rather than an exception.
        DateTime fileTimestamp = returnRow["ImageFileImported"] as DateTime? ?? DateTime.MinValue;

        FileDescriptor fileDescriptor = new FileDescriptor(imageFileGUID, fileName, fileTimestamp, fileSize);
        result = new PlantMapInfo(plantMapId, plantId, latitudeTop, longitudeLeft, latitudeBottom, longitudeRight, fileDescriptor);
      }

      return result;
    }

    public static PlantMapInfo SavePlantMapInfo(Guid userId, PlantMapInfo plantMapInfo)
    {
      if (plantMapInfo != null)
      {
        // Ids of zero or less go to the database as null.
        int? id = plantMapInfo.Id > 0 ? plantMapInfo.Id : (int?)null;

        Guid? fileDescriptorGuid = null;
        if (plantMapInfo.FileDescriptor != null)
          fileDescriptorGuid = plantMapInfo.FileDescriptor.Guid == Guid.Empty ? (Guid?)null : plantMapInfo.FileDescriptor.Guid;

        id = PlantData.InsertUpdatePlantMapInfo
        (
          userId,
          id,
          plantMapInfo.PlantId,
          plantMapInfo.Top,
          plantMapInfo.Bottom,
          plantMapInfo.Left,
          plantMapInfo.Right,
          fileDescriptorGuid
        );

        // If the procedure returned no row, the entity keeps its old Id. Otherwise it takes the id
        // the database reports.
        plantMapInfo.Id = id ?? plantMapInfo.Id;
      }

      return plantMapInfo;
    }

    public static DataSet GetPlantData(Guid userId, int plantID)
    {
      return PlantData.GetPlantProperties(userId, plantID);
    }

    public static DataSet GetPlantUnitTree(Guid userID, string plantUnitCategory)
    {
      return PlantData.GetPlantUnitTree(userID, plantUnitCategory);
    }

    public static DataSet GetPlantTree(Guid userID, string plantUnitCategory)
    {
      return PlantData.GetPlantTree(userID, plantUnitCategory);
    }
  }
}
