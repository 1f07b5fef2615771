namespace Lanlavik.PV.Common.Map
{
    /// <summary>Category of a non-agricultural surface (PV.SNA.SNACategoryId); the server code names none of its values.</summary>
    public enum SnaCategory
    {
    }
}
