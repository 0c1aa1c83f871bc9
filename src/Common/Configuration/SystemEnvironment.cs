namespace Fenrario.Trinity.Common.Configuration
{
    /// <summary>
    /// An environment of a location, such as production or test.
    /// </summary>
    public class SystemEnvironment
    {
        /// <param name="id">The stored id, or null for an environment not saved yet.</param>
        public SystemEnvironment(int? id, string name, string description, SystemLocation systemLocation)
        {
            Id = id;
            Name = name;
            Description = description;
            SystemLocation = systemLocation;
        }

        public int? Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public SystemLocation SystemLocation { get; set; }
    }
}
