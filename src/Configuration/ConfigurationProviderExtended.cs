/*
 * Adds saving and listing of configuration records on top of the read-only provider it inherits.
 * Reads ask ConfigurationData for a DataSet, take its first table or first row with DataUtil, and
 * turn each row into an object with a row mapper, either the inherited one or one defined here.
 * Writes pass an object's fields to a ConfigurationData create or update call. Saving a
 * configuration also saves each of its settings, and saving a location also saves each of its
 * environments. The class keeps no state of its own; the public members only forward to the
 * private helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Fenrario.Trinity.Common.Configuration;
using System.Configuration;
using Fenrario.Trinity.Common.Utilities;
using AppDomain = Fenrario.Trinity.Common.Configuration.AppDomain;

namespace Fenrario.Trinity.Server.Common.Configuration
{
    /// <summary>
    /// Takes its configuration reads from the base class and adds the
    /// IConfigurationProviderExtended members.
    /// </summary>
    public class ConfigurationProviderExtended : ConfigurationProvider, IConfigurationProviderExtended
    {
        #region static methods

        /// <summary>
        /// Returns null when the query gives no DataSet or the DataSet has no row. If several rows
        /// match, only the first is used, and it is mapped with the base class's column casts.
        /// </summary>
        private static Setting DoGetSetting(string key, string appDomainAssemblyName, int? configurationId = null)
        {
            Setting setting = null;
            DataSet settingDs = ConfigurationData.GetSetting(key, appDomainAssemblyName, configurationId);
            if (settingDs != null)
            {
                DataRow settingRow = DataUtil.GetFirstDataRowFromDataSet(settingDs);
                if (settingRow != null)
                {
                    setting = ConfigurationProvider.DoGetSettingFromDataRow(settingRow);
                }
            }

            return setting;
        }

        /// <summary>
        /// A setting with a null Id is created from its key, configuration and app domain.
        /// Otherwise it is updated by Id with value, category, access level and description only,
        /// so the update never changes key, configuration or app domain. A null setting throws
        /// NullReferenceException.
        /// </summary>
        private static void DoUpdateSetting(Setting setting)
        {
            if (setting.Id != null)
            {
                ConfigurationData.UpdateSetting(setting.Id.Value, setting.Value, setting.CategoryId,
                    setting.AccessLevelId, setting.Description);
            }
            else
            {
                ConfigurationData.CreateSetting(setting.Key, setting.Value, setting.ConfigurationId, setting.AppDomainId,
                    setting.CategoryId, setting.AccessLevelId, setting.Description);
            }
        }

        private static void DoUpdateSettingValue(int settingID, object value)
        {
            // A null value throws NullReferenceException at ToString; for example, 42 is stored as
            // "42". The other three fields are passed as null and only the value is supplied.
            ConfigurationData.UpdateSetting(settingID, value.ToString() , null, null, null);
        }

        private static void DoUpdateSystemLocation(SystemLocation systemLocation)
        {
            if (systemLocation != null)
            {
                // The returned id is stored on the object, so a location that has just been
                // created carries its id afterward. Each environment below takes its location id
                // from its own SystemLocation property.
                systemLocation.Id = ConfigurationData.CreateUpdateSystemLocation(systemLocation.Name, systemLocation.Id);
                // Environments are saved one call at a time, in the order the dictionary
                // enumerates them; a failure partway leaves the earlier ones saved.
                foreach (SystemEnvironment systemEnvironment in systemLocation.SystemEnvironments.Values)
                {
                    DoUpdateSystemEnvironment(systemEnvironment);
                }
            }
        }

        private static List<SystemLocation> DoGetSystemLocations()
        {
            List<SystemLocation> locations = new List<SystemLocation>();

            // Maps one location per row; the list is empty when the table has no rows.
            foreach (DataRow row in DataUtil.GetFirstDataTableFromDataSet(ConfigurationData.GetSystemLocationList()).Rows)
            {
                SystemLocation location = DoGetSystemLocationFromDataRow(row);
                locations.Add(location);
            }

            return locations;
        }

        /// <summary>
        /// Returns null when there is no DataSet or no row.
        /// </summary>
        private static SystemLocation DoGetDefaultLocation()
        {
            SystemLocation location = null;

            DataSet systemLocationDS = ConfigurationData.GetDefaultLocation();
            if (systemLocationDS != null)
            {
                DataRow locationRow = DataUtil.GetFirstDataRowFromDataSet(systemLocationDS);
                if (locationRow != null)
                {
                    location = ConfigurationProvider.DoGetSystemLocationFromDataRow(locationRow);
                }
            }

            return location;
        }


        private static void DoUpdateSystemEnvironment(SystemEnvironment systemEnvironment)
        {
            // The location id is sent only when it is positive. A location with Id 7 sends 7; a
            // missing location, or an Id of 0 or null, sends null.
            int? locationId = ((systemEnvironment.SystemLocation != null && systemEnvironment.SystemLocation.Id > 0) ? systemEnvironment.SystemLocation.Id : (int?)null);
            ConfigurationData.CreateUpdateSystemEnvironment(systemEnvironment.Name, systemEnvironment.Id, locationId, systemEnvironment.Description);
        }

        private static List<SystemEnvironment> DoGetSystemEnvironments(int? systemLocationId = null)
        {
            List<SystemEnvironment> environments = new List<SystemEnvironment>();

            // Each row is mapped by the base mapper, so the list carries one location lookup per
            // environment that has a location.
            foreach (DataRow row in DataUtil.GetFirstDataTableFromDataSet(ConfigurationData.GetSystemEnvironmentList(systemLocationId)).Rows)
            {
                SystemEnvironment environment = DoGetSystemEnvironmentFromDataRow(row);
                environments.Add(environment);
            }

            return environments;
        }

        /// <summary>
        /// Unlike the other helpers this one is an instance method, but it reads no instance state.
        /// It returns null when there is no DataSet or no row.
        /// </summary>
        private SystemEnvironment DoGetDefaultEnvironment()
        {
            SystemEnvironment environment = null;

            DataSet envDS = ConfigurationData.GetDefaultEnvironment();
            if (envDS != null)
            {
                DataRow envRow = DataUtil.GetFirstDataRowFromDataSet(envDS);
                if (envRow != null)
                {
                    environment = ConfigurationProvider.DoGetSystemEnvironmentFromDataRow(envRow);
                }
            }

            return environment;
        }


        /// <summary>
        /// A null app domain is skipped silently and nothing is written.
        /// </summary>
        private static void DoUpdateAppDomain(AppDomain appDomain)
        {
            if (appDomain != null)
            {
                ConfigurationData.CreateUpdateAppDomain(appDomain.Name, appDomain.AssemblyName,
                    appDomain.IsGlobal, appDomain.IsPublic, appDomain.Description, appDomain.Id);
            }
        }

        private static List<AppDomain> DoGetAppDomains(int? configurationId = null)
        {
            List<AppDomain> appDomains = new List<AppDomain>();

            // The configurationId, which may be null, is passed through unchanged to the list
            // query.
            foreach (DataRow row in DataUtil.GetFirstDataTableFromDataSet(ConfigurationData.GetAppDomainList(configurationId)).Rows)
            {
                AppDomain appDomain = DoGetAppDomainFromDataRow(row);
                appDomains.Add(appDomain);
            }

            return appDomains;
        }

        /// <summary>
        /// A null configuration is skipped without any write.
        /// </summary>
        private static void DoUpdateConfiguration(ConfigurationInfo configurationInfo)
        {
            if (configurationInfo != null)
            {
                // This check runs before any write, so a configuration with no environment, or one
                // whose environment has a null Id, saves nothing and raises
                // NullReferenceException.
                if (configurationInfo.SystemEnvironment == null || configurationInfo.SystemEnvironment.Id == null)
                    throw new NullReferenceException("SystemEnvironment must be specified for the Configuration to be saved.");
                
                ConfigurationData.CreateUpdateConfiguration(configurationInfo.Name, configurationInfo.Version,
                    configurationInfo.SystemEnvironment.Id.Value, configurationInfo.Id, 
                    configurationInfo.Description, configurationInfo.IsActive);

                // The configuration row is written first and then each setting. Each setting is
                // saved with the ConfigurationId it already carries, and it is created or updated
                // by its own Id.
                foreach (Setting setting in configurationInfo.Settings.Values)
                {
                    DoUpdateSetting(setting);
                }
            }
        }

        #endregion

        #region AccessLevel static methods

        private static AccessLevel DoGetAccessLevelFromDataRow(DataRow dataRow)
        {
            AccessLevel accessLevel = null;

            if (dataRow != null)
            {
                // Convert.ToInt32 accepts any convertible numeric column type, where the base
                // mappers use direct casts; a DBNull value still throws InvalidCastException.
                int accessLevelId = Convert.ToInt32(dataRow["AccessLevelID"]);
                string accessLevelName = dataRow["AccessLevelName"].ToString();
                string description = dataRow["Description"].ToString();
                accessLevel = new AccessLevel(accessLevelId, accessLevelName, description);
            }

            return accessLevel;
        }

        private static List<AccessLevel> DoGetAccessLevels()
        {
            List<AccessLevel> accessLevels = new List<AccessLevel>();

            foreach (DataRow row in DataUtil.GetFirstDataTableFromDataSet(ConfigurationData.GetAccessLevelList()).Rows)
            {
                AccessLevel accessLevel = DoGetAccessLevelFromDataRow(row);
                accessLevels.Add(accessLevel);
            }

            return accessLevels;
        }

        #endregion AccessLevel static methods

        #region SettingCategory static methods

        private static SettingCategory DoGetSettingCategoryFromDataRow(DataRow dataRow)
        {
            SettingCategory settingCategory = null;

            if(dataRow != null)
            {
                // Same conversion rule as access levels: numeric types convert, and DBNull throws
                // InvalidCastException.
                int settingCategoryId = Convert.ToInt32(dataRow["SettingCategoryID"]);
                string settingCategoryName = dataRow["SettingCategoryName"].ToString();
                string description = dataRow["Description"].ToString();
                settingCategory = new SettingCategory(settingCategoryId, settingCategoryName, description);
            }

            return settingCategory;
        }

        private static SettingCategory DoGetSettingCategory(int settingCategoryID)
        {
            SettingCategory settingCategory = null;

            DataSet ds = ConfigurationData.GetSettingCategory(settingCategoryID);
            if (ds != null)
            {
                // A DataSet with no row hands null to the mapper, which then returns null, as it
                // does when there is no DataSet.
                settingCategory = DoGetSettingCategoryFromDataRow(DataUtil.GetFirstDataRowFromDataSet(ds)); 
            }

            return settingCategory;
        }

        private static List<SettingCategory> DoGetSettingCategories()
        {
            List<SettingCategory> settingCategories = new List<SettingCategory>();

            foreach (DataRow row in DataUtil.GetFirstDataTableFromDataSet(ConfigurationData.GetSettingCategoryList()).Rows)
            {
                SettingCategory settingCategory = DoGetSettingCategoryFromDataRow(row);
                settingCategories.Add(settingCategory);
            }

            return settingCategories;
        }

        #endregion SettingCategory static methods

        #region IConfigurationProviderExtended Members

        /// <summary>
        /// Validation and the ordering of writes live in DoUpdateConfiguration.
        /// </summary>
        public void UpdateConfiguration(ConfigurationInfo configurationInfo)
        {
            DoUpdateConfiguration(configurationInfo);
        }

        public void UpdateSetting(Setting setting)
        {
            DoUpdateSetting(setting);
        }

        /// <summary>
        /// Changes only the stored value of an existing setting, located by its id.
        /// </summary>
        public void UpdateSettingValue(int settingID, object settingValue)
        {
            DoUpdateSettingValue(settingID, settingValue);
        }

        /// <summary>
        /// A null location writes nothing.
        /// </summary>
        public void UpdateSystemLocation(SystemLocation systemLocation)
        {
            DoUpdateSystemLocation(systemLocation);
        }

        public void UpdateSystemEnvironment(SystemEnvironment systemEnvironment)
        {
            DoUpdateSystemEnvironment(systemEnvironment);
        }

        public void UpdateAppDomain(AppDomain appDomain)
        {
            DoUpdateAppDomain(appDomain);
        }

        public IList<SystemLocation> GetSystemLocations()
        {
            return DoGetSystemLocations();
        }

        public IList<SystemEnvironment> GetSystemEnvironments(int? systemLocationId = null)
        {
            return DoGetSystemEnvironments(systemLocationId);
        }

        /// <summary>
        /// The parameter has no default value here, so callers must pass null explicitly to send
        /// null.
        /// </summary>
        public IList<AppDomain> GetAppDomains(int? configurationId)
        {
            return DoGetAppDomains(configurationId);
        }

        public Setting GetSetting(string key, string appDomainAssemblyName, int? configurationId = null)
        {
            return DoGetSetting(key, appDomainAssemblyName, configurationId);
        }

        /// <summary>
        /// Unlike GetSetting, this method catches any exception, writes it to the console and
        /// returns false. A missing setting and a failed query therefore look the same to the
        /// caller.
        /// </summary>
        public bool TryGetSetting(string key, string appDomainAssemblyName, out Setting setting, int? configurationId)
        {
            setting = null;
            try
            {
                setting = DoGetSetting(key, appDomainAssemblyName, configurationId);                
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            // For example, when the query throws, setting stays null and the result is false; a
            // found row gives true with the mapped setting.
            return (setting != null);
        }

        public IList<AccessLevel> GetAccessLevels()
        {
            return DoGetAccessLevels();
        }

        public IList<SettingCategory> GetSettingCategories()
        {
            return DoGetSettingCategories();
        }
        public SettingCategory GetSettingCategory(int settingCategoryID)
        {
            return DoGetSettingCategory(settingCategoryID);
        }
        public SystemLocation GetDefaultLocation()
        {
            return DoGetDefaultLocation();
        }
        /// <summary>
        /// Each call queries again, and it queries once more for the environment's location when
        /// the row names one.
        /// </summary>
        public SystemEnvironment GetDefaultEnvironment()
        {
            return DoGetDefaultEnvironment();
        }
        #endregion
    }
}
