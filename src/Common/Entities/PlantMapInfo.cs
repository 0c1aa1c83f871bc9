namespace Fenrario.Trinity.Common.Entities
{
    /// <summary>
    /// The map of a plant: the corners of its image in degrees, and the image file.
    /// </summary>
    public class PlantMapInfo
    {
        /// <param name="id">The stored id, or 0 for a map not saved yet.</param>
        public PlantMapInfo(int id, int plantId, double top, double left, double bottom, double right, FileDescriptor fileDescriptor)
        {
            Id = id;
            PlantId = plantId;
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
            FileDescriptor = fileDescriptor;
        }

        public int Id { get; set; }
        public int PlantId { get; set; }
        public double Top { get; set; }
        public double Left { get; set; }
        public double Bottom { get; set; }
        public double Right { get; set; }
        public FileDescriptor FileDescriptor { get; set; }
    }
}
