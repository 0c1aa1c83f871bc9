using System.Configuration;

namespace Fenrario.Trinity.Common.Configuration
{
    /// <summary>
    /// Gives the app's connection strings and the active configuration of the configuration
    /// provider that the program hands it.
    /// </summary>
    public static class ConfigurationManager
    {
        /// <summary>
        /// The app's connection strings, read at first use: once a web request exists, Mono reads
        /// config sections for the request's path instead of the app.
        /// </summary>
        private static readonly ConnectionStringSettingsCollection ConnectionStrings =
            System.Configuration.ConfigurationManager.ConnectionStrings;

        /// <summary>
        /// The provider that CurrentConfiguration reads; set by the program at start.
        /// </summary>
        public static BaseConfigurationProvider ConfigurationProvider { get; set; }

        /// <summary>
        /// The active configuration of the provider's default environment.
        /// </summary>
        public static ConfigurationInfo CurrentConfiguration
        {
            get { return ConfigurationProvider.GetDefaultConfiguration(); }
        }

        /// <summary>
        /// The connection string named after the key in the app's config file, or null when there
        /// is none.
        /// </summary>
        public static string ConnectionString(DatabaseConnections.DatabaseConnectionEnum connectionKey)
        {
            ConnectionStringSettings settings = ConnectionStrings[connectionKey.ToString()];
            return settings == null ? null : settings.ConnectionString;
        }
    }
}
