namespace Fenrario.Trinity.Common.Configuration
{
    /// <summary>
    /// A program, by its assembly name, whose settings the configuration holds apart.
    /// </summary>
    public class AppDomain
    {
        /// <param name="id">The stored id, or null for an app domain not saved yet.</param>
        public AppDomain(int? id, string name, string assemblyName, string description, bool isGlobal, bool isPublic)
        {
            Id = id;
            Name = name;
            AssemblyName = assemblyName;
            Description = description;
            IsGlobal = isGlobal;
            IsPublic = isPublic;
        }

        public int? Id { get; set; }
        public string Name { get; set; }
        public string AssemblyName { get; set; }
        public string Description { get; set; }
        public bool IsGlobal { get; set; }
        public bool IsPublic { get; set; }
    }
}
