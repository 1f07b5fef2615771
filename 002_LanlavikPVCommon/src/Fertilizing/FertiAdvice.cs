namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>The fertilizing part of an advice: the farm's pasture (grassland) data of the season.</summary>
    public class FertiAdvice
    {
        public Pasture Pasture { get; set; }
    }
}
