/*
 * Checks plant and plant-unit reads and saves, mostly by comparing the id columns of the returned
 * data sets. Calls that take a user id return only what that user may see. Calls that take none,
 * such as GetPlantUnitProperties, work for whoever is signed in, which the constructor sets to
 * alice.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Fenrario.Trinity.Common.Entities;
using Fenrario.Trinity.Server.Common.PlantModel;
using Xunit;

namespace Fenrario.Trinity.Server.Common.Tests
{
  public class PlantModelTests
  {
    /// <summary>
    /// Reads an int column from every row of the first table, in row order.
    /// </summary>
    private static int[] Ids(DataSet dataSet, string column)
    {
      return dataSet.Tables[0].Rows.Cast<DataRow>().Select(r => (int)r[column]).ToArray();
    }

    /// <summary>
    /// xUnit builds a new instance per test, so each test starts signed in as alice.
    /// </summary>
    public PlantModelTests()
    {
      TestHost.SignIn("alice");
    }

    [Fact]
    public void GivesThePlantsThatTheUserMaySee()
    {
      // Alice sees only plant 1, so asking for 2 gives her nothing while bob gets it.
      Assert.Equal(new[] { 1 }, Ids(PlantData.GetPlantData(TestHost.Alice), "PlantID"));
      Assert.Equal(new[] { 2 }, Ids(PlantLogic.GetPlantData(TestHost.Bob, 2), "PlantID"));
      Assert.Empty(Ids(PlantLogic.GetPlantData(TestHost.Alice, 2), "PlantID"));
      Assert.Equal(new[] { 1 }, Ids(PlantLogic.GetPlantTree(TestHost.Alice, "PPC"), "PlantID"));
      Assert.Equal(new[] { 1, 2 }, Ids(PlantLogic.GetPlantUnitTree(TestHost.Alice, "Turbine"), "PlantUnitID"));
    }

    [Fact]
    public void ReadsAndSavesPlantMaps()
    {
      var map = PlantLogic.GetPlantMapInfo(TestHost.Alice, 1);
      // Exact double comparison holds because the seeded values are exact binary fractions.
      Assert.Equal(new[] { 56.5, 8.125, 56.25, 8.75 }, new[] { map.Top, map.Left, map.Bottom, map.Right });
      // Path.Combine makes the expected name use the platform's separator.
      Assert.Equal(Path.Combine("maps", "north.png"), map.FileDescriptor.FileName);
      Assert.Equal(2048, map.FileDescriptor.Size);
      Assert.Null(PlantLogic.GetPlantMapInfo(TestHost.Alice, 2));

      var file = map.FileDescriptor;
      // Id 0 inserts, and the returned map carries the new id; saving it again updates that row.
      var saved = PlantLogic.SavePlantMapInfo(TestHost.Bob, new PlantMapInfo(0, 2, 48.5, 11.25, 48, 11.75, file));
      Assert.True(saved.Id > 1);
      int id = saved.Id;
      saved.Top = 49;
      Assert.Equal(id, PlantLogic.SavePlantMapInfo(TestHost.Bob, saved).Id);
      Assert.Equal(49, PlantLogic.GetPlantMapInfo(TestHost.Bob, 2).Top);

      // A map saved without a file descriptor reads back with one whose Guid is Guid.Empty, not
      // with a null descriptor.
      saved.FileDescriptor = null;
      PlantLogic.SavePlantMapInfo(TestHost.Bob, saved);
      Assert.Equal(Guid.Empty, PlantLogic.GetPlantMapInfo(TestHost.Bob, 2).FileDescriptor.Guid);
    }

    [Fact]
    public void FindsPlantUnitsOfTheCurrentUserByIdAndByExactName()
    {
      Assert.Equal("WTG01", PlantUnitLogic.GetPlantUnitProperties(1).PlantUnitName);
      Assert.Null(PlantUnitLogic.GetPlantUnitProperties(5));
      // Matching is exact and case-sensitive: "wtg01" and "WTG01" are units 2 and 1, and "Wtg01"
      // matches neither.
      Assert.Equal(2, PlantUnitLogic.GetPlantUnitByPlantAndName(1, "wtg01").PlantUnitID);
      Assert.Equal(1, PlantUnitLogic.GetPlantUnitByPlantAndName(1, "WTG01").PlantUnitID);
      Assert.Null(PlantUnitLogic.GetPlantUnitByPlantAndName(1, "Wtg01"));
      Assert.Null(PlantUnitLogic.GetPlantUnitByPlantAndName(2, "WTG01"));
    }

    [Fact]
    public void GivesPlantUnitDetails()
    {
      Assert.Equal(new[] { 1 }, Ids(PlantUnitData.GetPlantUnitData(TestHost.Alice, 1, 1), "PlantUnitID"));
      Assert.Equal(new[] { 1 }, Ids(PlantUnitData.GetTurbineDetails(1), "PlantUnitID"));
      // Detail queries return only units of their own type: unit 3 has no turbine details but has
      // PPC details.
      Assert.Empty(Ids(PlantUnitData.GetTurbineDetails(3), "PlantUnitID"));
      Assert.Equal(new[] { 3 }, Ids(PlantUnitData.GetPPCDetails(3), "PlantUnitID"));
      Assert.Equal(new[] { 4 }, Ids(PlantUnitData.GetMETDetails(4), "PlantUnitID"));
      Assert.Equal(new[] { 2, 1 }, Ids(PlantUnitData.GetSoftwareRevisionHistory(TestHost.Alice, 1), "SoftwareRevisionID"));
      Assert.Empty(Ids(PlantUnitData.GetSoftwareRevisionHistory(TestHost.Bob, 1), "SoftwareRevisionID"));
      Assert.Equal(4, PlantUnitData.GetTurbineStateDescriptions().Tables[0].Rows.Count);
      Assert.Equal(3, PlantUnitData.GetYawStateDescriptions().Tables[0].Rows.Count);
      Assert.Equal(3, PlantUnitData.GetRegulationModeDescriptions().Tables[0].Rows.Count);
    }

    [Fact]
    public void GivesEventCodesWithoutWarningsAndNullForAUnitWithoutThem()
    {
      Assert.Equal(new[] { 100 }, Ids(PlantUnitData.GetEventCodeDescriptions(TestHost.Alice, 1), "EventCode"));
      // A unit without event codes gives null, not an empty data set.
      Assert.Null(PlantUnitData.GetEventCodeDescriptions(TestHost.Alice, 3));
    }

    [Fact]
    public void StoresPlantUnitLocationsWithADecimalPointInAnyCulture()
    {
      var culture = Thread.CurrentThread.CurrentCulture;
      // da-DK writes decimals with a comma, yet the values must be stored as 56.5 and 8.25; the
      // finally block restores the culture for later tests on this thread.
      Thread.CurrentThread.CurrentCulture = new CultureInfo("da-DK");
      try
      {
        PlantUnitLogic.UpdatePlantUnitLocation(new PlantUnit(4) { Latitude = 56.5, Longitude = 8.25 });
      }
      finally
      {
        Thread.CurrentThread.CurrentCulture = culture;
      }

      var row = PlantUnitData.GetMETDetails(4).Tables[0].Rows[0];
      Assert.Equal(56.5m, (decimal)row["Latitude"]);
      Assert.Equal(8.25m, (decimal)row["Longitude"]);
    }

    [Fact]
    public void FindsUnitsMatchingAllFiltersWithIntersectionAndAnyWithout()
    {
      // With true every filter must match, leaving unit 4; with false any one match suffices,
      // giving 1, 3 and 4. The list parses with or without a space after the comma.
      var all = PlantUnitLogic.GetPlantUnitIDsByCategories(TestHost.Alice, null, null, "Denmark", null, "Control,Mast", null, null, "4", true);
      Assert.Equal(new[] { 4 }, Ids(all, "PlantUnitID"));
      var any = PlantUnitLogic.GetPlantUnitIDsByCategories(TestHost.Alice, null, null, null, null, "Control, Mast", null, null, "1", false);
      Assert.Equal(new[] { 1, 3, 4 }, Ids(any, "PlantUnitID"));
    }

    [Fact]
    public void GivesAnaloguePropertiesInEnglish()
    {
      var row = PlantUnitLogic.GetAnalogueProperties(PlantUnitType.Turbine).Tables[0].Rows.Cast<DataRow>().Single();
      Assert.Equal("Wind speed", row["Description"]);
    }
  }
}
