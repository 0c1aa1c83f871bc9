using System.Collections.Generic;

namespace Fenrario.Trinity.Common.Configuration
{
    /// <summary>
    /// A site where the system runs, with its environments.
    /// </summary>
    public class SystemLocation
    {
        /// <param name="id">The stored id, or null for a location not saved yet.</param>
        public SystemLocation(int? id, string name)
        {
            Id = id;
            Name = name;
            SystemEnvironments = new Dictionary<string, SystemEnvironment>();
        }

        public int? Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The location's environments by name; saved with the location, never null.
        /// </summary>
        public Dictionary<string, SystemEnvironment> SystemEnvironments { get; private set; }
    }
}
