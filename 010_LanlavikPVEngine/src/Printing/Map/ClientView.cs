namespace Lanlavik.PV.Engine.Printing.Map
{
    /// <summary>The frame of the client's screen map; with a scale, that scale instead of the screen's.</summary>
    public class ClientView : ViewBase
    {
        public double? Scale { get; set; }
    }
}
