using System.Collections.Generic;

namespace Fenrario.Trinity.Common.Configuration
{
    /// <summary>
    /// A configuration of an environment, with its settings by key.
    /// </summary>
    public class ConfigurationInfo
    {
        /// <param name="id">The stored id, or null for a configuration not saved yet.</param>
        public ConfigurationInfo(int? id, string name, string description, bool isActive, string version,
                                 SystemEnvironment systemEnvironment, Dictionary<string, Setting> settings)
        {
            Id = id;
            Name = name;
            Description = description;
            IsActive = isActive;
            Version = version;
            SystemEnvironment = systemEnvironment;
            Settings = settings;
        }

        public int? Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public string Version { get; set; }
        public SystemEnvironment SystemEnvironment { get; set; }
        public Dictionary<string, Setting> Settings { get; set; }
    }
}
