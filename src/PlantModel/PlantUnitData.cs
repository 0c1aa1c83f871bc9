/*
 * Wraps plant-unit stored procedures: each method packs its arguments into SqlParameter objects
 * and hands them, with a procedure name, to whatever ISqlDataAccess is set as
 * SqlDataAccess.Instance, so replacing that instance redirects every call. Queries return the
 * filled DataSet and use the TrinityDb connection with a 30-second timeout by default, while the
 * location update returns nothing. GetEventCodeDescriptions chains two procedures, feeding a value
 * read from the first result into the second. SQL errors numbered above 50000 arrive as
 * TrinityDataAccessException, other SQL errors as thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Fenrario.Trinity.Common.Entities;
using Fenrario.Trinity.Server.Common.Data;

namespace Fenrario.Trinity.Server.Common.PlantModel
{
    /// <summary>
    /// Plant unit data access
    /// </summary>
    public class PlantUnitData
    {
        /// <summary>
        /// GetPlantUnitProperties
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="plantUnitID"></param>
        /// <returns></returns>
        public static DataSet GetPlantUnitProperties(Guid userID, int plantUnitID)
        {
            // PlantUnitLogic supplies the current user's ID here and reads PlantUnitID,
            // PlantUnitName and NetworkAddress from the first row of the first table.
            var parameters = new[]
                             {
                                 new SqlParameter("@userID", userID),
                                 new SqlParameter("@plantUnitID", plantUnitID)
                             };
            // The DataSet is returned as the data adapter filled it; checking its tables and
            // columns is left to callers.
            return SqlDataAccess.Instance.StoredProcedureQuery("TRINITY_GetPlantUnitProperties", parameters);
        }

        /// <summary>
        /// GetPlantUnits
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="plantID"></param>
        /// <returns></returns>
        public static DataSet GetPlantUnits(Guid userID, int plantID)
        {
            // PlantUnitLogic searches this result by the PlantUnitName column and parses
            // PlantUnitID from the matching row.
            var parameters = new[]
                             {
                                 new SqlParameter("@userID", userID),
                                 new SqlParameter("@plantID", plantID)
                             };

            return SqlDataAccess.Instance.StoredProcedureQuery("TRINITY_GetPlantUnits", parameters);
        }

        /// <summary>
        /// GetPlantUnitData
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="plantID"></param>
        /// <param name="plantUnitID"></param>
        /// <returns></returns>
        public static DataSet GetPlantUnitData(Guid userID, int plantID, int plantUnitID)
        {
            // Unlike the two lookups above, this sends the plant and unit IDs together in one
            // call.
            var parameters = new[]
                             {
                                 new SqlParameter("@userID", userID),
                                 new SqlParameter("@plantID", plantID),
                                 new SqlParameter("@plantUnitID", plantUnitID)
                             };

            return SqlDataAccess.Instance.StoredProcedureQuery("PlantInspector_PlantUnits", parameters);
        }

        /// <summary>
        /// GetTurbineDetails
        /// </summary>
        /// <param name="plantUnitID"></param>
        /// <returns></returns>
        public static DataSet GetTurbineDetails(int plantUnitID)
        {
            // This and the next two detail lookups send only the unit ID, with no user ID.
            var parameters = new[]
                             {
                                 new SqlParameter("@plantUnitID", plantUnitID)
                             };
            
            return SqlDataAccess.Instance.StoredProcedureQuery("TRINITY_GetTurbineDetails", parameters);
        }

        /// <summary>
        /// GetPPCDetails
        /// </summary>
        /// <param name="plantUnitID"></param>
        /// <returns></returns>
        public static DataSet GetPPCDetails(int plantUnitID)
        {
            var parameters = new[]
                             {
                                 new SqlParameter("@plantUnitID", plantUnitID)
                             };

            return SqlDataAccess.Instance.StoredProcedureQuery("TRINITY_GetPPCDetails", parameters);
        }

        /// <summary>
        /// GetMETDetails
        /// </summary>
        /// <param name="plantUnitID"></param>
        /// <returns></returns>
        public static DataSet GetMETDetails(int plantUnitID)
        {
            var parameters = new[]
                             {
                                 new SqlParameter("@plantUnitID", plantUnitID)
                             };

            return SqlDataAccess.Instance.StoredProcedureQuery("TRINITY_GetMETDetails", parameters);
        }

        /// <summary>
        /// GetSoftwareRevisionHistory
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="plantUnitID"></param>
        /// <returns></returns>
        public static DataSet GetSoftwareRevisionHistory(Guid userID, int plantUnitID)
        {
            var parameters = new[]
                             {
                                 new SqlParameter("@userID", userID),
                                 new SqlParameter("@plantUnitID", plantUnitID)
                             };

            return SqlDataAccess.Instance.StoredProcedureQuery("GetSoftwareRevisionHistory", parameters);
        }

        /// <summary>
        /// GetEventCodeDescriptions
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="plantUnitID"></param>
        /// <returns></returns>
        public static DataSet GetEventCodeDescriptions(Guid userID, int plantUnitID)
        {
            // Stays null unless both queries find data, so unlike the other methods here, callers
            // must handle a null DataSet.
            DataSet retValue = null;

            // The first query needs only the unit ID; userID is used later, as @adminUserID in the
            // second query.
            var parameters = new[]
                             {
                                 new SqlParameter("@plantUnitID", plantUnitID)
                             };

            DataSet ds = SqlDataAccess.Instance.StoredProcedureQuery("dbo.GetTurbinePropertiesForPlantUnitExplorer", parameters);
            // Each level is checked before indexing, so an empty result set or a table with no
            // rows falls through to the null return instead of throwing.
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    // Only the first row is read; any later rows of the first table are ignored.
                    var availabilityAllocationListId = dt.Rows[0]["AvailabilityAllocationListID"];
                    // A unit whose type has no allocation list gives DBNull and ends here too.
                    if (availabilityAllocationListId != null && availabilityAllocationListId != DBNull.Value)
                    {
                        // Example: if the first row holds AvailabilityAllocationListID 7 for unit
                        // 12, the second call gets list 7, unit 12, warnings off and a null
                        // software revision value.
                        var idsParameters = new[]
                                            {
                                                new SqlParameter("@adminUserID", userID),
                                                new SqlParameter("@availAbilityAllocationListID", Convert.ToInt32(availabilityAllocationListId)),
                                                new SqlParameter("@includeWarnings", false),
                                                new SqlParameter("@softwareRevisionID", null),
                                                new SqlParameter("@plantUnitID", plantUnitID),
                                            };

                        // The allocation list result becomes the return value directly; none of
                        // its columns are checked here.
                        retValue = SqlDataAccess.Instance.StoredProcedureQuery("GetAvailabilityAllocationList", idsParameters);
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// GetTurbineStateDescriptions
        /// </summary>
        /// <returns></returns>
        public static DataSet GetTurbineStateDescriptions()
        {
            // With no parameter array, this overload passes null, so the command is sent with no
            // parameters.
            return SqlDataAccess.Instance.StoredProcedureQuery("dbo.GetAllTurbineStates");
        }

        /// <summary>
        /// GetYawStateDescriptions
        /// </summary>
        /// <returns></returns>
        public static DataSet GetYawStateDescriptions()
        {
            // Like the turbine states, these description lists take no user or unit input.
            return SqlDataAccess.Instance.StoredProcedureQuery("GetYawStateList");
        }

        /// <summary>
        /// GetRegulationModeDescriptions
        /// </summary>
        /// <returns></returns>
        public static DataSet GetRegulationModeDescriptions()
        {
            return SqlDataAccess.Instance.StoredProcedureQuery("GetRegulationModeDescriptions");
        }

        /// <summary>
        /// UpdatePlantUnitLocation
        /// </summary>
        /// <param name="plantUnit"></param>
        public static void UpdatePlantUnitLocation(PlantUnit plantUnit)
        {
            // Coordinates go as text, not numbers: each is formatted with the current culture and
            // any comma turned into a dot, so under a culture with a decimal comma a latitude of
            // 55,5 is sent as "55.5".
            var parameters = new[]
                             {
                                 new SqlParameter("@plantUnitID", plantUnit.PlantUnitID),
                                 new SqlParameter("@latitude", plantUnit.Latitude.ToString().Replace(",", ".")),
                                 new SqlParameter("@longitude", plantUnit.Longitude.ToString().Replace(",", "."))
                             };

            // Run as a non-query, so nothing comes back; only a thrown exception signals failure.
            SqlDataAccess.Instance.StoredProcedureNonQuery("TRINITY_UpdatePlantUnitLocation", parameters);
        }

        /// <summary>
        /// GetPlantUnitIDsByCategories
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="businessUnits"></param>
        /// <param name="plantOwners"></param>
        /// <param name="countries"></param>
        /// <param name="serviceOrganizations"></param>
        /// <param name="plantUnitFamilies"></param>
        /// <param name="plantUnitTypes"></param>
        /// <param name="plants"></param>
        /// <param name="plantUnits"></param>
        /// <param name="intersection"></param>
        /// <returns></returns>
        public static DataSet GetPlantUnitIDsByCategories(Guid userID, string businessUnits, string plantOwners, string countries, string serviceOrganizations, 
            string plantUnitFamilies, string plantUnitTypes, string plants, string plantUnits, bool intersection)
        {
            // The eight category filters are strings passed through unchanged, their format left
            // to the procedure; intersection is sent as @returnIntersection.
            var parameters = new[]
                             {
                                 new SqlParameter("@userID", userID),
                                 new SqlParameter("@businessUnits", businessUnits),
                                 new SqlParameter("@plantOwners", plantOwners),
                                 new SqlParameter("@countries", countries),
                                 new SqlParameter("@serviceOrganizations", serviceOrganizations),
                                 new SqlParameter("@plantUnitFamilies", plantUnitFamilies),
                                 new SqlParameter("@plantUnitTypes", plantUnitTypes),
                                 new SqlParameter("@plants", plants),
                                 new SqlParameter("@plantUnits", plantUnits),
                                 new SqlParameter("@returnIntersection", intersection)
                             };

            return SqlDataAccess.Instance.StoredProcedureQuery("GetPlantUnitsByCategories", parameters);
        }

        /// <summary>
        /// GetAnalogueProperties
        /// </summary>
        /// <param name="plantUnitTypeCategoryID"></param>
        /// <param name="cultureCode"></param>
        /// <returns></returns>
        public static DataSet GetAnalogueProperties(int plantUnitTypeCategoryID, string cultureCode)
        {
            // Both values are passed unchanged; PlantUnitLogic supplies the category as an enum
            // cast to int and a fixed culture code.
            var parameters = new[]
                             {
                                 new SqlParameter("@plantUnitTypeCategoryID", plantUnitTypeCategoryID),
                                 new SqlParameter("@cultureCode", cultureCode)
                             };

            return SqlDataAccess.Instance.StoredProcedureQuery("GetAnalogueProperties", parameters);
        }
    }
}
