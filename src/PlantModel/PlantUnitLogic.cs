/*
 * Turns plant-unit rows into PlantUnit objects and forwards other requests to PlantUnitData.
 * Single-unit lookups first consult a static dictionary keyed by unit ID and otherwise read the
 * database as the current user. The name lookup lists a plant's units, finds the matching name,
 * then goes through the same single-unit path. The remaining methods pass their arguments straight
 * through and return the DataSet or nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Fenrario.Trinity.Common.Entities;
using Fenrario.Trinity.Common.Utilities;
using Fenrario.Trinity.Server.Common.Security;

namespace Fenrario.Trinity.Server.Common.PlantModel
{
    /// <summary>
    /// Plant unit logic
    /// </summary>
    public static class PlantUnitLogic
    {
        /// <summary>Cached plant units by plant unit id.</summary>
        private static readonly Dictionary<int, PlantUnit> cachedPlantUnits = new Dictionary<int, PlantUnit>();

        /// <summary>
        /// Reads the plant unit properties of the current user from the database.
        /// </summary>
        /// <param name="plantUnitId"></param>
        private static PlantUnit GetPlantUnitPropertiesFromDataBase(int plantUnitId)
        {
            PlantUnit plantUnit = null;
            // Tables[0] is indexed without a count check, so the procedure must return at least
            // one result set; only the first row is used.
            DataView dv = PlantUnitData.GetPlantUnitProperties(Authentication.CurrentUserId, plantUnitId).Tables[0].DefaultView;
            if (dv.Count > 0)
            {
                // PlantUnitID is cast straight to int, so a DBNull or non-int value throws
                // InvalidCastException; the text columns go through ToString, which turns DBNull
                // into an empty string.
                plantUnit = new PlantUnit((int)dv[0]["PlantUnitID"])
                            {
                                PlantUnitName = dv[0]["PlantUnitName"].ToString(),
                                NetworkAddress = dv[0]["NetworkAddress"].ToString()
                            };
            }

            // Null when the first table has no rows.
            return plantUnit;
        }

        /// <summary>
        /// GetPlantUnitProperties
        /// </summary>
        /// <param name="plantUnitId"></param>
        /// <returns></returns>
        public static PlantUnit GetPlantUnitProperties(int plantUnitId)
        {
            PlantUnit plantUnit;
            // A cache hit skips the database; on a miss the database result, null for an unknown
            // unit, is returned.
            if (!cachedPlantUnits.TryGetValue(plantUnitId, out plantUnit))
            {
                plantUnit = GetPlantUnitPropertiesFromDataBase(plantUnitId);
            }
            return plantUnit;
        }

        /// <summary>
        /// GetPlantUnitByPlantAndName
        /// </summary>
        /// <param name="plantID"></param>
        /// <param name="plantUnitName"></param>
        /// <returns></returns>
        public static PlantUnit GetPlantUnitByPlantAndName(int plantID, string plantUnitName)
        {
            // Units are read for the current user, not for a user passed in.
            DataSet ds = PlantUnitData.GetPlantUnits(Authentication.CurrentUserId, plantID);
            if (ds != null)
            {
                DataTable dt = DataUtil.GetFirstDataTableFromDataSet(ds);
                foreach (DataRow dr in dt.Rows)
                {
                    int plantUnitId;
                    // Names must match exactly, case included, since string.Equals compares
                    // ordinally; a matching row whose PlantUnitID doesn't parse is skipped and the
                    // search goes on.
                    if (dr["PlantUnitName"].ToString().Equals(plantUnitName) && int.TryParse(dr["PlantUnitID"].ToString(), out plantUnitId))
                    {
                        // The first usable match wins and is re-read through
                        // GetPlantUnitProperties, costing a second query unless the unit is
                        // cached.
                        return GetPlantUnitProperties(plantUnitId);
                    }
                }
            }
            // Reached for a null DataSet or when no row matches.
            return null;
        }

        /// <summary>
        /// UpdatePlantUnitLocation
        /// </summary>
        /// <param name="plantUnit"></param>
        public static void UpdatePlantUnitLocation(PlantUnit plantUnit)
        {
            PlantUnitData.UpdatePlantUnitLocation(plantUnit);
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
        public static DataSet GetPlantUnitIDsByCategories(
            Guid userID, string businessUnits, string plantOwners, string countries, string serviceOrganizations,
            string plantUnitFamilies, string plantUnitTypes, string plants, string plantUnits,
            bool intersection)
        {
            return PlantUnitData.GetPlantUnitIDsByCategories(
                userID, businessUnits, plantOwners, countries, serviceOrganizations,
                plantUnitFamilies, plantUnitTypes, plants, plantUnits, intersection);
        }

        /// <summary>
        /// GetAnalogueProperties
        /// </summary>
        /// <param name="plantUnitType"></param>
        /// <returns></returns>
        public static DataSet GetAnalogueProperties(PlantUnitType plantUnitType)
        {
            // The enum's numeric value is the category ID, and descriptions are always requested
            // for en-US, whatever the user.
            return PlantUnitData.GetAnalogueProperties((int)plantUnitType, "en-US");
        }
    }
}
