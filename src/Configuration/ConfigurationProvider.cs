using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Fenrario.Trinity.Common.Configuration;
using System.Configuration;
using Fenrario.Trinity.Common.Utilities;
using AppDomain = Fenrario.Trinity.Common.Configuration.AppDomain;

namespace Fenrario.Trinity.Server.Common.Configuration
{
    /// <summary>
    /// Configuration provider that wraps all methods using the thread's AppDomain.
    /// Note that when the GAC is used, this may return a different AppDomain per call
    /// such that a non-global value cannot be guaranteed.
    /// </summary>
    public class ConfigurationProvider : BaseConfigurationProvider
    {
        public ConfigurationProvider()
        {
            // The constructor resolves the app domain up front; a failed or empty lookup leaves it
            // null, and the getter then retries on the next read.
            this.CurrentAppDomain = DoGetAppDomain(CurrentEntryAssemblyName);
        }

        #region Methods

        /// <summary>
        /// Retrieves the Current App Domain using the current assembly to place in the References for the a session instance.
        /// </summary>
        /// <returns>Returns the Current App Domain.</returns>
        public sealed override AppDomain CurrentAppDomain
        {
            get
            {
                // Lazily fills the base value, so a null result from DoGetAppDomain is not cached
                // and each read repeats the database lookup until one succeeds.
                return base.CurrentAppDomain ??
                    (base.CurrentAppDomain = DoGetAppDomain(BaseConfigurationProvider.CurrentEntryAssemblyName));
            }
            protected set { base.CurrentAppDomain = value; }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Retrieves Setting info from the database.
        /// Note that this method will work with the newer configuration, which is specified (configurationId) and not specified (appDomainId)
        /// </summary>
        private static Dictionary<string, Setting> DoGetSettings(int configurationId, int? appDomainId,
                                                                 bool onlyIncludePublic = false)
        {
            // note that this method assumes that a dataset with one table will be returned!
            return DoGetSettingsFromDataTable(
                DataUtil.GetFirstDataTableFromDataSet(ConfigurationData.GetSettings(configurationId, appDomainId, onlyIncludePublic)));
        }

        /// <summary>
        /// Returns null for a null row. The int and bool casts throw InvalidCastException if any of
        /// these columns holds DBNull.
        /// </summary>
        protected static Setting DoGetSettingFromDataRow(DataRow row)
        {
            Setting returnSetting = null;

            if (row != null)
            {
                int settingId = (int)row["SettingID"];
                string key = row["Key"].ToString();
                string value = row["Value"].ToString();
                int categoryId = (int)row["SettingCategoryID"];
                int accessLevelId = (int)row["AccessLevelID"];
                string description = row["Description"].ToString();
                // The app domain and configuration ids are read as non-nullable ints, so a row
                // that leaves either unset cannot be turned into a Setting.
                int appDomainId = (int)row["AppDomainId"];
                int configurationId = (int)row["ConfigurationId"];
                returnSetting = new Setting(settingId, key, value, description, appDomainId, configurationId,
                                            categoryId,
                                            accessLevelId);
            }

            return returnSetting;
        }

        /// <summary>
        /// This method assumes that the data from the dataTable is newer
        /// and not SettingsAndAppSettingsName.ColName.SettingsKey and SettingsAndAppSettingsName.ColName.SettingsValue.
        /// </summary>
        protected static Dictionary<string, Setting> DoGetSettingsFromDataTable(DataTable settingsDataTable)
        {
            Dictionary<string, Setting> settings = new Dictionary<string, Setting>();

            // A null table yields an empty dictionary rather than null, so callers can always
            // enumerate the result.
            if (settingsDataTable != null)
            {
                foreach (DataRow row in settingsDataTable.Rows)
                {
                    Setting setting = DoGetSettingFromDataRow(row);
                    // A key in several app domains keeps its last row; the global ones come first,
                    // so an app domain's own setting wins. A null row here would throw
                    // NullReferenceException on setting.Key.
                    settings[setting.Key] = setting;
                }
            }

            return settings;
        }

        /// <summary>
        /// Retrieves System Location info from the database.
        /// </summary>
        private static SystemLocation DoGetSystemLocation(int systemLocationId)
        {
            return DoGetSystemLocationFromDataRow(DataUtil.GetFirstDataRowFromDataSet(ConfigurationData.GetSystemLocation(systemLocationId)));
        }
    
        protected static SystemLocation DoGetSystemLocationFromDataRow(DataRow dataRow)
        {
            SystemLocation systemLocation = null;

            if (dataRow != null)
            {
                int systemLocationId = (int)dataRow["SystemLocationID"];
                string systemLocationName = dataRow["SystemLocationName"].ToString();
                systemLocation = new SystemLocation(systemLocationId, systemLocationName);
            }

            return systemLocation;
        }
    
        /// <summary>
        /// Retrieves System Environment info from the database.
        /// </summary>
        private static SystemEnvironment DoGetSystemEnvironment(int systemEnvironmentId)
        {
            return DoGetSystemEnvironmentFromDataRow(DataUtil.GetFirstDataRowFromDataSet(ConfigurationData.GetSystemEnvironment(systemEnvironmentId)));
        }

        protected static SystemEnvironment DoGetSystemEnvironmentFromDataRow(DataRow dataRow)
        {
            SystemEnvironment systemEnvironment = null;

            if (dataRow != null)
            {
                int systemEnvironmentId = (int)dataRow["SystemEnvironmentID"];
                string systemEnvironmentName = dataRow["SystemEnvironmentName"].ToString();
                string description = dataRow["Description"].ToString();
                // Each environment row costs one more database round trip to load its location; a
                // list of N environments makes N extra calls. One saved without a location has none.
                SystemLocation systemLocation = dataRow["SystemLocationId"] is int systemLocationId ? DoGetSystemLocation(systemLocationId) : null;
                systemEnvironment = new SystemEnvironment(systemEnvironmentId, systemEnvironmentName, description, systemLocation);
            }

            return systemEnvironment;
        }

        /// <summary>
        /// Retrieves App Domain info from the database.  Some older code may still use this
        /// to place a value in a Session variable for later use, but this is no longer necessary
        /// since using AppDomains has almost the same performance when used statically.
        /// </summary>
        private static AppDomain DoGetAppDomain(string assemblyName)
        {
            DataSet appDomainDS = null;

            // Any failure of the lookup is written to the console and swallowed, so a database
            // error looks the same as an unknown assembly name: the method returns null.
            try
            {
                appDomainDS = ConfigurationData.GetAppDomain(assemblyName);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
            }

            // A null data set passes through here; the caller then gets a null AppDomain rather
            // than an exception.
            return DoGetAppDomainFromDataRow(DataUtil.GetFirstDataRowFromDataSet(appDomainDS));
        }
    
        /// <summary>
        /// Placed in a separate protected method in case anything needs to do an override for it.
        /// Allows it to chain after this base call.  Eg, if Settings need to be decrypted in a subclass of this code.
        /// </summary>
        protected static AppDomain DoGetAppDomainFromDataRow(DataRow dataRow)
        {
            AppDomain appDomain = null;

            if (dataRow != null)
            {
                int appDomainId = (int)dataRow["AppDomainID"];
                string appDomainName = dataRow["AppDomainName"].ToString();
                string appDomainAssemblyName = dataRow["AssemblyName"].ToString();
                string description = dataRow["Description"].ToString();
                bool isGlobal = (bool)dataRow["IsGlobal"];
                bool isPublic = (bool)dataRow["IsPublic"];
                appDomain = new AppDomain(appDomainId, appDomainName, appDomainAssemblyName, description, isGlobal, isPublic);
            }

            return appDomain;
        }

        /// <summary>
        /// Retrieves Configuration info from the database.
        /// </summary>
        protected static ConfigurationInfo DoGetConfigurationFromDataRow(DataRow dataRow, AppDomain appDomain, bool onlyIncludePublic = false)
        {
            ConfigurationInfo configurationInfo = null;

            if (dataRow != null)
            {
                int configurationId = (int)dataRow["ConfigurationID"];
                string configurationName = dataRow["ConfigurationName"].ToString();
                string version = dataRow["Version"].ToString();
                string description = dataRow["Description"].ToString();
                bool isActive = (bool)dataRow["IsActive"];
                // Loading one configuration makes a call for the environment, a further one for
                // its location, and one for the settings.
                SystemEnvironment systemEnvironment = DoGetSystemEnvironment((int)dataRow["SystemEnvironmentId"]);
                // A null app domain passes a null id, so settings are fetched without an
                // app-domain filter.
                Dictionary<string, Setting> settings = DoGetSettings(configurationId, (appDomain==null?default(int?):appDomain.Id),onlyIncludePublic);

                configurationInfo = new ConfigurationInfo(configurationId, configurationName, description, isActive, version, systemEnvironment, settings);
            }

            return configurationInfo;
        }

        private static ConfigurationInfo DoGetDefaultConfiguration(AppDomain appDomain, 
            int? systemEnvironmentId = null, bool onlyIncludePublic = false)
        {
            // Only the first row of the active-configuration result is used; if none matches, the
            // result is null.
            return DoGetConfigurationFromDataRow(
                DataUtil.GetFirstDataRowFromDataSet(ConfigurationData.GetActiveConfiguration(systemEnvironmentId)), appDomain, onlyIncludePublic);
        }

        private static ConfigurationInfo DoGetConfiguration(int configurationId,
            AppDomain appDomain, bool onlyIncludePublic = false)
        {
            return DoGetConfigurationFromDataRow(DataUtil.GetFirstDataRowFromDataSet(ConfigurationData.GetConfiguration(configurationId)), 
                appDomain, onlyIncludePublic);
        }

        private static List<ConfigurationInfo> DoGetConfigurations(AppDomain appDomain, int? systemEnvironmentId = null, bool onlyIncludePublic = false)
        {
            List<ConfigurationInfo> configurations = new List<ConfigurationInfo>();

            // Every row triggers its own environment, location and settings queries, so the cost
            // grows linearly with the number of configurations.
            foreach (DataRow row in DataUtil.GetFirstDataTableFromDataSet(ConfigurationData.GetConfigurationList(systemEnvironmentId)).Rows)
            {
                ConfigurationInfo configurationInfo = DoGetConfigurationFromDataRow(row, appDomain, onlyIncludePublic);
                configurations.Add(configurationInfo);
            }

            return configurations;
        }

        #endregion Private methods

        #region IConfigurationProvider Members

        /// <summary>
        /// Returns Configuration from the database.
        /// </summary>
        public override ConfigurationInfo GetConfiguration(int configurationId)
        {
            return DoGetConfiguration(configurationId, this.CurrentAppDomain);
        }

        /// <summary>
        /// Returns Configuration from the database.
        /// </summary>
        public override ConfigurationInfo GetConfiguration(int configurationId, string
            appDomainAssemblyName, bool onlyIncludePublic = false)
        {
            // If the assembly name is unknown or the lookup fails, appDomain is null and the
            // configuration is loaded with settings unfiltered by app domain.
            AppDomain appDomain = DoGetAppDomain(appDomainAssemblyName);
            return DoGetConfiguration(configurationId, appDomain, onlyIncludePublic);
        }

        /// <summary>
        /// Returns default app Configuration from the database.
        /// </summary>
        public override ConfigurationInfo GetDefaultConfiguration(int? systemEnvironmentId = null)
        {
            return DoGetDefaultConfiguration(this.CurrentAppDomain, systemEnvironmentId);
        }

        /// <summary>
        /// Returns app Configuration from the database.
        /// </summary>
        public override ConfigurationInfo GetDefaultConfiguration(string appDomainAssemblyName,
            int? systemEnvironmentId = null, bool onlyIncludePublic = false)
        {
            return DoGetDefaultConfiguration(DoGetAppDomain(appDomainAssemblyName), systemEnvironmentId, onlyIncludePublic);
        }

        /// <summary>
        /// Returns app Configuration from the database.
        /// </summary>
        public override IList<ConfigurationInfo> GetConfigurations(int? systemEnvironmentId = null, 
            bool onlyIncludePublic = false)
        {
            // Passes no app domain, so each configuration carries settings from all app domains.
            return DoGetConfigurations(null, systemEnvironmentId, onlyIncludePublic);
        }

        #endregion
    }
}
