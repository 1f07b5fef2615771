namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Attributes of the surface kind nodes of the PC format, each written under its name (the members the code names).</summary>
    public enum PCFormatSurfaceKindProperty
    {
        AgreedInsuranceSurface,
        IdentifierKindCode,
        Name
    }
}
