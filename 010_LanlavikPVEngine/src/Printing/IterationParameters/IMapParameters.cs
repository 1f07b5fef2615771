namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>What the scale fields of a map print read from its additional parameters: how the pages are framed.</summary>
    public interface IMapParameters
    {
        MapViewSettings ViewSettings { get; }
    }
}
