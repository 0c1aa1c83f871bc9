namespace Fenrario.Trinity.Common.Entities
{
    /// <summary>
    /// Plant unit type categories; the numbers are the category ids of the database.
    /// </summary>
    public enum PlantUnitType
    {
        Turbine = 1,
        PPC = 2,
        MET = 3
    }
}
