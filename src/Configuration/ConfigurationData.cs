/*
 * Wraps the cfg-schema stored procedures that read and write configurations, system locations,
 * system environments, app domains, settings, access levels and setting categories. Each method
 * prefixes the procedure name with the schema, passes any arguments as SqlParameters and runs the
 * call through the shared SqlDataAccess.Instance with one fixed connection key, so the class keeps
 * no state between calls. Read methods return the raw DataSet for the caller to unpack. The
 * CreateUpdate methods turn the result into an id, and the setting writes return nothing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using static Fenrario.Trinity.Common.Configuration.DatabaseConnections;
using Fenrario.Trinity.Common.Utilities;
using Fenrario.Trinity.Server.Common.Data;

namespace Fenrario.Trinity.Server.Common.Configuration
{
    /// <summary>
    /// Only static members, so callers use it without an instance, and concurrent calls share
    /// nothing here beyond SqlDataAccess.Instance.
    /// </summary>
    public class ConfigurationData
    {
        /// <summary>
        /// Every call in the class passes this key, so changing it moves all configuration traffic
        /// to another database connection.
        /// </summary>
        private const DatabaseConnectionEnum DEFAULT_CONNECTION_KEY = DatabaseConnectionEnum.TrinityServer;
        /// <summary>
        /// Prepended to each procedure name so calls resolve in the cfg schema. The
        /// CreateUpdateSystemEnvironment and CreateUpdateAppDomain names carry their own brackets,
        /// giving for example [cfg].[CreateUpdateAppDomain].
        /// </summary>
        private const string SCHEMA_NAME_PREFIX = "[cfg].";

        public static DataSet GetConfigurationList(int? systemEnvironmentId = null)
        {
            // A null systemEnvironmentId still adds the parameter, with a null Value, which
            // SqlClient sends as a request for the procedure's parameter default. How a missing
            // environment filters the list is therefore decided inside the procedure.
            var parameters = new[]
            {
                new SqlParameter("@systemEnvironmentId", systemEnvironmentId)
            };
            return SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetConfigurationList", parameters, DEFAULT_CONNECTION_KEY);
        }

        /// <summary>
        /// Same parameter shape as GetConfigurationList; which rows count as active is decided by
        /// the procedure, not here.
        /// </summary>
        public static DataSet GetActiveConfiguration(int? systemEnvironmentId = null)
        {
            var parameters = new[]
            {
                new SqlParameter("@systemEnvironmentId", systemEnvironmentId)
            };
            return SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetActiveConfiguration", parameters, DEFAULT_CONNECTION_KEY);
        }

        public static DataSet GetConfiguration(int configurationId)
        {
            var parameters = new[]
            {
                new SqlParameter("@configurationId", configurationId)
            };
            return SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetConfiguration", parameters, DEFAULT_CONNECTION_KEY);
        }

        /// <summary>
        /// Runs the same procedure as GetConfiguration but serialises the result with
        /// DataSet.GetXml, which writes the data of every table without an inline schema.
        /// </summary>
        public static string GetConfigurationAsXml(int configurationId)
        {
            var parameters = new[]
            {
                new SqlParameter("@configurationId", configurationId)
            };
            var dataSet = SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetConfiguration", parameters, DEFAULT_CONNECTION_KEY);
            return dataSet.GetXml();
        }

        /// <summary>
        /// A given configurationId updates that row and is returned unchanged; a null one lets the
        /// procedure create a row, and the first column of the first result row is returned.
        /// Example: configurationId 7 returns 7 without reading the DataSet, while null with a
        /// first cell of 42 returns 42.
        /// </summary>
        public static int CreateUpdateConfiguration(string configurationName, string version, int systemEnvironmentId,
            int? configurationId = null, string description = null, bool isActive = false)
        {
            var parameters = new[]
            {
                new SqlParameter("@configurationId", configurationId),
                new SqlParameter("@configurationName", configurationName),
                new SqlParameter("@version", version),
                new SqlParameter("@description", description),
                new SqlParameter("@IsActive", isActive),
                new SqlParameter("@systemEnvironmentID", systemEnvironmentId)
            };
            // Exceptions from the procedure call itself are outside the try and reach the caller;
            // only reading the id afterwards is guarded.
            DataSet dataSet = SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX +  "CreateUpdateConfiguration", parameters, DEFAULT_CONNECTION_KEY);
            // -1 is the value returned when the id can't be read from the result.
            int returnValue = -1;
            try
            {
                // Unboxing with (int) needs a boxed int, so a DBNull or differently typed first
                // cell throws into the catch and leaves -1. Any failure to fetch the first row
                // does the same.
                returnValue = configurationId ?? (int) DataUtil.GetFirstDataRowFromDataSet(dataSet)[0];
            }
            catch (Exception ex)
            {
                // The exception only goes to standard output; the caller sees just the -1.
                Console.WriteLine(ex);
            }
            return returnValue;
        }
        public static DataSet GetSystemLocationList()
        {

            // No arguments, so this uses the overload without a parameter array.
            return SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetSystemLocationList", DEFAULT_CONNECTION_KEY);
        }

        public static DataSet GetSystemLocation(int systemLocationId)
        {
            var parameters = new[]
            {
                new SqlParameter("@systemLocationId", systemLocationId)
            };
            return SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetSystemLocation", parameters, DEFAULT_CONNECTION_KEY);
        }

        /// <summary>
        /// Same id rule as CreateUpdateConfiguration: a given systemLocationId is echoed back,
        /// otherwise the first cell of the result is returned, or -1 if it can't be read.
        /// </summary>
        public static int CreateUpdateSystemLocation(string systemLocationName, int? systemLocationId = null)
        {
            var parameters = new[]
            {
                new SqlParameter("@systemLocationId", systemLocationId),
                new SqlParameter("@systemLocationName", systemLocationName)
            };
            DataSet dataSet = SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "CreateUpdateSystemLocation", parameters, DEFAULT_CONNECTION_KEY);
            int returnValue = -1;
            try
            {
                returnValue = systemLocationId ?? (int)DataUtil.GetFirstDataRowFromDataSet(dataSet)[0];
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return returnValue;
        }

        public static DataSet GetDefaultLocation()
        {
            return SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetDefaultLocation", DEFAULT_CONNECTION_KEY);
        }

        public static DataSet GetSystemEnvironmentList(int? systemLocationId = null)
        {
            var parameters = new[]
            {
                new SqlParameter("@systemLocationId", systemLocationId)
            };
            return SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetSystemEnvironmentList", parameters, DEFAULT_CONNECTION_KEY);
        }

        public static DataSet GetSystemEnvironment(int systemEnvironmentId)
        {
            var parameters = new[]
            {
                new SqlParameter("@systemEnvironmentID", systemEnvironmentId)
            };
            return SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetSystemEnvironment", parameters, DEFAULT_CONNECTION_KEY);
        }

        /// <summary>
        /// Same id rule as the other CreateUpdate methods. systemLocationId and description may be
        /// null, which sends null-valued parameters.
        /// </summary>
        public static int CreateUpdateSystemEnvironment(string systemEnvironmentName, int? systemEnvironmentId = null, int? systemLocationId = null, string description = null)
        {
            var parameters = new[]
            {
                new SqlParameter("@systemEnvironmentID", systemEnvironmentId),
                new SqlParameter("@systemEnvironmentName", systemEnvironmentName),
                new SqlParameter("@description", description),
                new SqlParameter("@systemLocationID", systemLocationId)
            };
            DataSet dataSet = SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "[CreateUpdateSystemEnvironment]", parameters, DEFAULT_CONNECTION_KEY);
            int returnValue = -1;
            try
            {
                returnValue = systemEnvironmentId ?? (int)DataUtil.GetFirstDataRowFromDataSet(dataSet)[0];
            }
                catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return returnValue;
        }

        public static DataSet GetDefaultEnvironment()
        {
            return SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetDefaultEnvironment", DEFAULT_CONNECTION_KEY);
        }

        /// <summary>
        /// A null configurationId sends a null-valued parameter; the procedure decides whether that
        /// means no filter.
        /// </summary>
        public static DataSet GetAppDomainList(int? configurationId = null)
        {
            var parameters = new[]
            {
                new SqlParameter("@configurationId", configurationId)
            };
            return SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetAppDomainList", parameters, DEFAULT_CONNECTION_KEY);
        }

        public static DataSet GetAppDomain(int appDomainId)
        {
            var parameters = new[]
            {
                new SqlParameter("@appDomainId", appDomainId)
            };
            return SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetAppDomain", parameters, DEFAULT_CONNECTION_KEY);
        }

        public static DataSet GetAppDomain(string assemblyName)
        {
            var parameters = new[]
            {
                new SqlParameter("@assemblyName", assemblyName)
            };
            return SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetAppDomain", parameters, DEFAULT_CONNECTION_KEY);
        }

        /// <summary>
        /// Same id rule as the other CreateUpdate methods. description has no default here, so
        /// callers must pass it even when it is null.
        /// </summary>
        public static int CreateUpdateAppDomain(string appDomainName, string assemblyName, bool isGlobal, bool isPublic, string description,
            int? appDomainId = null)
        {
            var parameters = new[]
            {
                new SqlParameter("@appDomainID", appDomainId),
                new SqlParameter("@appDomainName", appDomainName),
                new SqlParameter("@assemblyName", assemblyName),
                new SqlParameter("@isGlobal", isGlobal),
                new SqlParameter("@isPublic", isPublic),
                new SqlParameter("@description", description)
            };
            DataSet dataSet = SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "[CreateUpdateAppDomain]", parameters, DEFAULT_CONNECTION_KEY);
            int returnValue = -1;
            try
            {
                returnValue = appDomainId ?? (int)DataUtil.GetFirstDataRowFromDataSet(dataSet)[0];
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return returnValue;
        }

        /// <summary>
        /// onlyIncludePublic is sent as a bit; a null appDomainId sends a null-valued parameter, so
        /// the procedure chooses what an absent app domain covers.
        /// </summary>
        public static DataSet GetSettings(int configurationID, int? appDomainId, bool onlyIncludePublic)
        {
            var parameters = new[]
            {
                new SqlParameter("@configurationID", configurationID),
                new SqlParameter("@appDomainID", appDomainId),
                new SqlParameter("@onlyIncludePublic", onlyIncludePublic)
            };
            return SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetSettings", parameters, DEFAULT_CONNECTION_KEY);
        }

        /// <summary>
        /// The setting is found by key plus the app domain's assembly name, not its id. Leaving
        /// configurationID null sends a null-valued parameter, so the procedure picks which
        /// configuration applies.
        /// </summary>
        public static DataSet GetSetting(string key, string appDomainAssemblyName, int? configurationID = null)
        {
            var parameters = new[]
            {
                new SqlParameter("@key", key),
                new SqlParameter("@appDomainAssemblyName", appDomainAssemblyName),
                new SqlParameter("@configurationID", configurationID)
            };
            return SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetSetting", parameters, DEFAULT_CONNECTION_KEY);
        }

        /// <summary>
        /// Runs as a non-query, so no new setting id comes back. configurationId and appDomainId
        /// are required, while category, access level and description may be null.
        /// </summary>
        public static void CreateSetting(string key, string value, int configurationId, int appDomainId,
            int? settingCategoryId = null, int? accessLevelId = null, string description = null)
        {
            var parameters = new[]
            {
                new SqlParameter("@key", key),
                new SqlParameter("@value", value),
                new SqlParameter("@description", description),
                new SqlParameter("@settingCategoryID", settingCategoryId),
                new SqlParameter("@accessLevelID", accessLevelId),
                new SqlParameter("@configurationID", configurationId),
                new SqlParameter("@appDomainID", appDomainId)
            };
            SqlDataAccess.Instance.StoredProcedureNonQuery(SCHEMA_NAME_PREFIX + "CreateSetting", parameters, DEFAULT_CONNECTION_KEY);
        }

        public static void UpdateSetting(int id, string value, int? settingCategoryId = null, int? accessLevelId = null, string description = null)
        {
            var parameters = new[]
            {
                new SqlParameter("@settingID", id), 
                new SqlParameter("@value", value),
                new SqlParameter("@settingCategoryID", settingCategoryId),
                new SqlParameter("@accessLevelID", accessLevelId),
                new SqlParameter("@description", description)
            };
            SqlDataAccess.Instance.StoredProcedureNonQuery(SCHEMA_NAME_PREFIX + "UpdateSetting", parameters, DEFAULT_CONNECTION_KEY);
        }

        public static DataSet GetAccessLevelList()
        {
            // Takes no parameters and returns the whole list as the procedure produces it.
            return SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetAccessLevelList", DEFAULT_CONNECTION_KEY);
        }

        public static DataSet GetSettingCategory(int settingCategoryID)
        {
            var parameters = new[]
            {
                new SqlParameter("@settingCategoryID", settingCategoryID)
            };
            return SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetSettingCategory", parameters, DEFAULT_CONNECTION_KEY);
        }

        public static DataSet GetSettingCategoryList()
        {
            return SqlDataAccess.Instance.StoredProcedureQuery(SCHEMA_NAME_PREFIX + "GetSettingCategoryList", DEFAULT_CONNECTION_KEY);
        }
    }
}
