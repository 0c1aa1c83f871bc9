namespace Fenrario.Trinity.Common.Configuration
{
    /// <summary>
    /// Who may see or change a setting.
    /// </summary>
    public class AccessLevel
    {
        public AccessLevel(int id, string name, string description)
        {
            Id = id;
            Name = name;
            Description = description;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
    }
}
