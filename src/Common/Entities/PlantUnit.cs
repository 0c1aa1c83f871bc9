namespace Fenrario.Trinity.Common.Entities
{
    /// <summary>
    /// A unit of a plant: a turbine, a power plant controller or a met mast.
    /// </summary>
    public class PlantUnit
    {
        public PlantUnit(int plantUnitID)
        {
            PlantUnitID = plantUnitID;
        }

        public int PlantUnitID { get; private set; }
        public string PlantUnitName { get; set; }
        public string NetworkAddress { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
