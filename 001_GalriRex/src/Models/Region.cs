namespace GalriRex.Models
{
    /// <summary>
    /// A row of the backend's Region table.
    /// </summary>
    public class Region
    {
        public string Id { get; set; }
        public string RegionName { get; set; }
    }
}
