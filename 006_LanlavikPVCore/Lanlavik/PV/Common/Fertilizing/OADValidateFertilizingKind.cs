namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Kind of fertilizing advice tool (OAD) a validation is made for.</summary>
    public enum OADValidateFertilizingKind
    {
        Empty = 0
    }
}
