/*
 * Holds a setting category's id, name and description; these are fixed at construction because the
 * setters are private.
 */
namespace Fenrario.Trinity.Common.Configuration
{
    /// <summary>
    /// A group of settings.
    /// </summary>
    public class SettingCategory
    {
        /// <summary>
        /// Stores the arguments as given, with no checks.
        /// </summary>
        public SettingCategory(int id, string name, string description)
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
