using System.Collections.Generic;
using System.Reflection;

namespace Fenrario.Trinity.Common.Configuration
{
    /// <summary>
    /// Base of the configuration providers: the app domain of the running program and the
    /// configuration lookups.
    /// </summary>
    public abstract class BaseConfigurationProvider
    {
        /// <summary>
        /// The name of the process's entry assembly, or null when there is none.
        /// </summary>
        public static string CurrentEntryAssemblyName
        {
            get
            {
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                return entryAssembly == null ? null : entryAssembly.GetName().Name;
            }
        }

        /// <summary>
        /// The app domain of the running program.
        /// </summary>
        public virtual AppDomain CurrentAppDomain { get; protected set; }

        public abstract ConfigurationInfo GetConfiguration(int configurationId);

        public abstract ConfigurationInfo GetConfiguration(int configurationId, string appDomainAssemblyName, bool onlyIncludePublic = false);

        public abstract ConfigurationInfo GetDefaultConfiguration(int? systemEnvironmentId = null);

        public abstract ConfigurationInfo GetDefaultConfiguration(string appDomainAssemblyName, int? systemEnvironmentId = null, bool onlyIncludePublic = false);

        public abstract IList<ConfigurationInfo> GetConfigurations(int? systemEnvironmentId = null, bool onlyIncludePublic = false);
    }
}
