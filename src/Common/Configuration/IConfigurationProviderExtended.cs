/*
 * Declares the calls that save configurations, settings, locations, environments and app domains,
 * and that read these back together with access levels, setting categories and the default
 * location and environment; BaseConfigurationProvider's configuration lookups are not part of it.
 */
using System.Collections.Generic;

namespace Fenrario.Trinity.Common.Configuration
{
    /// <summary>
    /// Reads and saves the configuration store: configurations, settings, locations,
    /// environments, app domains, access levels and setting categories.
    /// </summary>
    public interface IConfigurationProviderExtended
    {
        void UpdateConfiguration(ConfigurationInfo configurationInfo);

        void UpdateSetting(Setting setting);

        void UpdateSettingValue(int settingID, object settingValue);

        void UpdateSystemLocation(SystemLocation systemLocation);

        void UpdateSystemEnvironment(SystemEnvironment systemEnvironment);

        void UpdateAppDomain(AppDomain appDomain);

        IList<SystemLocation> GetSystemLocations();

        IList<SystemEnvironment> GetSystemEnvironments(int? systemLocationId = null);

        IList<AppDomain> GetAppDomains(int? configurationId);

        Setting GetSetting(string key, string appDomainAssemblyName, int? configurationId = null);

        /// <summary>
        /// configurationId has no default here, unlike in GetSetting, so every caller passes it,
        /// null included.
        /// </summary>
        bool TryGetSetting(string key, string appDomainAssemblyName, out Setting setting, int? configurationId);

        IList<AccessLevel> GetAccessLevels();

        IList<SettingCategory> GetSettingCategories();

        SettingCategory GetSettingCategory(int settingCategoryID);

        SystemLocation GetDefaultLocation();

        SystemEnvironment GetDefaultEnvironment();
    }
}
