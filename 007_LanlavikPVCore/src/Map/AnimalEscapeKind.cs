namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Kinds of agro-ecological infrastructure whose topographic equivalent surface (SET) a label shows (IAEKindId).
    /// </summary>
    public enum AnimalEscapeKind
    {
        AreaProtection = 1,
        RiparianBuffer = 2,
        FallowLandNotShared = 3,
        FallowLandShared = 4,
    }
}
