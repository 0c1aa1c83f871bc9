namespace Fenrario.Trinity.Common.Configuration
{
    /// <summary>
    /// Names of the database connections; each member is the name of a connection string in the
    /// app's config file.
    /// </summary>
    public class DatabaseConnections
    {
        public enum DatabaseConnectionEnum
        {
            TrinityDb,
            TrinityServer,
            Default
        }
    }
}
