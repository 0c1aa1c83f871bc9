namespace Fenrario.Trinity.Common.Configuration
{
    /// <summary>
    /// One key and value of a configuration, for one app domain.
    /// </summary>
    public class Setting
    {
        /// <param name="id">The stored id, or null for a setting not saved yet.</param>
        public Setting(int? id, string key, string value, string description, int appDomainId, int configurationId,
                       int categoryId, int accessLevelId)
        {
            Id = id;
            Key = key;
            Value = value;
            Description = description;
            AppDomainId = appDomainId;
            ConfigurationId = configurationId;
            CategoryId = categoryId;
            AccessLevelId = accessLevelId;
        }

        public int? Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
        public int AppDomainId { get; set; }
        public int ConfigurationId { get; set; }
        public int CategoryId { get; set; }
        public int AccessLevelId { get; set; }
    }
}
