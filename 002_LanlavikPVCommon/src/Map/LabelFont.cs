namespace Lanlavik.PV.Common.Map
{
    /// <summary>Font of the map labels, stored by name (PV.LabelAspect.FontName); the server code names no font of its own.</summary>
    public enum LabelFont
    {
    }
}
