namespace Lanlavik.PV.Common
{
    /// <summary>A yes/no value stored as a number (IsReferential, IsVisible...): 0 false, 1 true, as
    /// <see cref="BooleanResponse"/> numbers them.</summary>
    public enum BoolToValue : short
    {
        False = 0,
        True = 1
    }
}
